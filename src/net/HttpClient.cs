using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;

namespace net
{
    public class HttpClient : MonoBehaviour
    {
        public delegate void OnData(string data, Dictionary<string, string> headers);
        public delegate void OnError(string message, Dictionary<string, string> headers);
        
        /// <summary>
        /// Passed as the failure message when the device is offline; CYTATEC compares against this
        /// exact string.
        /// </summary>
        public const string ERROR_NO_INTERNET_ACCESS = "no internet access available!";
    
        private string m_url = null;
        private WWWForm m_form = null;
        private byte[] m_postData = null;
        private Dictionary<string, string> m_headers = new Dictionary<string, string>();
    
        private WWW m_client = null;

	    public OnData OnSuccess = null;
	    public OnError OnFailure = null;

        /// <summary>
        /// Seconds of scaled frame time left, counted down by Update.
        /// </summary>
        private float m_timeout = 10;

        private static int m_id = 0;
        /// <summary>
        /// Returns null for a null or empty url. The no-op handlers let callers attach more with +=
        /// and keep the callbacks from ever being null delegates.
        /// </summary>
        public static HttpClient create(string url)
        {
            if (url != null && url.Length > 0)
            {
                string m_sid = "HttpClient #" + (++m_id);
                GameObject obj = new GameObject(m_sid);
                DontDestroyOnLoad(obj);

                HttpClient m_http = obj.AddComponent<HttpClient>();
                m_http.url = url;
                
                m_http.OnSuccess = delegate(string data, Dictionary<string, string> headers) { };
                m_http.OnFailure = delegate(string message, Dictionary<string, string> headers) { };

                return m_http;
            }        
            return null;
        }
    
        public string url
        {
            get { return m_url; }
            set { m_url = value; }
        }

        public byte[] postData
        {
            get { return m_postData; }
            set { m_postData = value; }
        }

        public void addParameter(string key, string val)
		{	
			if (m_form == null)
			{
				m_form = new WWWForm();
			}
			m_form.AddField(key, val);
		}
				
		public void addHeader(string key, string val)
		{
			// Dictionary.Add throws on a repeated key, so each header can be added only once;
			// Start adds Accept-Encoding itself for raw posts.
			m_headers.Add(key, val);
		}
		
		/// <summary>
		/// An offline device fails at once; Destroy is deferred to the end of the frame, so the
		/// failure callback still runs on a live component. Raw bytes take precedence over form
		/// fields, and only a raw post sends the added headers.
		/// </summary>
		public void Start()
		{
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log(ERROR_NO_INTERNET_ACCESS);
                Object.Destroy(this.gameObject);
                OnFailure(ERROR_NO_INTERNET_ACCESS, null);
                return;
            }

            if (m_url == null)
            {
                return;
            }
            
            if (m_postData != null)
            {
                m_headers.Add("Accept-Encoding", "gzip");
                m_client = new WWW(m_url, m_postData, m_headers);
            }
            else if (m_form != null)
            {
                m_client = new WWW(m_url, m_form);
            }
			else
			{
				m_client = new WWW(m_url);
			}

			StartCoroutine(WaitForRequest());
		}
		
		private IEnumerator WaitForRequest()
		{
            yield return m_client;
            if (m_client != null)
            {
                // The object is destroyed first, but the WWW is disposed only in OnDestroy, after
                // this frame, so text, bytes and headers can still be read below.
                Object.Destroy(this.gameObject);

                if (m_client.error == null)
                {
                    string body = m_client.text;
                    bool isGzipped = m_client.responseHeaders.ContainsKey("CONTENT-ENCODING") && m_client.responseHeaders["CONTENT-ENCODING"].ToLower() == "gzip";

                    // A body is inflated when the upper-case CONTENT-ENCODING header says gzip or
                    // the URL points at a .gz file; if inflating throws, the raw text is used
                    // instead.
                    if (isGzipped || m_url.ToLower().EndsWith(".gz") || m_url.ToLower().Contains(".gz?"))
                    {
                        try
                        {
                            using (MemoryStream zipStream = new MemoryStream(m_client.bytes))
                            using (GZipInputStream unzipStream = new GZipInputStream(zipStream))
                            using (MemoryStream uncompressedStream = new MemoryStream())
                            {
                                byte[] buffer = new byte[1024];
                                int count = 0;
                                while ((count = unzipStream.Read(buffer, 0, 1024)) > 0)
                                {
                                    uncompressedStream.Write(buffer, 0, count);
                                }
                                byte[] output = uncompressedStream.ToArray();

                                body = Encoding.UTF8.GetString(output, 0, output.Length);
                            }
                        }
                        catch (System.Exception e)
                        {
                            body = m_client.text;

                            e.ToString();
                        }
                    }

                    OnSuccess(body, m_client.responseHeaders);
                }
                else
                {
                    OnFailure(m_client.error, m_client.responseHeaders);
                }
            }
		}

        /// <summary>
        /// Time.deltaTime follows Time.timeScale, so a timeScale of 0 stops the countdown. On
        /// expiry the headers are null and the message differs from ERROR_NO_INTERNET_ACCESS, so
        /// CYTATEC treats it as a transport failure.
        /// </summary>
        void Update()
        {
            float dT = Time.deltaTime;
            m_timeout -= dT;
            if (m_timeout <= 0)
            {
                GameObject.Destroy(this.gameObject);
                OnFailure("HttpClient timed out on URL: " + m_url, null);
            }

        }

        void OnDestroy()
        {
            if(m_client != null)
            {
                m_client.Dispose();
                m_client = null;
            }
        }
	}
}
