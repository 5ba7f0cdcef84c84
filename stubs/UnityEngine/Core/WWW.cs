// Stand-in for Unity's WWW and WWWForm: real HTTP with System.Net.Http.
// The hosts that the game names (*.example) don't exist: the setting STANDIN_SERVER
// (for example http://127.0.0.1:5080) points them at this machine's server stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", m_fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public class WWW : YieldInstruction, IDisposable
    {
        static readonly System.Net.Http.HttpClient s_http = new System.Net.Http.HttpClient(new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.None })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        readonly Task m_task;
        byte[] m_bytes = new byte[0];
        string m_error;
        Dictionary<string, string> m_headers = new Dictionary<string, string>();
        AssetBundle m_bundle;

        public string url { get; private set; }

        public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData, Hashtable headers)
            : this(url, postData, headers?.Cast<DictionaryEntry>().ToDictionary(e => e.Key.ToString(), e => e.Value?.ToString())) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_task = Send(Rewrite(url), postData, headers);
        }

        // A URL on a host that the game names (*.example) goes to the server that STANDIN_SERVER
        // names; so does one on a fixed IP address of another machine (without the setting, it
        // goes to this machine's same port), so that no call leaves this machine.
        public static string Rewrite(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u)) return url;
            bool fixedAddress = System.Net.IPAddress.TryParse(u.Host, out System.Net.IPAddress ip) && !System.Net.IPAddress.IsLoopback(ip);
            if (!u.Host.EndsWith(".example") && !fixedAddress) return url;
            string server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
            if (server == null) return fixedAddress ? "http://127.0.0.1:" + u.Port + u.PathAndQuery : url;
            return server.TrimEnd('/') + u.PathAndQuery;
        }

        async Task Send(string target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var h in headers)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                using (HttpResponseMessage response = await s_http.SendAsync(request).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Dictionary<string, string> hs = new Dictionary<string, string>();
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    hs["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    m_headers = hs;
                    m_bytes = body;
                    if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                m_error = ex is TaskCanceledException ? "Request timeout" : ex.GetBaseException().Message;
            }
        }

        public bool isDone { get { return m_task.IsCompleted; } }
        /// <summary>
        /// Progress jumps from 0 to 1 when the task completes, unlike Unity, which reports how much
        /// of the download is done in between.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? m_error : null; } }
        public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(m_bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return isDone ? m_headers : new Dictionary<string, string>(); } }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        // An asset bundle is a blank placeholder named after the file it came from.
        public AssetBundle assetBundle
        {
            get
            {
                if (m_bundle == null && isDone && m_error == null)
                {
                    m_bundle = new AssetBundle();
                    m_bundle.name = System.IO.Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath);
                }
                return m_bundle;
            }
        }

        /// <summary>
        /// The version is ignored and nothing is cached, so each call downloads again, unlike
        /// Unity, which serves a cached bundle of that version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

        /// <summary>
        /// The request is neither cancelled nor released, unlike Unity, whose Dispose aborts a
        /// download still running.
        /// </summary>
        public void Dispose() { }
    }
}
