// Stand-in for the Unity engine (UnityEngine), not the real engine: AssetBundle read as a zip file of
// assets (text files load as TextAsset, images as Texture2D, "<name>.prefab" entries as blank prefabs),
// and Caching kept in the folder Cache of Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        bool m_Unloaded;

        AssetBundle() { }

        internal static AssetBundle FromBytes(byte[] data, string source)
        {
            AssetBundle bundle = new AssetBundle();
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/")) continue;
                        using (Stream s = entry.Open())
                        {
                            MemoryStream ms = new MemoryStream();
                            s.CopyTo(ms);
                            bundle.m_Entries[entry.FullName] = ms.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The asset bundle '" + source + "' can't be loaded because it is not a valid asset bundle.");
                return null;
            }
            bundle.name = Path.GetFileNameWithoutExtension(source ?? string.Empty);
            return bundle;
        }

        /// <summary>The entry for an asset name: the full entry path, the file name, or either without extension.</summary>
        string FindEntry(string name)
        {
            if (m_Unloaded || string.IsNullOrEmpty(name)) return null;
            if (m_Entries.ContainsKey(name)) return name;
            string withoutExt = null;
            foreach (string key in m_Entries.Keys)
            {
                string file = Path.GetFileName(key);
                if (string.Equals(file, name, StringComparison.OrdinalIgnoreCase)) return key;
                if (withoutExt == null && (string.Equals(Path.GetFileNameWithoutExtension(key), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.ChangeExtension(key, null), name, StringComparison.OrdinalIgnoreCase)))
                {
                    withoutExt = key;
                }
            }
            return withoutExt;
        }

        public bool Contains(string name) { return FindEntry(name) != null; }

        public Object Load(string name) { return Load(name, typeof(Object)); }

        public Object Load(string name, Type type)
        {
            string entry = FindEntry(name);
            if (entry == null) return null;
            string key = entry + "|" + type.FullName;
            Object asset;
            if (m_Loaded.TryGetValue(key, out asset) && asset != null) return asset;
            string file = Path.GetFileName(entry);
            string ext = Path.GetExtension(file);
            string assetName = string.Equals(file, name, StringComparison.OrdinalIgnoreCase) ? name : Path.GetFileNameWithoutExtension(file);
            asset = Resources.AssetFromBytes(assetName, ext, m_Entries[entry], type);
            if (asset != null) m_Loaded[key] = asset;
            return asset;
        }

        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.m_Complete = delegate
            {
                request.m_Asset = Load(name, type);
            };
            Engine.AddOperation(request, 1);
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object o in m_Loaded.Values) o.m_Destroyed = true;
            }
            m_Loaded.Clear();
            m_Unloaded = true;
            m_Destroyed = true;
        }
    }

    public sealed class Caching
    {
        static long s_MaxSpace = 4L * 1024 * 1024 * 1024;

        internal static string Folder
        {
            get
            {
                string dir = Path.Combine(Application.persistentDataPath, "Cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static string FileFor(string url, int version)
        {
            string noQuery = url.Split('?')[0];
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(noQuery));
            return Path.Combine(Folder, Convert.ToHexString(hash).ToLowerInvariant(), version.ToString());
        }

        public static bool ready { get { return true; } }

        public static long maximumAvailableDiskSpace
        {
            get { return s_MaxSpace; }
            set { s_MaxSpace = value; }
        }

        public static long spaceOccupied
        {
            get
            {
                long total = 0;
                foreach (string f in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories)) total += new FileInfo(f).Length;
                return total;
            }
        }

        public static bool IsVersionCached(string url, int version) { return File.Exists(FileFor(url, version)); }

        static uint[] s_CrcTable;

        /// <summary>CRC-32 (IEEE) of the downloaded bundle file, compared with the crc given to LoadFromCacheOrDownload.</summary>
        internal static uint Crc32(byte[] data)
        {
            if (s_CrcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            // Unity checks the crc given to LoadFromCacheOrDownload against the uncompressed
            // bundle contents, not the raw file, so a crc taken from a Unity build need not match
            // this value.
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
