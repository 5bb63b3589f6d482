using System;
using System.Text.Json;

namespace DeJson
{
    /// <summary>
    /// JSON form of a value through System.Text.Json, public fields included.
    /// </summary>
    public class Serializer
    {
        private static JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };

        public static object Read(Type type, string json)
        {
            return JsonSerializer.Deserialize(json, type, s_options);
        }

        public static string Write(object value)
        {
            return JsonSerializer.Serialize(value, value.GetType(), s_options);
        }
    }
}
