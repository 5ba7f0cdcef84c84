/*
 * Static entry points that turn server or client error conditions into fatal dialogs through
 * FatalInstance.Create, each passing its notice key as the dialog's identifier. Message and header
 * text come from the notices table, and several fall back to internal strings when a notice key is
 * missing. The session and client checks first test reachability and, when the device is offline,
 * show the no-network dialog instead of their own.
 */
using fatal;
using UnityEngine;

namespace UI {
  public class Fatals {

		private static FatalInstance.ButtonStatus m_buttonStatus;

		public Fatals() {}

    // GENERIC fatals
    public static void ClientDisabled() {
      if ( ! HasNetworkAccess()) return;

      string key = "default_fatal";
      FatalInstance.Create(Localizer.exists("notices", key)            ?
                             Localizer.lookup("notices", key)          :
                             Localizer.lookup("internal", "fatalDefault"),
                           key);
    }
    public static void InvalidSession() {
      if ( ! HasNetworkAccess()) return;
      
      string key = "session_expired";

      // No dialog here: the expiry is recorded as a stat and the client restarts.
      utils.StatsManager.fatal(key);
      utils.Restart.Perform();
    }
    public static void OldSession() {
      if ( ! HasNetworkAccess()) return;
      
      string key = "session_invalidated";

      // The header falls back to null when its notice key is absent, unlike the message, which
      // uses the internal default.
      FatalInstance.Create(Localizer.exists("notices", key)            ?
                             Localizer.lookup("notices", key)          :
                             Localizer.lookup("internal", "fatalDefault"),
                           key,
                           Localizer.exists("notices", "session_expired_header") ?
                           Localizer.lookup("notices", "session_expired_header") :
                           null
                          );
    }
    public static void MaintenanceMode() {
      string key = "maintenance_mode";
      FatalInstance.Create(Localizer.lookup("notices", key), key);
    }

    // ORDER NULL FATAL
    public static void OrderNull(int errno) {
      string key = "null_order";
      // The error number is substituted into the message under the name errno.
      FatalInstance.Create(Localizer.lookup("notices", key, Localizer.sub("errno", errno.ToString())),
                           key
                          );
    }
		
		public static void UserBanned() {
			string key = "user_banned";
      int uid = net.CYTATEC.instance.getUserId();

      // A non-positive id from the network singleton falls back to the stored preference; if that
      // is also non-positive, the message shows N/A (for example, 0 then 0 gives N/A).
      if (uid <= 0) {
        uid = PlayerPrefs.GetInt("uid");
      }

      string uidStr = null;
      if (uid > 0) {
        uidStr = uid + "";
      } else {
        uidStr = "N/A";
      }

			FatalInstance.Create(Localizer.lookup("notices", key, Localizer.sub("uid", uidStr)),
			                     key,
                           null,
                           null,
                           FatalInstance.EType.Banned
			                    );
		}
    public static void NoNetworkAccess() {
      string key = "no_network_access";

      // Uses the Retry type with a button status predicate that is true once reachability is
      // anything but NotReachable; both the message and the header have internal fallbacks.
      FatalInstance.Create(Localizer.exists("notices", key)                       ?
                            Localizer.lookup("notices", key)                      :
                            Localizer.lookup("internal", "fatalNoNetworkAccess"),
                           key,
                           Localizer.exists("notices", "no_network_access_header") ?
                            Localizer.lookup("notices", "no_network_access_header") :
                            Localizer.lookup("internal", "fatalNoNetworkAccessHeader"),
                           null,
                           FatalInstance.EType.Retry,
                           new FatalInstance.ButtonStatus(
                            () => { return Application.internetReachability != NetworkReachability.NotReachable; }
                           ));
    }

		public static void OutOfSequence() {
			string key = "out_of_sequence";
			FatalInstance.Create(Localizer.lookup("notices", key), key);
		}
		public static void UpgradeRequired() {
			string key = "upgrade_required";
			// Update-type dialog, with a header only when its notice exists.
			FatalInstance.Create (Localizer.lookup("notices", key), key,
                            Localizer.exists("notices", "upgrade_required_header") ?
                              Localizer.lookup("notices", "upgrade_required_header") : null,
                            null,
                            FatalInstance.EType.Update
                          );
		}
    public static void AssetBundleFailure(string failures) {
      string key = "assetBundle_failure";
      FatalInstance.Create(Localizer.lookup("notices", key, Localizer.sub("value", failures)), key);
    }

    /// <summary>
    /// This has a side effect: when the device reports no connection it opens the no-network dialog
    /// before returning false, so callers only need to return.
    /// </summary>
    private static bool HasNetworkAccess() {
      // take at face value
      if (Application.internetReachability == NetworkReachability.NotReachable) {
        NoNetworkAccess();
        return false;
      }

      return true;
    }
	}
}
