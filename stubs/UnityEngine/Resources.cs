// Stand-in for the Unity engine (UnityEngine), not the real engine: Resources (files of the Resources
// folder: text files load as TextAsset, images as Texture2D; a missing prefab is a blank placeholder
// GameObject unless the host registered it with Engine.AddPrefab) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class Resources
    {
        static string s_Root;
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>PRILETIA_RESOURCES, else the first 002_PrileTia/Resources found walking up from the
        /// current folder or from the program's folder; null when none exists.</summary>
        internal static string RootFolder
        {
            get
            {
                if (s_Root != null) return s_Root;
                string env = Environment.GetEnvironmentVariable("PRILETIA_RESOURCES");
                if (!string.IsNullOrEmpty(env)) return s_Root = Path.GetFullPath(env);
                foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                {
                    for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    {
                        string candidate = Path.Combine(dir.FullName, "002_PrileTia", "Resources");
                        if (Directory.Exists(candidate)) return s_Root = candidate;
                    }
                }
                return null;
            }
        }

        internal static readonly string[] TextExtensions = { ".txt", ".json", ".xml", ".config", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt", ".tsv", "" };
        internal static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

        static string FindFile(string path)
        {
            string root = RootFolder;
            if (root == null || string.IsNullOrEmpty(path)) return null;
            string full = Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            // A path that already names the file with its extension is found too; Unity's
            // Resources.Load expects the path without one.
            if (File.Exists(full)) return full;
            foreach (string f in Directory.GetFiles(dir, name + ".*"))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) return f;
            }
            return null;
        }

        /// <summary>Makes the asset for file bytes by extension: images become Texture2D, anything else TextAsset.</summary>
        internal static Object AssetFromBytes(string name, string extension, byte[] bytes, Type type)
        {
            extension = extension.ToLowerInvariant();
            if (Array.IndexOf(ImageExtensions, extension) >= 0 && type.IsAssignableFrom(typeof(Texture2D)))
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                tex.name = name;
                return tex;
            }
            if (extension == ".prefab" && type.IsAssignableFrom(typeof(GameObject))) return Engine.LoadPrefab(name);
            // Any file, images included, loads as a TextAsset when that type is asked for; in
            // Unity an imported image is a texture, so Load<TextAsset> on it gives null.
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset text = new TextAsset(bytes);
                text.name = name;
                return text;
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance.FullName;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
            Object asset = null;
            string file = FindFile(path);
            if (file != null)
            {
                asset = string.Equals(Path.GetExtension(file), ".prefab", StringComparison.OrdinalIgnoreCase) && systemTypeInstance.IsAssignableFrom(typeof(GameObject))
                    ? Engine.LoadPrefab(path)
                    : AssetFromBytes(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file), File.ReadAllBytes(file), systemTypeInstance);
            }
            else if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject))
            {
                asset = Engine.LoadPrefab(path);
            }
            if (asset != null) s_Cache[key] = asset;
            return asset;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest { m_Path = path, m_Type = type };
            request.m_Complete = delegate { request.m_Asset = Load(path, type); };
            Engine.AddOperation(request, 1);
            return request;
        }

    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this(new byte[0]) { }

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? string.Empty)) { }

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes { get { return m_Bytes; } }

        public string text { get { return DecodeText(m_Bytes); } }

        internal static string DecodeText(byte[] data)
        {
            if (data == null) return null;
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) return Encoding.UTF8.GetString(data, 3, data.Length - 3);
            return Encoding.UTF8.GetString(data);
        }

        public override string ToString() { return text; }
    }
}
