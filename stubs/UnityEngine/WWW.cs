// Stand-in for the Unity engine (UnityEngine), not the real engine: WWW (HTTP through HttpClient, run in
// the background and polled by the frame loop; file: URLs read from disk), WWWForm and UnityException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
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

        readonly string m_Url;
        Task m_Task;
        volatile bool m_Finished;
        bool m_Done;
        float m_Progress;
        byte[] m_Bytes;
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        AssetBundle m_Bundle;
        bool m_BundleMade;
        Texture2D m_Texture;
        // LoadFromCacheOrDownload
        bool m_Cached;
        int m_Version;
        uint m_Crc;

        public WWW(string url) : this(url, null, null, false) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers, false) { }

        public WWW(string url, byte[] postData) : this(url, postData, null, false) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, false) { }

        WWW(string url, byte[] postData, Dictionary<string, string> headers, bool cached, int version = 0, uint crc = 0)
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
                m_Task = Task.Run(() => Download(uri, postData, headers));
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

        public static WWW LoadFromCacheOrDownload(string url, int version) { return LoadFromCacheOrDownload(url, version, 0u); }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return new WWW(url, null, null, true, version, crc);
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

        async Task Download(Uri uri, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await s_Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    Dictionary<string, string> got = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    got["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) got[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) got[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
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
                    m_Headers = got;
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
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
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

        public int bytesDownloaded { get { return m_Bytes == null ? 0 : m_Bytes.Length; } }

        public string text
        {
            get
            {
                CheckDone();
                return m_Bytes == null ? string.Empty : TextAsset.DecodeText(m_Bytes);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                CheckDone();
                return m_Headers;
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

        public Texture2D textureNonReadable { get { return texture; } }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            CheckDone();
            if (m_Bytes != null) tex.LoadImage(m_Bytes);
        }

        public void Dispose() { }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? string.Empty).Replace("%20", "+"); }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString((s ?? string.Empty).Replace('+', ' ')); }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in m_Fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
