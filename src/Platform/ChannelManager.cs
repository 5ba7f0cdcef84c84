/*
 * Keeps the SDK account record and the start-game callback for the login flow. init creates an
 * account record if none exists, shows the loading UI, clears the user-start flag and stores the
 * callbacks. onLoginComplete then runs the completion callback only if isUserStart has been set to
 * true in between. onLogout swaps in a fresh empty account and clears the flag, and the channel
 * checks compare the SDK's channel string.
 */
using UnityEngine;
using BrivoRix.Unity3d;
using world;

namespace Platform
{
    public class SDKAccountInfo
    {
        public string userName;
        public string uid;
        public string session;

        public string deviceId;
        public string platform;
        public string loginChannel;
        public string appChannel;
        public string SDKVersion;
        public string ip;
        public string timestamp;
    }

    public static class ChannelManager
    {
        public delegate void Callback();
        public delegate void OnError(string message);

        static Callback s_onInitComplete;
        static Callback s_onFriendsLoaded;
        static OnError s_onInitFailed;

        static SDKAccountInfo s_userAccount;
        static bool m_isUserStart = false; // 自定义开始游戏

        public static bool uniSdkEnable = true; //是否初始化unisdk

        /// <summary>
        /// Matches only when the SDK channel equals the enum member's name exactly; this overload
        /// of string.Compare is case-sensitive.
        /// </summary>
        public static bool IsChannel(ChannelName channelName)
        {
            return string.Compare(SdkU3d.getChannel(), channelName.ToString()) == 0;
        }
        public static bool IsChannel360()
        {
            return string.Compare(SdkU3d.getChannel(), "360_assistant") == 0;
        }

        public static bool isSDKLogin
        {
            get { return isLoginChannel(); }
        }

        public static SDKAccountInfo userAccount
        {
            get { return s_userAccount; }
        }

        public static bool isUserStart
        {
            get { return m_isUserStart; }
            set { m_isUserStart = value; }
        }

        static private bool isLoginChannel()
        {
            return SdkU3dManager.IsLogin;
        }

        /// <summary>
        /// 初始化SDK
        /// </summary>
        public static void init(Callback onInitComplete, OnError onInitFailed = null, bool force = false)
        {
            if (s_userAccount == null)
            {
                s_userAccount = new SDKAccountInfo();
            }

            TitleInstance.showLoadUI(true);
            
            m_isUserStart = false;

            s_onInitComplete = onInitComplete;
            s_onInitFailed = onInitFailed;
		}

		public static void setAccountInfo(SDKAccountInfo myaccount)
		{
			s_userAccount = myaccount;
		}


        /// <summary>
        /// 通知登陆成功
        /// </summary>
        public static void onLoginComplete()
        {
            // The callback is cleared after it runs, so it fires at most once per init; if
            // isUserStart is still false, the call does nothing and the callback stays pending.
            if (m_isUserStart && s_onInitComplete != null)
            {
                s_onInitComplete();
                s_onInitComplete = null;
            }
        }


        /// <summary>
        /// 退出账号
        /// </summary>
        public static void onLogout()
        {
            // A new empty account leaves uid null, so UpdateUserInfo skips the SDK call until
            // account info is set again.
            s_userAccount = new SDKAccountInfo();

            m_isUserStart = false;

        }

        /// <summary>
        /// 更新SDK用户等级信息
        /// </summary>
        public static void UpdateUserInfo()
        {
            // Expects init or setAccountInfo to have run first, since s_userAccount starts as
            // null.
            if (s_userAccount.uid != null) {
                SdkU3dManager.UpdateUserInfo();
            }
        }
    }
}
