using System.Collections.Generic;
using System.Text;
using MiniJSON;
using net;
using world;
using utils;
using Engine;
using UnityEngine;

namespace Platform
{
  /// <summary>
  /// Singleton that queues tracking events in a static batch and posts them with at most one HTTP
  /// request in flight at a time.
  /// </summary>
  public class FlareTracking
  {
		/// <summary>
		/// Static, so events queued survive destroy() and are sent by the next instance.
		/// </summary>
		private static List<Dictionary <string, object> > m_batch = new List<Dictionary <string, object> >();

		private static FlareTracking s_instance = null;

    private static FlareTracking instance
    {
      get
			{
				if (s_instance == null)
				{
					s_instance = new FlareTracking();
				}

				return s_instance;
			}
    }
			
		/// <summary>
		/// Until both user_id and session_id are non-null, every track call is silently dropped.
		/// </summary>
		public static void init(string user_id, string session_id, string endpoint_url, string abtest)
		{
			instance.m_user_id = user_id;
			instance.m_session_id = session_id;
			instance.m_url = endpoint_url;
			instance.m_abtest = abtest;
		}

		/// <summary>
		/// Clears the instance but leaves m_batch intact; a later call recreates an instance with
		/// null ids, so tracking stays off until init runs again.
		/// </summary>
		public static void destroy()
		{
			s_instance = null;
		}

    private const string ACTION_USER_ATTR = "USER_ATTR";
    private const string ACTION_CURRENCY_GIVEN = "CURRENCY_GIVEN";
    private const string ACTION_PURCHASE_ITEM = "PURCHASE_ITEM";
    private const string ACTION_EVENT = "EVENT";
    private const string ACTION_SIGNAL_REGISTER = "SIGNAL_REGISTER";
    private const string ACTION_SIGNAL_CONFIG = "SIGNAL_CONFIG";

    private const string SIGNAL_TYPE_APNS = "apns";
    private const string SIGNAL_TYPE_GCM = "gcm";

    private const int COMPRESSION_THRESHOLD_BYTES = 500;

    private HttpClient m_http;

    private string m_user_id;
    private string m_session_id;

		private string m_url;
		private string m_abtest;

    private static string session_id { get { return instance.m_session_id; } }
    public static string user_id { get { return instance.m_user_id; } }
    public static string abtest { get { return instance.m_abtest; } }

		public delegate void OnData(string data);
    public OnData OnSuccess;

    public FlareTracking()
    {
    }

    /// <summary>
    /// track user attributes
    /// </summary>
    public static void track_user_attributes(Dictionary<string, object> attributes)
    {
      instance.track(ACTION_USER_ATTR, attributes);
    }

    /// <summary>
    /// track someone being given virtual currency (e.g. influence, salvage)
    /// </summary>
    /// <param name="amount">value of given currency</param>
    /// <param name="currency">type of currency</param>
    public static void track_currency_given(int amount, string currency)
    {
      instance.track(ACTION_CURRENCY_GIVEN, new Dictionary<string, object>()
        {
          { "vamount", amount },
          { "vcurr", currency }
        }
      );
    }

    /// <summary>
    /// track generic event from the client
    /// </summary>
    /// <param name="name">event name, just a string</param>
    /// <param name="payload">event payload, key value pairs of anything you want</param>
    public static void track_event(string name, Dictionary<string, object> payload = null, bool sendImmediately = true)
    {
      instance.track(ACTION_EVENT, new Dictionary<string, object>()
        {
          { "eventName", name }
        },
        payload,
        sendImmediately
      );
    }

    /// <summary>
    /// save a mobile service signal endpoint (e.g. apns device token)
    /// </summary>
    /// <param name="type">the service type: SIGNAL_TYPE_APNS or SIGNAL_TYPE_GCM</param>
    /// <param name="code">the device token code from the service</param>
    public static void signal_register(string type, string code)
    {
      instance.track(ACTION_SIGNAL_REGISTER, new Dictionary<string, object>()
        {
          { "type", type },
          { "code", code }
        }
      );
    }

    /// <summary>
    /// notify the back end if push has been enabled or not
    /// </summary>
    /// <param name="enabled">whether push has been enabled or disabled</param>
    public static void signal_config(bool enabled)
    {
      instance.track(ACTION_SIGNAL_CONFIG, new Dictionary<string, object>()
        {
          { "enabled", enabled ? "1" : "0" }
        }
      );
    }

    /// <summary>
    /// A request is in flight while m_http is set; the success and failure handlers reset it to
    /// null.
    /// </summary>
    private bool busy
    {
      get
      {
        return m_http != null;
      }
    }

    private static bool enabled
    {
      get
      {
        return user_id != null && session_id != null;
      }
    }

    /// <summary>
    /// Attempt to send a batch of events
    /// </summary>
		private void mlog()
    {
      if ( enabled == false ) return;

      // Serializes the whole queue into one JSON array, so one request carries every event queued
      // since the last send.
      string data = Json.Serialize(m_batch);
  
      call(m_url+"event/1/mlog", data, mlog_success, mlog_failure);

			// Cleared after call() so events added while the request runs stay queued for the next
			// send.
			m_batch.Clear();
    }

    private void mlog_success(string data)
    {
			// Drains whatever was queued while the previous request was pending; stops once the
			// queue is empty.
			if (m_batch.Count > 0)
			{
				mlog();
			}
    }

    /// <summary>
    /// Failure is treated like success: the sent batch is already cleared and is never re-sent, and
    /// only newer events go out.
    /// </summary>
    private void mlog_failure(string data)
    {
      // just in case our data was corrupted by something
      mlog_success(data);
    }

    /// <summary>
    /// Adds client stats (fps, memory, balances, sectors) to the payload, queues the event, and
    /// sends at once if no request is running.
    /// </summary>
    private void track(string action, Dictionary<string, object> attr, Dictionary<string, object> payload = null, bool sendToMixpanel = true)
    {
      if (enabled == false)
      {
        return;
      }

      // A null payload becomes an empty one so the stats below can always be added.
      if (payload == null)
      {
        payload = new Dictionary<string, object>();
      }

      // log this event to prod?
      if (sendToMixpanel)
      {
        payload["dashboard"] = "mixpanel";
      }

			if (FPS.Frames > 0)
			{
				payload["fps"] = FPS.Frames;
				// Converts bytes to whole megabytes by integer division, e.g. 52428800 / 1024 /
				// 1024 = 50.
				payload["mem_used_mb"] = MemoryManager.Used / 1024 / 1024;
			}

			if (Player.loaded())
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				if (player != null)
				{
					payload["balance_influence"] = player.getResource(Player.EResourceType.InfluenceRes);
					payload["balance_phazon"] = player.getResource(Player.EResourceType.PhazonRes);
					payload["balance_credits"] = player.getResource(Player.EResourceType.CreditRes);
					payload["balance_battle_xp"] = player.Tier.Points;
					payload["total_time_spent_in_game"] = SessionTracker.getTimeInGame();
					payload["user_leaderboard_rating"] = player.Rating;
					payload["mechs_owned"] = player.MechData.totalMechs();

					// Lets the mech data write its own power cell keys straight into this payload.
					player.MechData.getPowerCellTracking(payload);
				}
			}

			if (metaMap.MetaData.loaded(UserSerialization.ELocation.Home))
			{
				metaMap.MetaData metaData = metaMap.MetaData.getMetaData(UserSerialization.ELocation.Home);
				payload["sectors_opened"] = metaData.numUnlockedSectors();
				payload["sectors_owned"] = metaData.numOwnedSectors();
			}

			Dictionary<string, object> item = new Dictionary<string, object>
      {
        { "action", action },
        { "attr", attr },
        { "payload", payload },
        { "sid", m_session_id },
				{ "appversion", "r1804.build964" }
      };

			m_batch.Add(item);

      // When busy, the event waits in m_batch and goes out from mlog_success after the current
      // request finishes.
      if (busy == false)
      {
        mlog();
      }
    }

		private void call(string url, string postData = null, OnData onSuccess = null, OnData onFailure = null) 
		{
			// With no URL, m_http stays null, so busy remains false and the batch was already
			// cleared by the caller.
			if (url == null || url.Length == 0)
			{
				return;
			}

			m_http = HttpClient.create(url);

			if(postData != null)
      {
        m_http.postData = Encoding.UTF8.GetBytes(postData);
      }

			m_http.OnSuccess += (data, headers) =>
			{
				// Reset before the callback, so a mlog started inside onSuccess keeps its new client.
				m_http = null;

				if (onSuccess != null)
				{
					onSuccess(data);
				}
			};

			m_http.OnFailure += (data, headers) => 
			{
				m_http = null;

				if (onFailure != null)
				{
					onFailure(data);
				}
			};
		}
  }
}
