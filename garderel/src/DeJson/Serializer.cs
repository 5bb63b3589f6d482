using System;
using System.Collections;
using System.Reflection;
using System.Text.Json.Nodes;

namespace DeJson
{
    /// <summary>
    /// JSON form of a value, walked field by field through reflection (public instance fields of
    /// classes, lists, dictionaries, strings, integral numbers and enums, DateTime as its ticks), so
    /// that the same code serves script objects under the VM and plain objects natively.
    /// </summary>
    public class Serializer
    {
        public static object Read(Type type, string json)
        {
            // JsonNode.Parse("null") gives null, so that text reads back as null.
            return FromNode(type, JsonNode.Parse(json));
        }

        public static string Write(object value)
        {
            var node = ToNode(value);
            return node == null ? "null" : node.ToJsonString();
        }

        static JsonNode ToNode(object value)
        {
            // A null root is written by Write as the text "null".
            if (value == null)
                return null;
            if (value is string)
                return (string)value;
            // Ticks keep the full value but drop the DateTime Kind.
            if (value is DateTime)
                return ((DateTime)value).Ticks;
            // Lists and dictionaries are tested before the field walk, so their own public fields
            // are never written.
            var list = value as IList;
            if (list != null)
            {
                var array = new JsonArray();
                foreach (var item in list)
                    array.Add(ToNode(item));
                return array;
            }
            var dict = value as IDictionary;
            if (dict != null)
            {
                var entries = new JsonObject();
                foreach (DictionaryEntry entry in dict)
                    entries[entry.Key.ToString()] = ToNode(entry.Value);
                return entries;
            }
            var type = value.GetType();
            // Every primitive, bool and floating types included, is written as an Int64.
            // Convert.ToInt64 rounds a double, so 2.7 is written as 3.
            if (type.IsPrimitive || type.IsEnum)
                return Convert.ToInt64(value);
            var fields = new JsonObject();
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                fields[field.Name] = ToNode(field.GetValue(value));
            return fields;
        }

        static object FromNode(Type type, JsonNode node)
        {
            if (node == null)
                return null;
            if (type == typeof(string))
                return node.GetValue<string>();
            if (type == typeof(DateTime))
                return new DateTime(node.GetValue<long>());
            // An enum is set from its int value, which a field of the enum type takes.
            if (type.IsEnum)
                return Convert.ToInt32(node.GetValue<long>());
            if (type.IsPrimitive)
                return Convert.ChangeType(node.GetValue<long>(), type);
            // Any type reaching here needs a public parameterless constructor.
            var value = Activator.CreateInstance(type);
            var list = value as IList;
            if (list != null)
            {
                // Only the first generic argument is read, so a list type must be generic.
                var itemType = type.GetGenericArguments()[0];
                foreach (var item in node.AsArray())
                    list.Add(FromNode(itemType, item));
                return list;
            }
            var dict = value as IDictionary;
            if (dict != null)
            {
                var args = type.GetGenericArguments();
                foreach (var entry in node.AsObject())
                    dict.Add(Convert.ChangeType(entry.Key, args[0]), FromNode(args[1], entry.Value));
                return dict;
            }
            var fields = node.AsObject();
            // JSON members with no matching field are ignored; fields missing from the JSON keep
            // their constructor values.
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                JsonNode child;
                if (fields.TryGetPropertyValue(field.Name, out child))
                    field.SetValue(value, FromNode(field.FieldType, child));
            }
            return value;
        }
    }
}
