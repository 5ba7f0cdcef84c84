/*
 * Downloads a JSON server list and picks the game server URL into Global.CYTATEC_URL from the
 * client version and, for versions not starting with "0", the SDK channel. init wires the HTTP
 * callbacks and reads the bundle version; on success parse decodes the text, getServer chooses the
 * URL, and OnServerListReady fires unless an update hint was shown. On a failed download, or a
 * decode that leaves no stored data, OnServerListFailure runs, or the client is disabled if nobody
 * subscribed.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform;
using MiniJSON;

namespace utils
{
    public class ServerListManager
    {
        public delegate void Callback();

        private static string m_url;
        private static Dictionary<string, object> m_data;
        public static Callback OnServerListReady;
        public static Callback OnServerListFailure;
        public static string DownloadUrl;
        /// <summary>
        /// Set once checkChannelVersion finds a newer required client; it holds back
        /// OnServerListReady and is not reset by destroy.
        /// </summary>
        private static bool isUpdateVersion = false;
        
        private static string version = "1.0.0";

        public static void init()
        {
            m_url = "https://update.example/serverList.json";
            net.HttpClient client = net.HttpClient.create(m_url);
            client.OnSuccess += onDownloadSuccess;
            client.OnFailure += onDownloadFailure;

            // Read after the callbacks are attached; getServer uses it to choose the server key.
            version = BundleManager.versionName;
        }

        public static void destroy()
        {
            m_data = null;
        }

        private static void onDownloadSuccess(string data, Dictionary<string, string> headers)
        {
            parse(data);
        }

        private static void onDownloadFailure(string message, Dictionary<string, string> headers)
        {
            Logger.Crash("[ServerListManager] failed to load " + m_url + " error=" + message);
            if (OnServerListFailure != null)
                OnServerListFailure();
            else
                UI.Fatals.ClientDisabled();
        }

        private static void parse(string serverConfig)
        {
            object data = Json.Deserialize(serverConfig);
            if (data is Dictionary<string, object>)
            {
                m_data = data as Dictionary<string, object>;
                // getServer only runs for a payload that decoded to a JSON object, so m_data is
                // set on entry.
                getServer();
            }
            if (m_data == null)
                onDownloadFailure(null, null);
            else if(isUpdateVersion == false)
                OnServerListReady();
        }

        private static void getServer()
        {
            if (m_data == null)
            {
                Logger.Crash("[ServerListManager] failed to decode ");
                UI.Fatals.ClientDisabled();
            }

            if (!version.StartsWith("0"))
            {
                checkChannelVersion();
                return;
            }

            // Only an exact key match counts; otherwise the "0.0.0" entry is the fallback, and if
            // it is absent CYTATEC_URL keeps its earlier value.
            foreach (KeyValuePair<string, object> keyValuePair in m_data)
            {
                if (string.Compare(keyValuePair.Key, version) == 0)
                {
                    Global.CYTATEC_URL = keyValuePair.Value.ToString();
                    return;
                }
            }
            if (m_data.ContainsKey("0.0.0"))
            {
                Global.CYTATEC_URL = m_data["0.0.0"].ToString();				
            }
        }

        public static void setDefalutServer()
        {
            Global.CYTATEC_URL = string.Empty;
        }

        private static void checkChannelVersion()
        {
            string channelName = BrivoRix.Unity3d.SdkU3d.getChannel();
            if(m_data.ContainsKey(channelName))
            {
                Dictionary<string, object> ChannelData = m_data[channelName] as Dictionary<string, object>;
                // The zenvalor channel keeps its version keys one level deeper, under "Android".
                if(string.Compare( ChannelName.zenvalor.ToString(), channelName) == 0)
                {
                    Dictionary<string, object> ChannelZenvalorData = null;
                    ChannelZenvalorData = ChannelData["Android"] as Dictionary<string, object>;
                    ChannelData = ChannelZenvalorData;
                }

                if (ChannelData.ContainsKey(version))
                {
                    Global.CYTATEC_URL = ChannelData[version].ToString();
                }
                else
                {
                    // A version missing from the channel falls back to the top-level "0.0.0"
                    // entry, not one inside the channel.
                    Global.CYTATEC_URL = m_data["0.0.0"].ToString();
                }
                if (ChannelData.ContainsKey("DownloadUrl"))
                {
                    DownloadUrl = ChannelData["DownloadUrl"].ToString();
                }
                else
                {
                    DownloadUrl = null;
                }

                // A positive result means the listed minimum client is newer, e.g. "1.2.0" against
                // "1.1.5" gives 10200 - 10105 = 95.
                if (VersionComparison(ChannelData["LastClientVersion"].ToString(), version) > 0)
                {
                    isUpdateVersion = true;
                    TitleInstance.ShowUpdateVersionHint();
                }
            }
        }

        /// <summary>
        /// Without a download link the app quits; otherwise the link is opened.
        /// </summary>
        public static void UpdateVersion()
        {
            if(string.IsNullOrEmpty(DownloadUrl))
            {
                Application.Quit();
            }
            else
            {
                Application.OpenURL(DownloadUrl);
            }
        }

        private static int VersionComparison(string version1, string version2)
        {
            return VersionValue(version1) - VersionValue(version2);
        }

        /// <summary>
        /// Weights parts by 100 to the power 2 - index: "1.2.3" gives 10000 + 200 + 3 = 10203. From
        /// the fourth part on, the weight truncates to 0 and adds nothing; a part of 100 or more
        /// spills into the next higher place.
        /// </summary>
        private static int VersionValue(string version)
        {
            int result = 0;

            if(string.IsNullOrEmpty(version))
            {
                return 0;
            }

            string[] tempStr = version.Split('.');

            for (int i = 0; i < tempStr.Length; i++)
            {
                try
                {
                    int ver = int.Parse(tempStr[i]);
                    result += (int)System.Math.Pow(100, 2-i) * ver;
                }
                catch
                {
                    // Any non-numeric part makes the whole version worth 0.
                    result = 0;
                    return result;
                }
            }

            return result;
        }
    }
}
