/*
 * Keeps one persistent NotificationsManager component that registers the device push token and
 * routes delivered local notifications to a handler. Init creates the GameObject, and its
 * constructor publishes the static instance. The init callback and token registration then run
 * from Update. Android delivers local notifications as JSON to OnAndroidLocalNotificationMessage,
 * which drops the matching pending entry and forwards the text and user data to onNotification.
 */
using System.Collections.Generic;
using MiniJSON;
using rpc;
using System.Collections;
using net;
using utils;
using world;
using UnityEngine;

namespace Platform
{
  public class NotificationsManager : MonoBehaviour
  {
    public delegate void Callback();

    private const int PUSH_TYPE_IOS = 1;
    private const int PUSH_TYPE_ANDROID = 2;
    private const int PUSH_TYPE_WIN = 3;

    /// <summary>
    /// Passed as the type argument to onNotification; delivered local notifications use
    /// NOTIFICATION_TYPE_LOCAL.
    /// </summary>
    private const int NOTIFICATION_TYPE_LOCAL = 1;
    private const int NOTIFICATION_TYPE_REMOTE = 2;
    
    // Keys for userdata passed with notifications
    public const int NOTIF_KEY_CAPBUILD = 1;
    public const int NOTIF_KEY_CAPUPGRADE = 2;
    public const int NOTIF_KEY_MECHREPAIR = 10;
    public const int NOTIF_KEY_MECHREPAIRALL = 11;
    public const int NOTIF_KEY_MECHUPGRADE = 12;
    public const int NOTIF_KEY_SECTOR_CLAIM = 20;
    public const int NOTIF_KEY_OPERATION_THREAT = 21;
    public const int NOTIF_KEY_VICTORY_THREAT = 22;
		/// <summary>
		/// Every type from 30 through 39 inclusive maps to the same "rem" key in getKey.
		/// </summary>
		public const int NOTIF_KEY_REMINDER_START = 30;
		public const int NOTIF_KEY_REMINDER_END = 39;
    public const int NOTIF_KEY_POWER_CELLS_DELIVERED = 40;
    public const int NOTIF_KEY_POWER_CELLS_ALL_CHARGED = 41;

    /// <summary>
    /// Builds a new one-element array on each access, picking the entry by
    /// BundleManager.superweapon.
    /// </summary>
    private static string[] GCM_SENDER_IDS
    {
      get
      {
        if (BundleManager.superweapon)
        {
          return new string[] { "GCM_SENDER_ID_PLACEHOLDER_1" };
        }

        return new string[] { "GCM_SENDER_ID_PLACEHOLDER_2" };
      }
    }

    private static void ResetAndroidLocalNotifications()
    {
      
    }
    
    private static Callback m_onInit;

    public static NotificationsManager instance = null;
    private static string m_pushToken = null;
    
    /// <summary>
    /// Static and readonly, so it is shared by all instances and never replaced. An entry leaves it
    /// when a delivered payload matches it.
    /// </summary>
    private static readonly Dictionary<int, Dictionary<string, string>> pendingLocalNotifications = new Dictionary<int, Dictionary<string, string>>();

    /// <summary>
    /// If an instance already exists, the callback runs at once. Otherwise the callback is stored
    /// and runs from the new component's first Update, so the caller hears back a frame later.
    /// Because the constructor sets instance during AddComponent, a second Init before that frame
    /// takes the immediate path.
    /// </summary>
    public static void Init(Callback onInit)
    {
      if (instance != null)
      {
        ResetAndroidLocalNotifications(); // This is faster.
        onInit();
        return;
      }

      m_onInit = onInit;

      GameObject obj = new GameObject("NotificationsManager");
      DontDestroyOnLoad(obj);

      obj.AddComponent(typeof(NotificationsManager));
    }

    private static void cancelAllLocalNotifications()
    {
     
    }

    public static void Dispose()
    {
			// Expects Init to have run, since a null instance makes this line throw. Clearing
			// instance afterwards lets the next Init build a fresh object.
			Destroy(instance.gameObject);
			instance = null;  
    }

    public NotificationsManager()
    {
      // Unity runs this when AddComponent attaches the component, so instance is set before Init
      // returns.
      instance = this;
      onNotification = notificationHandler;
    }

    public static string Token { get { return m_pushToken; } }

    public delegate void OnNotification(int type, string alertBody, object payload);

    public OnNotification onNotification;

    void Update()
    {
      if (m_onInit != null)
      {
        m_onInit();
        m_onInit = null;
      }

      if (m_pushToken != null) 
      {
        // Setup reads m_pushToken, so it must run before the token is cleared. Clearing it means
        // each token value is registered once.
        Setup();
        m_pushToken = null;
      }
    }

    void OnApplicationQuit()
    {
      RemoveBadgeIcon();
    }

    void OnApplicationPause(bool pauseStatus)
    {
      // The badge is cleared on both pause and resume, but local notifications are reset only on
      // resume.
      RemoveBadgeIcon();

      if (!pauseStatus)
      {
        ResetAndroidLocalNotifications(); // This is faster.
      }
    }

    private static void Setup()
    {
      rpc.User.push(m_pushToken, PUSH_TYPE_ANDROID);

      FlareTracking.signal_register("gcm", m_pushToken);
    }
    
    public static void ScheduleLocalNotification(string text, int seconds, Dictionary<string, string> user, bool addSound = false)
    {
    }

    public void OnAndroidLocalNotificationMessage(string payloadString)
    {
      // Input that is not a JSON object does not cast to a dictionary and is ignored.
      Dictionary<string, object> payload = MiniJSON.Json.Deserialize(payloadString) as Dictionary<string, object>;
      if (payload == null)
      {
        return;
      }

      // Removes only the first pending entry that shares any key with an equal string value. Both
      // loops stop at once, because removing from a dictionary while enumerating it would throw.
      // For example, pending {5: {"cb": "7", "track": "cap_built"}} and payload {"cb": 7} match
      // since 7.ToString() is "7", so entry 5 is removed.
      bool found = false;
      foreach (KeyValuePair<int, Dictionary<string, string>> entry in pendingLocalNotifications)
      {
        foreach (KeyValuePair<string, object> userEntry in payload)
        {
          if (entry.Value.ContainsKey(userEntry.Key) && payload[userEntry.Key].ToString() == entry.Value[userEntry.Key])
          {
            pendingLocalNotifications.Remove(entry.Key);
            found = true;
            break;
          }
        }

        if (found)
        {
          break;
        }
      }

      if (onNotification != null)
      {
        // Expects the payload to carry "text" and "user"; the indexer throws if either key is
        // missing.
        onNotification(NOTIFICATION_TYPE_LOCAL, payload["text"] as string, payload["user"]);
      }
    }

    public static void RemoveLocalNotification(Dictionary<string, string> user)
    {
      
    }

    public static void RemoveBadgeIcon()
    {
    }

    /// <summary>
    /// Returns a two-entry dictionary {key: name, "track": label}, and for NOTIF_KEY_CAPBUILD and
    /// NOTIF_KEY_CAPUPGRADE the name argument is replaced by the id. For example,
    /// getKey(NOTIF_KEY_CAPBUILD, "x", 7) gives {"cb": "7", "track": "cap_built"}. Both power-cell
    /// types share "pc" and differ only by track. A type that matches no branch leaves key null,
    /// and Add then throws ArgumentNullException.
    /// </summary>
    public static Dictionary<string, string> getKey(int type, string name, int id)
    {
      string key = null;
      string track = null;
      if (type == NOTIF_KEY_CAPBUILD)
      {
        key = "cb";
        name = id.ToString();
        track = "cap_built";
      }
      else if (type == NOTIF_KEY_CAPUPGRADE)
      {
        key = "cu";
        name = id.ToString();
        track = "cap_upgraded";
      }
      else if (type == NOTIF_KEY_MECHREPAIR || type == NOTIF_KEY_MECHREPAIRALL)
      {
        key = "r";
        track = "rig_repaired";
      }
      else if (type == NOTIF_KEY_MECHUPGRADE)
      {
        key = "u";
        track = "rig_upgraded";
      }
      else if (type == NOTIF_KEY_SECTOR_CLAIM)
      {
        key = "scl";
        track = "sector_claimed";
      }
      else if (type == NOTIF_KEY_OPERATION_THREAT)
      {
        key = "sop";
        track = "operation_threat";
      }
      else if (type == NOTIF_KEY_VICTORY_THREAT)
      {
        key = "svic";
        track = "victory_threat";
      }
			else if (type >= NOTIF_KEY_REMINDER_START && type <= NOTIF_KEY_REMINDER_END)
			{
				key = "rem";
        track = "reminder";
			}
      else if (type == NOTIF_KEY_POWER_CELLS_DELIVERED)
      {
        key = "pc";
        track = "delivered";
      }
      else if (type == NOTIF_KEY_POWER_CELLS_ALL_CHARGED)
      {
        key = "pc";
        track = "charged";
      }

      Dictionary<string, string> result = new Dictionary<string, string>();
      result.Add(key, name);
      result.Add("track", track);

      return result;
    }

    private static void notificationHandler(int type, string alertBody, object payload)
    {
			if (payload is IDictionary)
			{
				var data = payload as IDictionary<string, string>;
			}
    }
  }
}
