/*
 * Downloads a JSON manifest and extracts a revision number from it. init starts the HTTP request,
 * and the success handler parses the body into m_data, sets revision and invokes OnManifestReady.
 * Download or parse failures go to OnManifestFailure, or disable the client when that callback is
 * unset. OnManifestReady must be assigned before a response arrives because it is invoked without
 * a null check. destroy drops the parsed data but leaves revision as it was.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using net;
using UnityEngine;


namespace utils
{
    public class ManifestManager
    {
        public delegate void Callback();

        private static int m_revision;
        private static Dictionary<String, object> m_data;

        public static Callback OnManifestReady;
        public static Callback OnManifestFailure;		

		private static string m_url = null; 

		public static void init()
		{			
			// The client time in milliseconds is appended as the query string, so each request
			// uses a distinct URL.
			ManifestManager.m_url = Global.CYTATEC_URL + "info/manifest?" + TimeUtils.getClientTimeMilliseconds();
			net.HttpClient get = net.HttpClient.create(m_url);
            get.OnSuccess += onDownloadSuccess;
            get.OnFailure += onDownloadFailure;
		}

        public static int revision
        {
            get { return m_revision; }
        }

        public static void destroy()
        {
            m_data = null;
        }

        private static void onDownloadSuccess(String data, Dictionary<string, string> headers)
        {
            parse(data);
        }

        /// <summary>
        /// This handler is also reached from parse, with a null message and null headers, when the
        /// body is not a JSON object.
        /// </summary>
        private static void onDownloadFailure(String message, Dictionary<string, string> headers)
        {
            Logger.Crash("[ManifestManager] failed to load " + m_url + " error=" + message);

            if( ManifestManager.OnManifestFailure != null )
            {
                ManifestManager.OnManifestFailure();
            }
            else
            {
                UI.Fatals.ClientDisabled();
            }
        }

        private static void parse(String manifest)
        {
            object obj = MiniJSON.Json.Deserialize(manifest);

            if (obj is Dictionary<string, object>) 
			{
                m_data = obj as Dictionary<string, object>;
            }

            if (m_data == null)
            {
                Logger.Crash("[ManifestManager] manifest was not successfully parsed");
                onDownloadFailure(null, null);
            }
            else
            {
                m_revision = 0;

                // A value under the key built from "r" and 1804 takes precedence over "current",
                // and when that key is absent "current" must exist. The chosen value must be an
                // integer string or int.Parse throws. Values of zero or below leave revision at 0.
                if( m_data.ContainsKey("r" + 1804) )
                {
                    int build = int.Parse(m_data["r" + 1804].ToString());
                    if (build > 0)
                    {
                        m_revision = build;
                    }                    
                }
                else
                {
                    int build = int.Parse(m_data["current"].ToString());
                    if (build > 0)
                    {
                        m_revision = build;
                    }                    
                }

                ManifestManager.OnManifestReady();
            }
        }

    }
}
