/*
 * Wraps the native SDK's session lifecycle in static methods that share a handful of static flags
 * and the current AccountInfo. init creates or reuses the callback GameObject, sets SDK properties
 * and starts the SDK. Queued init callbacks then run from initCallback. Login goes ntLogin →
 * LoginCallback → SdkSauth (server RPC) → GameLoginSuccess → ApproveSauth, which sets the
 * logged-in flag and fires the stored login callback once. Logout, exit, order checks and the
 * role-info uploads all read the same flags, so their result depends on where that lifecycle
 * currently stands.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Platform;
using net;

namespace BrivoRix.Unity3d
{
    /// <summary>
    /// Every member is static, so the state below is shared by all callers whether or not the
    /// singleton Instance has been created.
    /// </summary>
    public class SdkU3dManager : SingletonSimple<SdkU3dManager>
    {
        /// <summary>
        /// Set true only in ApproveSauth. Cleared by ReLogin and LogoutCallback. CheckOrder and
        /// UpdateUserInfo are gated on it.
        /// </summary>
        private static bool m_islogin = false;

        /// <summary>
        /// Set true inside init before SdkU3d.init is called, and never reset here.
        /// </summary>
        private static bool m_isInit = false;

        public static bool IsLogin
        {
            get
            {
                return m_islogin;
            }
        }

        public static bool IsInit
        {
            get
            {
                return m_isInit;
            }
        }

        public delegate void Callback();

        /// <summary>
        /// Written by SetNotify, cleared by ClickNotify.
        /// </summary>
        public static bool HasNotify { get; private set; }

        //UC平台中 游客模式给游客模式赋值
        public static string GuestSdkUid { get; set; }
        //--------------------------------normal------------------------------
        private static Callback s_onInitComplete;
        /// <summary>
        /// Holds one login callback. A new one replaces the old, whereas s_onInitComplete above
        /// chains callbacks with +=.
        /// </summary>
        private static Callback s_onLoginComplete;
        /// <summary>
        /// Replaced wholesale by LoginCallback, filled in further by GameLoginSuccess, and reset to
        /// a fresh object on logout.
        /// </summary>
        public static SDKAccountInfo AccountInfo;

        /// <summary>
        /// Set by Exit. While true, UpdateUserInfo returns without sending anything.
        /// </summary>
        private static bool m_quiting = false;

        /// <summary>
        /// Keeps the singleton's GameObject alive across scene loads.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// If init already ran, the callback runs at once. Because m_isInit is set before the SDK
        /// finishes, a second call made before initCallback arrives also runs its callback
        /// immediately rather than queueing it.
        /// </summary>
        public static void init(Callback onInitComplete = null)
        {
            if (m_isInit)
            {
                if (onInitComplete != null)
                    onInitComplete();

                return;
            }

            // Add component
            GameObject go = GameObject.Find("SDKu3dCallbackObj");

            // Reuses an existing callback object, so repeated setup never creates a duplicate. Its
            // name must match the one passed to setCallbackModule below.
            if (go == null)
            {
                go = new GameObject("SDKu3dCallbackObj");
                go.AddComponent<SdkU3dCallbackMessage>();
            }

            // Several callers can queue here; all of them run together in initCallback.
            if (onInitComplete != null)
                s_onInitComplete += onInitComplete;

            AccountInfo = new SDKAccountInfo();

            m_isInit = true;

            // These properties and the callback module name are set before SdkU3d.init is called.
            SdkU3d.setPropStr("JF_GAMEID", "YOUR_GAME_ID");
            SdkU3d.setPropStr("JF_OPEN_LOG_URL", "https://applog.example/client/sdk/open_log");
            SdkU3d.setPropStr("JF_PAY_LOG_URL", "https://applog.example/client/sdk/pay_log");
            SdkU3d.setPropStr("JF_LOG_KEY", "YOUR_LOG_KEY");
            SdkU3d.setCallbackModule("SDKu3dCallbackObj");

            SdkU3d.init();

            GmBridge.SetCallBackModule();
        }

        /// <summary>
        /// Runs the queued init callbacks once and clears them, so a later initCallback cannot fire
        /// them again. For one channel it then restores LOGIN_TYPE from PlayerPrefs, falling back
        /// to 7.
        /// </summary>
        public static void initCallback()
        {
            if (s_onInitComplete != null)
            {
                s_onInitComplete();
                s_onInitComplete = null;
            }

            setFloatBtnPos();

            // Support lego@v6.9.6
            if (ChannelManager.IsChannel(ChannelName.xinuuu))
                SdkU3d.setPropInt("LOGIN_TYPE", PlayerPrefs.GetInt("LOGIN_TYPE", 7));
        }

        /// <summary>
        /// The callback is stored before the init check. A call made before init therefore still
        /// keeps it, and it fires from a later ApproveSauth.
        /// </summary>
        public static void Login(Callback onLoginComplete = null)
        {
            if (onLoginComplete != null)
                s_onLoginComplete = onLoginComplete;

            if (!m_isInit)
            {
                return;
            }

            // When already logged in, the given callback runs immediately and the stored slot is
            // cleared, so ApproveSauth will not run it a second time.
            if (m_islogin)
            {
                if (onLoginComplete != null)
                {
                    onLoginComplete();
                    s_onLoginComplete = null;
                }

                return;
            }

            // The login result comes back through LoginCallback.
            SdkU3d.ntLogin();
        }

        /// <summary>
        /// po版QH360需要晚启动游戏，直接登陆游戏会卡停
        /// </summary>
        public static IEnumerator DelayLogin()
        {
            // Only useful when run as a coroutine. It waits one second and then calls Login with
            // no callback, so any callback stored earlier remains the one that fires.
            yield return new UnityEngine.WaitForSeconds(1.0f);
            Login();
        }

        /// <summary>
        /// Returns -1 before init, otherwise whatever the SDK returns.
        /// </summary>
        public static int DRPF(string strPara)
        {
            if (!m_isInit)
                return -1;

            return SdkU3d.DRPF(strPara);
        }

        /// <summary>
        /// When a guest uid is recorded and differs from the new user name, the account is bound
        /// instead of authenticated. For example, guest "g1" with login "u9" binds. A null guest
        /// uid, or a guest uid equal to the user name, goes on to SdkSauth.
        /// </summary>
        public static void LoginCallback(SDKAccountInfo myAccount)
        {
            AccountInfo = myAccount;

            if (!string.IsNullOrEmpty(GuestSdkUid) && GuestSdkUid != AccountInfo.userName)
            {
                ChannelManager.setAccountInfo(AccountInfo);
                if (CYTATEC.instance != null)
                {
                    //354前账号绑定
                    CYTATEC.instance.bindingAccount(AccountInfo.userName, GuestSdkUid);
                }
            }
            else
            {
                SdkSauth();
            }
        }

        /// <summary>
        /// Triggers the restart and then clears the login flag.
        /// </summary>
        public static void ReLogin()
        {
            utils.Restart.Perform();
            m_islogin = false;
        }

        /// <summary>
        /// The flag is set and the account published before the stored callback runs, so the
        /// callback sees IsLogin as true. The callback is cleared so it fires only once.
        /// </summary>
        public static void ApproveSauth()
        {
            SdkU3d.ntShowCompactView(false);
            DisposeFloatBtn();
            m_islogin = true;
            ChannelManager.setAccountInfo(AccountInfo);

            if (s_onLoginComplete != null)
            {
                s_onLoginComplete();
                s_onLoginComplete = null;
            }

            UI.LoadUIController.ShowLoading(false);

            // 跳过环节
            if (ChannelManager.IsChannel(ChannelName.xiaomi_app) && !utils.SystemAnnounceManager.IsNewAnnounce)
            {
                // On one channel, skips the game-login screen when there is no new system
                // announcement.
                UI.LoadUIController.SkipGameLogin();
            }
            SdkU3d.ntIsDarenUpdated();
            // If the app had already started (for example a re-login mid-game), the game is
            // restarted.
            if (ProcessManager.AppStarted)
            {
                utils.Restart.Perform();
            }
        }

        /// <summary>
        /// Clears the login flag, the guest uid and the account, then notifies ChannelManager.
        /// </summary>
        public static void LogoutCallback()
        {
            m_islogin = false;
            GuestSdkUid = null;//重置预先账号
            AccountInfo = new SDKAccountInfo();

            ChannelManager.onLogout();
            UI.LoadUIController.IsStart = false;

            // Before the app has started, the loading screen is shown and login is retried
            // automatically, except on the two channels excluded here. After the app has started,
            // the role is logged out, some channels get a leave-server stage, and the game
            // restarts.
            if (!ProcessManager.AppStarted)
            {
                UI.LoadUIController.ShowLoading(true);

                if (!ChannelManager.IsChannel360() && !ChannelManager.IsChannel(ChannelName.xinuuu))
                    Login();
            }
            else
            {
                ClientPLog.LogoutRole();
                if (ChannelManager.IsChannel(ChannelName.zenvalor) || ChannelManager.IsChannel360())
                {
                    SdkU3d.setPropStr("USERINFO_STAGE", "USERINFO_STAGE_LEAVE_SERVER");
                    UpdateUserInfo();
                }

                utils.Restart.Perform();
            }
        }

        /// <summary>
        /// Returns true only when the SDK offers its own exit view and that view was opened. On
        /// false, the caller handles the exit itself.
        /// </summary>
        public static bool Escape()
        {
            if (SdkU3d.hasFeature("FEATURE_EXIT_VIEW"))
            {
                SdkU3d.ntOpenExitView();
                return true;
            }
            return false;
        }

        public static void EscapeCallback()
        {
        }

        /// <summary>
        /// m_quiting is set first, so the UpdateUserInfo call below returns at its m_quiting check.
        /// After that, the SDK exit runs and then Application.Quit.
        /// </summary>
        public static void Exit()
        {
            m_quiting = true;
            if (ChannelManager.IsChannel(ChannelName.zenvalor) || ChannelManager.IsChannel360())
            {
                SdkU3d.setPropStr("USERINFO_STAGE", "USERINFO_STAGE_LEAVE_SERVER");
                UpdateUserInfo();
            }
            SdkU3d.exit();
            UnityEngine.Application.Quit();
        }

        public static void ExitCallback()
        {
        }

        /// <summary>
        /// Handles the sdkauth RPC success payload. A boolean false logs a crash and stops there. A
        /// dictionary is copied into SDK properties and AccountInfo, then ntGameLoginSuccess and
        /// ApproveSauth run. Any other value, including true, does nothing.
        /// </summary>
        public static void GameLoginSuccess(object data)
        {
            if (data is bool && !(bool)data)
            {
                Logger.Crash("sdk authenticate fail");
            }
            else if (data != null && data is Dictionary<string, object>)
            {
                Dictionary<string, object> dic = (Dictionary<string, object>)data;
                if (dic.ContainsKey("sdkUid"))
                {
                    SdkU3d.setPropStr("UIN", dic["sdkUid"].ToString());
                    AccountInfo.uid = dic["sdkUid"].ToString();
                }
                if (dic.ContainsKey("access_token"))
                {
                    // An empty token is skipped, so SESSION keeps any earlier value.
                    if (dic["access_token"] != null && !string.IsNullOrEmpty(dic["access_token"].ToString()))
                        SdkU3d.setPropStr("SESSION", dic["access_token"].ToString());
                }
                if (dic.ContainsKey("aid"))
                {//游戏App的uid
                    if (dic["aid"] != null)
                    {
                        // aid must parse as an int. It is saved under the PlayerPrefs key "uid",
                        // which UpdateUserInfo and SetUserInfo read back.
                        int _uid = int.Parse(dic["aid"].ToString());
                        PlayerPrefs.SetInt("uid", _uid);
                        SdkU3d.setPropStr("USERINFO_AID", dic["aid"].ToString());
                    }
                }
                if (dic.ContainsKey("username"))
                {
                    if (dic["username"] != null)
                        AccountInfo.userName = dic["username"].ToString();
                }

                SdkU3d.ntGameLoginSuccess();
                ApproveSauth();
            }
        }
        public static void ManagerView()
        {

            SdkU3d.ntOpenManager();
        }



        /// <summary>
        /// HasNotify takes the argument, but both UI flags are set to 1 regardless of its value.
        /// </summary>
        public static void SetNotify(bool notify = false)
        {
            HasNotify = notify;

            UI.LoadUIController.SdkNotify = 1;

            UI.SettingsController.UserNotify = 1;
        }
        /// <summary>
        /// Clears the notify state that SetNotify set.
        /// </summary>
        public static void ClickNotify()
        {
            HasNotify = false;

            UI.LoadUIController.SdkNotify = 0;

            UI.SettingsController.UserNotify = 0;
        }
        // Sdk check order.
        public static void CheckOrder(NtOrderInfo order)
        {
            // While logged out the order is dropped without any signal to the caller.
            if (m_islogin)
            {
                SdkU3d.ntCheckOrder(order);
            }
        }
        public static void CheckOrderFromServer(NtOrderInfo order)
        {
            SdkU3dPurchase.CheckOrdersFromServer(order);
        }

        public static void CancelOrderId()
        {
            PurchaseManager.CancelPay();
        }

        // Update UserInfo before subsequent payment.
        public static void UpdateUserInfo(int tempPlayerCommandrank = 0)
        {
            // These channels never receive role-info uploads from this method.
            if (ChannelManager.IsChannel(ChannelName.flyme) || ChannelManager.IsChannel(ChannelName.baidu) || ChannelManager.IsChannel(ChannelName.lenovo_open) || ChannelManager.IsChannel(ChannelName.letv_sdk) || ChannelManager.IsChannel(ChannelName.gionee) || ChannelManager.IsChannel(ChannelName.coolpad_sdk))
                return;

            if (m_quiting)
                return;

            if (AccountInfo == null)
                return;

            // Before login and before app start, it proceeds only when the caller passes a nonzero
            // rank.
            if (!IsLogin && !ProcessManager.AppStarted && tempPlayerCommandrank == 0)
                return;

            string rolename = PlayerPrefs.GetString("name");
            string serverid = CYTATEC.instance.getHostId();
            string servername = CYTATEC.instance.getHostName();
            // The passed rank is the fallback. The home player's CommandRank overrides it when
            // available, and any exception from the lookup is swallowed so the fallback values
            // stay.
            int mygrade = tempPlayerCommandrank;
            string allianceName = string.Empty;
            int resource = 0;

            try
            {
                var p = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
                if (p != null)
                {
                    mygrade = p.CommandRank;
                    allianceName = p.Alliance;
                    resource = p.getResource(PlayerProto.EResourceType.CreditId);
                }
            }
            catch (System.Exception)
            { }

            {
                string uid;
                long ctime;
                List<Dictionary<string, object>> properties;
                {
                    // GetInt returns 0 when "uid" was never saved, so uid becomes "0" rather than
                    // empty.
                    int uid2 = PlayerPrefs.GetInt("uid");
                    uid = uid2.ToString();
                    ctime = net.CYTATEC.instance.getUserCreationTimestamp();
                }

                // Without a role name or with a grade of 0 or less, nothing is set and nothing is
                // uploaded.
                if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(rolename) || mygrade <= 0)
                {
                    return;
                }

                //standard
                SdkU3d.setUserInfo("USERINFO_UID", uid);
                SdkU3d.setUserInfo("USERINFO_NAME", rolename);
                SdkU3d.setUserInfo("USERINFO_GRADE", mygrade.ToString());
                SdkU3d.setUserInfo("USERINFO_HOSTID", serverid);

                // All channels get the four standard fields above. The branches below add
                // channel-specific extras.
                if (ChannelManager.IsChannel(ChannelName.uc_platform))
                {
                    //UC platform
                    SdkU3d.setUserInfo("USERINFO_ROLE_CTIME", ctime.ToString());
                    SdkU3d.setUserInfo("USERINFO_HOSTNAME", servername);
                }
                else if (ChannelManager.IsChannel(ChannelName.xiaomi_app))
                {
                    //xiaomi platform
                    SdkU3d.setUserInfo("USERINFO_BALANCE", resource.ToString());
                    SdkU3d.setUserInfo("USERINFO_VIP", "0");
                    SdkU3d.setUserInfo("USERINFO_ORG", allianceName);
                    SdkU3d.setUserInfo("USERINFO_HOSTNAME", servername);
                }
                else if (ChannelManager.IsChannel(ChannelName.xinuuu))
                {
                    //xinuuu platform
                    SdkU3d.setUserInfo("USERINFO_VIP", "0");
                    SdkU3d.setUserInfo("USERINFO_HOSTNAME", servername);
                }
                else if (ChannelManager.IsChannel(ChannelName.dangle))
                {
                    //dangle platform
                    SdkU3d.setUserInfo("USERINFO_ROLE_CTIME", ctime.ToString());
                    SdkU3d.setUserInfo("USERINFO_HOSTNAME", servername);
                    SdkU3d.setUserInfo("USERINFO_ROLE_LEVELMTIME", ctime.ToString());
                    SdkU3d.setUserInfo("USERINFO_STAGE", "USERINFO_STAGE_ENTER_SERVER");
                }
                else if (ChannelManager.IsChannel360())
                {
                    //360 platform
                    SdkU3d.setUserInfo("USERINFO_HOSTNAME", servername);

                    try
                    {
                        if (world.alliance.Alliance.PlayerAlliance != null)
                        {
                            SdkU3d.setUserInfo("USERINFO_GANG_ID", world.alliance.Alliance.PlayerAlliance.Info.Id);
                            SdkU3d.setUserInfo("USERINFO_GANG_NAME", world.alliance.Alliance.PlayerAlliance.Info.Name);
                        }

                        properties = new List<Dictionary<string, object>>();
                        // The balance is sent as a JSON array with one object. For example,
                        // resource 500 gives [{"RESOURCE_INFLUENCE":500}].
                        properties.Add(new Dictionary<string, object>() { { "RESOURCE_INFLUENCE", resource } });

                        SdkU3d.setUserInfo("USERINFO_BALANCE", JsonMapper.ToJson(properties));
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            // Reached on every channel whose guards passed. It uploads whatever fields were set
            // above.
            SdkU3d.ntUpLoadUserInfo();
        }

        /// <summary>
        /// reset hostId\hostName when switching server
        /// </summary>
        static public void SetUserInfo()
        {
            // Applies to one channel only. It resends the four standard fields with the grade
            // taken straight from the home player, and has no rank fallback.
            if (!ChannelManager.IsChannel(ChannelName.uc_platform))
                return;

            string rolename = PlayerPrefs.GetString("name");
            string serverid = CYTATEC.instance.getHostId();
            int mygrade = 0;
            string uid = PlayerPrefs.GetInt("uid").ToString();

            try
            {
                var p = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
                if (p != null)
                {
                    mygrade = p.CommandRank;
                }
            }
            catch (System.Exception)
            { }

            // The same guard as in UpdateUserInfo: a missing role or a grade of 0 or less sends
            // nothing.
            if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(rolename) || mygrade <= 0)
            {
                return;
            }

            SdkU3d.setUserInfo("USERINFO_UID", uid);
            SdkU3d.setUserInfo("USERINFO_NAME", rolename);
            SdkU3d.setUserInfo("USERINFO_GRADE", mygrade.ToString());
            SdkU3d.setUserInfo("USERINFO_HOSTID", serverid);

            SdkU3d.ntUpLoadUserInfo();
        }

        public static void setFloatBtnPos()
        {
            if (ChannelManager.IsChannel(ChannelName.uc_platform))
            {
                // Runs from initCallback, after the SDK reports init.
                SdkU3d.setPropInt("FLOAT_BTN_POS", 5);
            }
        }

        public static void DisposeFloatBtn()
        {
            if (ChannelManager.IsChannel(ChannelName.uc_platform) || ChannelManager.IsChannel(ChannelName.xinuuu))
            {
                // On these two channels the SDK floating button is made visible after login
                // approval.
                SdkU3d.ntSetFloatBtnVisible(true);
            }
        }

        /// <summary>
        /// Sends AccountInfo to the server. Success continues into GameLoginSuccess. Failure logs a
        /// crash and disables the client.
        /// </summary>
        public static void SdkSauth()
        {
            ResponsePromise promise = rpc.User.sdkauth(AccountInfo);
            promise.onSuccess = GameLoginSuccess;

            promise.onFailure = (int code) =>
            {
                Logger.Crash("SdkSauth failed ");
                UI.Fatals.ClientDisabled();
            };
        }

        /// <summary>
        /// Any success marks the survey done. The data must be a dictionary, and "result" must be a
        /// bool. When result is true, the inbox is fetched and handed to the world dispatcher.
        /// Failure is handled the same way as in SdkSauth.
        /// </summary>
        public static void SurveyComplete(string surveyid, int statuscode)
        {
            ResponsePromise promise = rpc.User.SurveyComplete(surveyid, statuscode);
            promise.onSuccess = (object data) =>
            {
                world.ui.SurveyController.SurveyDone = true;
                Dictionary<string, object> dic = (Dictionary<string, object>)data;
                if (dic.ContainsKey("result"))
                {
                    bool free = (bool)dic["result"];

                    if (free)
                    {
                        ResponsePromise inboxPromise = rpc.Transaction.inbox(net.CYTATEC.instance.getUserId());
                        inboxPromise.onSuccess = (object inboxData) =>
                        {
                            world.WorldDispatcher.inboxUpdated(inboxData);
                        };
                    }
                }

            };
            promise.onFailure = (int code) =>
            {
                Logger.Crash("SdkSauth failed ");
                UI.Fatals.ClientDisabled();
            };
        }
    }
}
