/*
 * Fetches a system announcement over HTTP, parses its JSON and keeps the new-announcement flag,
 * content and header in static fields for the UI to read. init builds the request URL from the
 * last stored update time and hooks the success and failure handlers. On success, parse either
 * fills the fields and raises OnSystemAnnounceReady or falls into the failure path.
 */
using System.Collections.Generic;
using UnityEngine;
using net;

namespace utils
{
	public class SystemAnnounceManager 
	{
		public const string SYSTEM_ANNOUNCE_UPDATE_TIME = "SystemAnnounceUpdateTime";

		private static string m_url = null;

		private static bool m_isNewAnnounce = false;
		private static string m_AnnounceContent = null;
		private static string m_AnnounceHeader = null;

		private static Dictionary<string, object> m_data = null;
		

		public delegate void Callback();

		public static Callback OnSystemAnnounceReady = null;
		public static Callback OnSystemAnnounceFailure = null;

		public static void init()
		{
			// An absent key gives an empty string, so the first request sends updatetime=0.
			string updateTime = PlayerPrefs.GetString(SYSTEM_ANNOUNCE_UPDATE_TIME);
			if (string.IsNullOrEmpty(updateTime))
			{
				updateTime = "0";
			}
			
			m_url = Global.CYTATEC_URL + "info/get_announce?updatetime=" + updateTime;
			
			// Request the announcement.
			HttpClient client = net.HttpClient.create(m_url);
			client.OnSuccess += onDownloadSuccess;
			client.OnFailure += onDownloadFailure;
		}

		public static bool IsNewAnnounce
		{
			set {m_isNewAnnounce = value;}
			get {return m_isNewAnnounce;}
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
			// Without a failure listener, any load or parse failure disables the client.
			Logger.Crash("[SystemAnnounceManager] failed to load " + m_url + " error=" + message);

			if (OnSystemAnnounceFailure != null)
				OnSystemAnnounceFailure();
			else
				UI.Fatals.ClientDisabled();
		}

		private static void parse(string SystemAnnounce)
		{
			object obj = MiniJSON.Json.Deserialize(SystemAnnounce);
			if(obj is Dictionary<string, object>){
				m_data = obj as Dictionary<string, object>;
			}

			// Covers both a JSON parse failure and a top-level value that is not an object; the
			// failure path then runs with a null message.
			if (m_data == null)
			{
				Logger.Crash("[SystemAnnounceManager] was not successfully parsed");
				onDownloadFailure(null, null);
				return;
			}
			if (m_data.ContainsKey("newannounce"))
			{
				m_isNewAnnounce = bool.Parse(m_data["newannounce"].ToString());
				// Stores the current client time in seconds, which the next init sends as
				// updatetime.
				PlayerPrefs.SetString(SYSTEM_ANNOUNCE_UPDATE_TIME, TimeUtils.getClientTimeSeconds().ToString());
			}
			
			if (m_data.ContainsKey("content"))
			{
				m_AnnounceContent = m_data["content"].ToString();
			}
			if (m_data.ContainsKey("header") && m_data.ContainsKey("header"))
			{
				if (m_data["header"] != null)
				{
					m_AnnounceHeader = m_data["header"].ToString();
				}
			}

			// Raised even when some keys were absent, in which case the earlier content or header
			// values remain.
			if (OnSystemAnnounceReady != null)
				OnSystemAnnounceReady();

		}

		public static string getAnnounceContent()
		{
			return m_AnnounceContent;
		}

		public static string getAnnounceHeader()
		{
			return m_AnnounceHeader;
		}

	}
}
