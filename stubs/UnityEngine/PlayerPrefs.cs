// Stand-in for UnityEngine.PlayerPrefs. The values live in <folder>/prefs.txt, where <folder> is the setting
// GARDEREL_PREFS (default: ./prefs under the current directory). The file is read on first use and written
// by Save. One value a line: key and value, tab-separated, with \\ \t \n escaped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        static string FilePath()
        {
            var folder = Environment.GetEnvironmentVariable("GARDEREL_PREFS");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Directory.GetCurrentDirectory(), "prefs");
            return Path.Combine(folder, "prefs.txt");
        }

        static Dictionary<string, string> Values()
        {
            if (s_values != null) return s_values;
            s_values = new Dictionary<string, string>();
            var file = FilePath();
            if (!File.Exists(file)) return s_values;
            foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
            {
                var parts = line.Split('\t');
                if (parts.Length != 2) continue;
                s_values[Unescape(parts[0])] = Unescape(parts[1]);
            }
            return s_values;
        }

        public static void SetString(string key, string value) { Values()[key] = value ?? ""; }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Values().TryGetValue(key, out v) ? v : defaultValue;
        }

        /// <summary>
        /// Nothing reaches the file unless Save is called, while Unity also saves PlayerPrefs when
        /// the application quits.
        /// </summary>
        public static void Save()
        {
            var file = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var sb = new StringBuilder();
            foreach (var pair in Values())
                sb.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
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
