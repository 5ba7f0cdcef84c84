/*
 * Defines the shared vocabulary for the SDK bridge. String constants act as keys into a
 * string-keyed property map covering app settings, login state, user and role info, feature
 * switches, payment and callback names, and small integer constants give the enumerated values
 * some of those keys carry. There is no state and there are no methods. Every member is a
 * compile-time constant, so code in another assembly keeps the old value until it is recompiled.
 * Look up by the string value, which does not always match the constant's name.
 */
using UnityEngine;

namespace BrivoRix.Unity3d
{
	public class ConstProp {
		// generic
        public const string SDK_NAME = "SDK_NAME";
		public const string CPID = "CPID";
		public const string MERUHANT_ID = "MERUHANT_ID";
		public const string APP_URL_SCHEME = "APP_URL_SCHEME";
		public const string APP_NAME = "APP_NAME";
		public const string APPID = "APPID";
		public const string APP_KEY = "APP_KEY";
		public const string APP_SECRET = "APP_SECRET";
		public const string SERVER_ID = "SERVER_ID";
		public const string SCR_ORIENTATION = "SCR_ORIENTATION";
		/// <summary>
		/// Screen orientation values for SCR_ORIENTATION; each is a distinct bit (1, 2, 4), so a
		/// combined value such as 3 has both the portrait and landscape bits set.
		/// </summary>
		public const int E_SO_PORTRAIT = 1;
		public const int E_SO_LANDSCAPE = 2;
		public const int E_SO_AUTO = 4;
		public const string PAY_CB_URL = "PAY_CB_URL";
		public const string PAY_CB_URL_DEBUG = "PAY_CB_URL_DEBUG";
		public const string SDK_UPDATE_CHECK_STRICT = "SDK_UPDATE_CHECK_STRICT";

		public const string APP_CHANNEL = "APP_CHANNEL";
		
		// 用户登入状态
		public const string LOGIN_STAT = "LOGIN_STAT";
		public const string LOGIN_TYPE = "LOGIN_TYPE";

        // 枚举：用户的登入状态
        public const int E_LS_NOT_LOGIN = 0;        // 未曾登入过[无缓存]
        public const int E_LS_LOGIN_OK = 1;         // 已登入[有缓存]

		public const string S_NOT_LOGIN_SESSION = "not_login";
		
		public const string INVALID_DEVICE_ID = "unknown_device";
		/// <summary>
		/// Price ceiling held as a float; fractional prices such as 0.1 are not exact in float, so
		/// comparisons close to this limit should allow for rounding.
		/// </summary>
		public const float C_MAX_PRICE = 10000.0f;

		// data
		// init空值约定
		public const string INVALID_UID 			= "";				// 初始化的时候如果无uid用这个值
		public const string PSEUDO_UID 				= "0";				// 伪造的uid用这个值
		/// <summary>
		/// The key stored for UID is the string "UIN" and for FULL_UID it is "FULL_UIN", so a key
		/// typed from the constant's name would not match; use the constants.
		/// </summary>
		public const string UID						= "UIN";			// *UID
		public const string FULL_UID				= "FULL_UIN";		// *UID
		public const string DEVICE_ID				= "DEVICE_ID"; 		// 设备ID
		public const string USR_NAME				= "USR_NAME";		// 用户昵称
		public const string USER_ID					= "USER_ID";
		public const string TIMESTAMP				= "TIMESTAMP";		// *创建订单时的时间戳
		public const string SESSION					= "SESSION";		// 登入成功时的时间戳

		// for quicksdk patch
        public const string USERINFO_AID            = "USERINFO_AID";		// 登录渠道账户的唯一标识; key like "productCode|channelCode|OPEN_ID"

		public const string GAME_UID				= "GAME_UID";		// *UID
		public const string GAME_NAME				= "GAME_NAME";		// 游戏名
		
		/// <summary>
		/// MODE_HAS_LOGOUT through MODE_EXIT_VIEW store under "FEATURE_" strings, while
		/// MODE_HAS_GUEST and MODE_USE_IAP store under their own names; match by value, not by name
		/// prefix.
		/// </summary>
		public const string MODE_HAS_LOGOUT			= "FEATURE_HAS_LOGOUT";

		public const string MODE_HAS_MANAGER		= "FEATURE_HAS_MANAGER";	// 是否拥有管理器
		public const string MODE_HAS_PAUSE_VIEW		= "FEATURE_HAS_PAUSE_VIEW";	// 是否有暂停界面
		public const string MODE_NEED_UNITED_LOGIN	= "FEATURE_NEED_UNITED_LOGIN";	// 是否强制与易信关联登陆
		public const string MODE_EXIT_VIEW			= "FEATURE_EXIT_VIEW";			// 是否拥有自身的退出界面(区别于UniSDK的退出界面)

		public const string MODE_HAS_GUEST			= "MODE_HAS_GUEST";

        public const string MODE_USE_IAP            = "MODE_USE_IAP";	// 是否使用IAP

		public const string GAME_ENGINE				= "GAME_ENGINE";

		/// <summary>
		/// Values for the GAME_ENGINE key, numbered from 0.
		/// </summary>
		public const int ENGINE_COCOS				= 0;
		public const int ENGINE_UNITY3D				= 1;
		public const int ENGINE_NEOX				= 2;

		// 是否启用SDK的游客功能
		public const string ENABLE_EXLOGIN_GUEST	= "ENABLE_EXLOGIN_GUEST";
		
		// 是否启用SDK的微博登入
		public const string ENABLE_EXLOGIN_WEIBO	= "ENABLE_EXLOGIN_WEIBO";

		// 游戏额外传入
		public const string USERINFO_UID			= "USERINFO_UID";			// 他们的游戏UID
		public const string USERINFO_NAME			= "USERINFO_NAME";		// 记录游戏名称	
		public const string USERINFO_GRADE			= "USERINFO_GRADE";		// 记录游戏等级
		public const string USERINFO_HOSTID			= "USERINFO_HOSTID";		// 服务器ID
		public const string USERINFO_HOSTNAME		= "USERINFO_HOSTNAME";		// 服务器名称
		
		public const string USERINFO_ROLE_CTIME		= "USERINFO_ROLE_CTIME";		// 角色创建时间
		public const string USERINFO_ROLE_LEVELMTIME	= "USERINFO_ROLE_LEVELMTIME";	// 角色升级时间
		
		public const string USERINFO_ROLE_TYPE_ID	= "USERINFO_ROLE_TYPE_ID";	// 角色职业ID
		public const string USERINFO_ROLE_TYPE_NAME	= "USERINFO_ROLE_TYPE_NAME";	// 角色职业名称
		
		public const string USERINFO_MENPAI_ID		= "USERINFO_MENPAI_ID";		// 门派ID
		public const string USERINFO_MENPAI_NAME	= "USERINFO_MENPAI_NAME";	// 门派名称
		
		public const string USERINFO_CAPABILITY		= "USERINFO_CAPABILITY";		// 玩家战力值
		
		public const string USERINFO_REGION_ID		= "USERINFO_REGION_ID";		// 大区ID
		public const string USERINFO_REGION_NAME	= "USERINFO_REGION_NAME";	// 大区名称
		
		public const string USERINFO_BALANCE		= "USERINFO_BALANCE";		// 帐户游戏币数量
		public const string USERINFO_VIP			= "USERINFO_VIP";			// vip等级
		public const string USERINFO_ORG			= "USERINFO_ORG";			// 帐户所在帮派
		public const string USERINFO_GANG_ID		= "USERINFO_GANG_ID";		// 帮派ID
		public const string USERINFO_GANG_NAME		= "USERINFO_GANG_NAME";		// 帮派名称
        public const string USERINFO_DATATYPE		= "USERINFO_DATATYPE";
		public const string IS_ANTI_ADDICTION		= "IS_ANTI_ADDICTION";		// 是否启用防沉迷
		//用于在游戏内创建论坛版块
		public const string FORUM_URL				= "FORUM_URL"; 				//  默认版块的链接url
		public const string FORUM_TITLE				= "FORUM_TITLE"; 			//  默认版块的标题
		public const string ORIGIN_GUEST_UID		= "ORIGIN_GUEST_UID"; 		//  原始的游客UID - 如果此时玩家以游客模式登陆后又绑定了账号，此字段会被设置成对应游客的UID

        //货币和兑换比例
        public const string CURRENCY				="currency";
        public const string RATE					="rate";
        public const string APP_DATA                = "app_data";
	
        //闪夜的颜色
        public const string SPLASH_COLOR			="splash_color";

        // 接入精粉的商户信息等
        public const string JF_GAMEID				= "JF_GAMEID";
        public const string JF_OPEN_LOG_URL			= "JF_OPEN_LOG_URL";
        public const string JF_PAY_LOG_URL			= "JF_PAY_LOG_URL";
        public const string JF_LOG_KEY				= "JF_LOG_KEY";

        // 浮动按钮的位置
        public const string FLOAT_BTN_POS			= "FLOAT_BTN_POS";
        /// <summary>
        /// Values for FLOAT_BTN_POS run 1 to 8, with no 0 and no centre-centre slot, so 0 or
        /// anything above 8 matches none of them.
        /// </summary>
        public const int FLOAT_BTN_POS_LEFT_TOP		= 1;
        public const int FLOAT_BTN_POS_LEFT_CENTER	= 2;
        public const int FLOAT_BTN_POS_LEFT_BOTTOM	= 3;
        public const int FLOAT_BTN_POS_RIGHT_TOP	= 4;
        public const int FLOAT_BTN_POS_RIGHT_CENTER	= 5;
        public const int FLOAT_BTN_POS_RIGHT_BOTTOM	= 6;
        public const int FLOAT_BTN_POS_CENTER_TOP	= 7;
        public const int FLOAT_BTN_POS_CENTER_BOTTOM= 8;
        
        
        // 排行榜相关
        public const string QUERY_RANK_LIMIT        = "QUERY_RANK_LIMIT";
        
        // 支付相关
        public const string PAYTYPE                 = "PAYTYPE";
        public const string PAYCODE                 = "PAYCODE";
        
        // 游戏内账号切换相关
        public const string GAME_INNER_SWITCH_USER  = "GAME_INNER_SWITCH_USER";

		// 小额支付支持
		public const string CPCODE					= "CPCODE";
		/// <summary>
		/// USERINFO_STAGE takes one of the four USERINFO_STAGE_* strings below, each equal to its
		/// own constant name.
		/// </summary>
		public const string CREATE_ROLE				= "CREATE_ROLE";
		public const string USERINFO_STAGE			= "USERINFO_STAGE";
		public const string USERINFO_STAGE_ENTER_SERVER	= "USERINFO_STAGE_ENTER_SERVER";
		public const string USERINFO_STAGE_CREATE_ROLE	= "USERINFO_STAGE_CREATE_ROLE";
		public const string USERINFO_STAGE_LEVEL_UP		= "USERINFO_STAGE_LEVEL_UP";			// 此时角色等级已经升级
		public const string USERINFO_STAGE_LEAVE_SERVER	= "USERINFO_STAGE_LEAVE_SERVER";

		// for native
		public const int AUTH_UNLOGIN 		= 0;  // 没有登入过
		public const int AUTH_NATIVE 		= 1;  // 使用native登入
		public const int AUTH_GUEST 		= 2;  // 游客登入
		public const int AUTH_WEIBO 		= 3;  // 微博登入
		public const int AUTH_QQ 			= 7;  // QQ登入
		public const int AUTH_WEIXIN		= 8;  // 微信登入

		/// <summary>
		/// Each value equals the part of the name after CALLBACKTYPE_, except OnLogoutDone, whose
		/// value starts with a lower-case "o"; a case-sensitive match must use the constant.
		/// </summary>
		public const string CALLBACKTYPE_OnFinishInit          = "OnFinishInit";
		public const string CALLBACKTYPE_OnLoginDone           = "OnLoginDone";
		public const string CALLBACKTYPE_OnLogoutDone          = "onLogoutDone";
		public const string CALLBACKTYPE_OnLeaveSdk            = "OnLeaveSdk";
		public const string CALLBACKTYPE_OnOrderCheck          = "OnOrderCheck";
		public const string CALLBACKTYPE_OnContinue            = "OnContinue";
		public const string CALLBACKTYPE_OnExitView            = "OnExitView";
		public const string CALLBACKTYPE_OnQueryFriendList     = "OnQueryFriendList";
		public const string CALLBACKTYPE_OnQueryAvailablesInvitees = "OnQueryAvailablesInvitees";
		public const string CALLBACKTYPE_OnQueryMyAccount      = "OnQueryMyAccount";
		public const string CALLBACKTYPE_OnApplyFriend         = "OnApplyFriend";
		public const string CALLBACKTYPE_OnIsDarenUpdated      = "OnIsDarenUpdated";
		public const string CALLBACKTYPE_OnQueryRank           = "OnQueryRank";
		public const string CALLBACKTYPE_OnShare               = "OnShare";
        public const string CALLBACKTYPE_OnReceivedNotification = "OnReceivedNotification";
        public const string CALLBACKTYPE_OnWebViewNativeCall   = "OnWebViewNativeCall";
        
		/// <summary>
		/// Startup check states: 0 comes before any check, 1 to 3 are the SDK check running, passed
		/// and failed, and 4 to 6 are the same three for the game-server check, so every SDK-check
		/// number is below every game-server-check number.
		/// </summary>
		public const int S_PREPARING = 0;
		public const int S_SDK_CHECKING = 1;
		public const int S_SDK_CHECK_OK = 2;
		public const int S_SDK_CHECK_ERR = 3;
		public const int S_GS_CHECKING = 4;
		public const int S_GS_CHECK_OK = 5;
		public const int S_GS_CHECK_ERR = 6;

		/// <summary>
		/// Lower-case SDK name values, distinct from the upper-case property keys above.
		/// </summary>
		public const string SDK_ZENVALOR = "zenvalor";
		public const string SDK_YIXIN = "yixin";
		
	}
}
