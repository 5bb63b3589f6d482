// Stand-in for UnityEngine.PlayerPrefs. The values live in <folder>/prefs.txt, where <folder> is the setting
// GARDEREL_PREFS (default: ./prefs under the current directory). The file is read on first use and written
// on each change. One value a line: key, type letter (i, f, s) and value, tab-separated, with \\ \t \n escaped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static string FilePath()
        {
            var folder = Environment.GetEnvironmentVariable("GARDEREL_PREFS");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Directory.GetCurrentDirectory(), "prefs");
            return Path.Combine(folder, "prefs.txt");
        }

        static Dictionary<string, object> Values()
        {
            if (s_values != null) return s_values;
            s_values = new Dictionary<string, object>();
            var file = FilePath();
            if (!File.Exists(file)) return s_values;
            foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[0]), value = Unescape(parts[2]);
                switch (parts[1])
                {
                    case "i": s_values[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "f": s_values[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
                    default: s_values[key] = value; break;
                }
            }
            return s_values;
        }

        static void Set(string key, object value)
        {
            Values()[key] = value;
            Save();
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Values().TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values().ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values().Remove(key)) Save();
        }

        public static void Save()
        {
            var file = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var sb = new StringBuilder();
            foreach (var pair in Values())
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture)
                    : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(Escape(pair.Key)).Append('\t').Append(type).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
