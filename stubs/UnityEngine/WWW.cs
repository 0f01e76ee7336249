// Stand-in for the Unity engine (UnityEngine), not the real engine: WWW (HTTP GET through HttpClient, run in
// the background and polled by the frame loop; file: URLs read from disk) and UnityException.
// PRILETIA_HOSTS ("hostname=host:port,...") maps a URL's host name to another address before fetching, as a
// device's hosts file would; the URL itself (and the cache kept by it) stays as the game wrote it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient();
        static Dictionary<string, string> s_Hosts;

        readonly string m_Url;
        Task m_Task;
        volatile bool m_Finished;
        bool m_Done;
        float m_Progress;
        byte[] m_Bytes;
        string m_Error;
        AssetBundle m_Bundle;
        bool m_BundleMade;
        Texture2D m_Texture;
        // LoadFromCacheOrDownload
        bool m_Cached;
        int m_Version;
        uint m_Crc;

        public WWW(string url) : this(url, false, 0, 0u) { }

        WWW(string url, bool cached, int version, uint crc)
        {
            m_Url = url;
            m_Cached = cached;
            m_Version = version;
            m_Crc = crc;
            if (cached)
            {
                string cacheFile = Caching.FileFor(url, version);
                if (File.Exists(cacheFile))
                {
                    m_Bytes = File.ReadAllBytes(cacheFile);
                    File.SetLastAccessTimeUtc(cacheFile, DateTime.UtcNow);
                    m_Finished = true;
                    return;
                }
            }
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Uri target = MapHost(uri);
                m_Task = Task.Run(() => Download(target));
            }
            else if (uri != null && uri.IsFile)
            {
                ReadFile(uri.LocalPath);
            }
            else
            {
                m_Error = "<url> malformed";
                m_Finished = true;
            }
        }

        /// <summary>The URL with its host name replaced by the PRILETIA_HOSTS entry for it, if any.</summary>
        static Uri MapHost(Uri uri)
        {
            if (s_Hosts == null)
            {
                Dictionary<string, string> hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string setting = Environment.GetEnvironmentVariable("PRILETIA_HOSTS");
                if (!string.IsNullOrEmpty(setting))
                {
                    foreach (string pair in setting.Split(','))
                    {
                        int eq = pair.IndexOf('=');
                        if (eq > 0) hosts[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                    }
                }
                s_Hosts = hosts;
            }
            string address;
            if (!s_Hosts.TryGetValue(uri.Host, out address)) return uri;
            UriBuilder builder = new UriBuilder(uri);
            int colon = address.LastIndexOf(':');
            if (colon > 0)
            {
                builder.Host = address.Substring(0, colon);
                builder.Port = int.Parse(address.Substring(colon + 1));
            }
            else
            {
                builder.Host = address;
            }
            return builder.Uri;
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return LoadFromCacheOrDownload(url, version, 0u); }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return new WWW(url, true, version, crc);
        }

        void ReadFile(string path)
        {
            try
            {
                m_Bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                m_Error = "Couldn't open file " + path + ": " + e.Message;
            }
            m_Finished = true;
        }

        async Task Download(Uri uri)
        {
            try
            {
                using (HttpResponseMessage response = await s_Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    long? length = response.Content.Headers.ContentLength;
                    MemoryStream data = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        byte[] buffer = new byte[16384];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            data.Write(buffer, 0, read);
                            if (length.HasValue && length.Value > 0) m_Progress = Math.Min(0.99f, (float)data.Length / length.Value);
                        }
                    }
                    m_Bytes = data.ToArray();
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            m_Finished = true;
        }

        /// <summary>Called once the download ended: LoadFromCacheOrDownload checks the CRC and stores the bundle.</summary>
        void Complete()
        {
            m_Done = true;
            if (!m_Cached || m_Error != null || m_Bytes == null) return;
            if (m_Crc != 0 && Caching.Crc32(m_Bytes) != m_Crc)
            {
                m_Error = "CRC Mismatch. Provided " + m_Crc.ToString("x") + ", calculated " + Caching.Crc32(m_Bytes).ToString("x") + " from data. Will not load AssetBundle '" + m_Url + "'";
                return;
            }
            string cacheFile = Caching.FileFor(m_Url, m_Version);
            if (!File.Exists(cacheFile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                File.WriteAllBytes(cacheFile, m_Bytes);
            }
        }

        public bool isDone
        {
            get
            {
                if (!m_Done && m_Finished) Complete();
                return m_Done;
            }
        }

        public float progress { get { return isDone ? 1f : m_Progress; } }
        public string url { get { return m_Url; } }

        public string error
        {
            get
            {
                if (!isDone) return null;
                return m_Error;
            }
        }

        void CheckDone()
        {
            if (!isDone) throw new UnityException("WWW is not ready downloading yet");
        }

        public byte[] bytes
        {
            get
            {
                CheckDone();
                return m_Bytes ?? new byte[0];
            }
        }

        public string text
        {
            get
            {
                CheckDone();
                return m_Bytes == null ? string.Empty : TextAsset.DecodeText(m_Bytes);
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                CheckDone();
                if (!m_BundleMade)
                {
                    m_BundleMade = true;
                    if (m_Error == null && m_Bytes != null) m_Bundle = AssetBundle.FromBytes(m_Bytes, m_Url);
                }
                return m_Bundle;
            }
        }

        public Texture2D texture
        {
            get
            {
                CheckDone();
                if ((object)m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    if (m_Bytes != null) m_Texture.LoadImage(m_Bytes);
                }
                return m_Texture;
            }
        }

        public void Dispose() { }
    }
}
