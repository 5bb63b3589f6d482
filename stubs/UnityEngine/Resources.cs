// Stand-in for UnityEngine.Resources and UnityEngine.TextAsset.
// Resources.Load<TextAsset>(name) reads <folder>/<name>.bytes, where <folder> is the setting GARDEREL_RESOURCES
// (default: out/Resources in the folder holding Garderel.sln, found by walking up from the program's folder);
// a missing file gives null. A prefab (a GameObject) is never on disk here: its load gives a blank placeholder
// asset with the path's last name, the same one for each load of that path, to be copied by Instantiate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            m_name = name;
            m_bytes = bytes;
        }

        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
    }

    public static partial class Resources
    {
        static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(TextAsset))
            {
                var file = Path.Combine(Folder(), path + ".bytes");
                return File.Exists(file) ? new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file)) : null;
            }
            if (systemTypeInstance != typeof(GameObject) && systemTypeInstance != typeof(Object)) return null;
            GameObject prefab;
            if (!s_prefabs.TryGetValue(path, out prefab) || !prefab)
            {
                prefab = new GameObject(Path.GetFileName(path), typeof(RectTransform), false);
                prefab.m_asset = true;
                prefab.m_placeholder = true;
                s_prefabs[path] = prefab;
            }
            return prefab;
        }

        static string Folder()
        {
            var folder = Environment.GetEnvironmentVariable("GARDEREL_RESOURCES");
            if (!string.IsNullOrEmpty(folder)) return folder;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Garderel.sln"))) return Path.Combine(dir.FullName, "out", "Resources");
            return Path.Combine(Directory.GetCurrentDirectory(), "out", "Resources");
        }
    }
}
