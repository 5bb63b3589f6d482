using System;
using UnityEngine;

namespace garderel
{
    /// <summary>
    /// Keeps values across runs in PlayerPrefs, one JSON string (DeJson) per key. It is hot code so
    /// that script objects are written by the hot side; Load gives null for a key never saved.
    /// </summary>
    public class PrefsManager
    {
        public static void Save(string key, object value)
        {
            PlayerPrefs.SetString(key, DeJson.Serializer.Write(value));
            PlayerPrefs.Save();
        }

        public static object Load(string key, Type type)
        {
            var json = PlayerPrefs.GetString(key, string.Empty);
            return string.IsNullOrEmpty(json) ? null : DeJson.Serializer.Read(type, json);
        }
    }
}
