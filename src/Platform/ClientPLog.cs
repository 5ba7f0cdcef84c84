/*
 * Builds client analytics events and sends them out. For each event, a get...Para method assembles
 * a string-keyed dictionary from the static DeviceInfo fields, the client clock and game state,
 * and a sender method passes it on. The startup events (activation, update, login screen,
 * identification, load) are serialized to JSON, appended to DRPFPLog and handed to
 * SdkU3dManager.DRPF. The in-game events (logout, chat, PvP, tutorial) return the dictionary
 * itself to Plog.LogToServer. init must run first because it creates DRPFPLog before
 * DeviceInfo.init fires Activation, and static timestamps link the events: login time feeds logout
 * online time, and update duration is subtracted from load time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrivoRix.Unity3d;
using MiniJSON;
using utils;
using UI;
using combat;
using rpc;
using world;
using Player = world.Player;
using settings;

namespace Platform
{
    public class ClientPLog : MonoBehaviour
    {
		/// <summary>
		/// Serves twice: as the PlayerPrefs key that marks activation as already reported, and as
		/// the event's type value.
		/// </summary>
		public const string ACTIVATION = "Activation";
		/// <summary>
		/// PlayerPrefs key that holds the update start time as a millisecond string; PlayerPrefs
		/// keeps it between sessions, so a success or failure reported after a restart can still
		/// find it.
		/// </summary>
		public const string UPDATE_START_TIME = "UpdateStartTime";
        /// <summary>
        /// Once set, getActivationPara returns this cached JSON instead of rebuilding; the other
        /// ...Para fields only hold the last JSON built for their event.
        /// </summary>
        private static string activationPara;
		private static string updatePara;
		private static string loginUIPara;
		private static string IdentificationPara;
		private static string loadPara;
		private static string logoutRolePara;

        /// <summary>
        /// Stays null until init runs, so any startup-event getter called earlier throws on Add;
        /// calling init again discards every collected entry.
        /// </summary>
        public static List<Dictionary<string, object>> DRPFPLog = null;
		//登录界面到达时间
		public static long reach_login_time = 0;
		/// <summary>
		/// Reset to 0 by init and reported as money_sum in the logout event.
		/// </summary>
		public static int money_sum = 0;
		/// <summary>
		/// When true, the next PvP report carries s_cost_item; PVPLog clears it after sending, so
		/// the flag covers a single battle.
		/// </summary>
		public static bool buyAttack = false; 
        /// <summary>
        /// Start time of this component in client milliseconds; load_time_long is measured from it,
        /// and it stays 0 if Start never ran.
        /// </summary>
        private static long activeTime;

        void Start()
		{
            // Unity calls Start only for an enabled instance on an active GameObject, so
            // activeTime depends on this component being placed in a scene.
            activeTime = TimeUtils.getClientTimeMilliseconds();
		}

		void Update()
		{

		}

        public static void init()
		{
			// The list must exist before DeviceInfo.init below, because that method ends by
			// calling Activation, which appends to it.
			DRPFPLog = new List<Dictionary<string, object>>();
			money_sum = 0;

            Plog.init();
            DeviceInfo.init();
		}

        //客户端激活统计
		public static void Activation()
		{
			// PlayerPrefs persists across launches, so activation is reported at most once per
			// install; the flag is set before sending, so a failed send is not attempted again.
			if(PlayerPrefs.HasKey(ACTIVATION)) { 
				return;
			}
			
            PlayerPrefs.SetInt(ACTIVATION, 1);

            // The JSON string, not the dictionary, goes to SdkU3dManager.DRPF.
            int result = SdkU3dManager.DRPF(getActivationPara());
		}

		public static string getActivationPara() {
            // A cached string means the event was already built and recorded in DRPFPLog, so it is
            // returned without a second append.
            if(!string.IsNullOrEmpty(activationPara)) {
                return activationPara;
            }

			//激活时间
            long active_time = TimeUtils.getClientTimeMilliseconds();

		    Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "project", DeviceInfo.project },
                { "source", DeviceInfo.source },
                { "type", ACTIVATION },
                { "udid", DeviceInfo.udid },
                { "active_time", active_time },
                { "ip", DeviceInfo.ip },
                { "device_model", DeviceInfo.device_model },
                { "os_name", DeviceInfo.os_name },
                { "os_ver", DeviceInfo.os_ver },
                { "mac_addr", DeviceInfo.mac_addr },
                { "app_channel", DeviceInfo.app_channel },
                { "app_ver", DeviceInfo.app_ver }
            };

            // Appended only on the first build; cached calls skip this line.
            DRPFPLog.Add(apara);

            activationPara = Json.Serialize(apara);
            return activationPara;
		}

        /// <summary>
        /// The integer values are sent as update_status: 0 for start, 1 for success, -1 for
        /// failure.
        /// </summary>
        public enum UpdateStatue
        {
            UpdateStart = 0,
            UpdateSucceed = 1,
            UpdateFailed = -1
        }
        
        /// <summary>
        /// 资源更新开始0/成功1/失败-1统计
        /// </summary>
        /// <param name="updateStatue"></param>
        public static void UpdateLog(UpdateStatue updateStatue)
		{
            // Every call builds a fresh event, so each status report adds one more entry to
            // DRPFPLog.
            int result = SdkU3dManager.DRPF(getUpdatePara(updateStatue));
		}

        /// <summary>
        /// Milliseconds from the stored update start to the latest success or failure; stays 0
        /// until one is reported. getLoadPara also subtracts it. Example: start at 1,000,000 and
        /// success at 1,045,000 give 45,000.
        /// </summary>
        private static long UpdateTime = 0;
        // 计时
		public static string getUpdatePara(UpdateStatue updateStatue) {
			long nowTime = TimeUtils.getClientTimeMilliseconds();
			// A start report only stores the time; its use_time carries whatever UpdateTime
			// already held, which is 0 on the first run.
			if(updateStatue == UpdateStatue.UpdateStart) {
                PlayerPrefs.SetString(UPDATE_START_TIME, nowTime.ToString());
			} else if(PlayerPrefs.HasKey(UPDATE_START_TIME) && updateStatue != UpdateStatue.UpdateStart) {
				// If the stored string is not a number, long.Parse throws, the exception is
				// swallowed and UpdateTime stays unchanged.
				try {
                    UpdateTime = long.Parse(PlayerPrefs.GetString(UPDATE_START_TIME));
					UpdateTime = nowTime - UpdateTime;
				} catch(Exception){
				}
			}

		    Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "project", DeviceInfo.project },
                { "source", DeviceInfo.source },
                { "type", "Update" },
                { "udid", DeviceInfo.udid },
                { "ip", DeviceInfo.ip },
                { "device_model", DeviceInfo.device_model },
                { "os_name", DeviceInfo.os_name },
                { "os_ver", DeviceInfo.os_ver },
                { "mac_addr", DeviceInfo.mac_addr },
                { "app_channel", DeviceInfo.app_channel },
                { "app_ver", DeviceInfo.app_ver },
                { "network", DeviceInfo.network },
                { "update_time", nowTime },
                { "update_status", (int)updateStatue },
                { "use_time", (int)UpdateTime }
		    };

            // Each call serializes and appends a new entry; unlike activation, nothing is cached.
            updatePara = Json.Serialize(apara);
            DRPFPLog.Add(apara);
			return updatePara;
		}


        /// <summary>
        /// client 进入登录界面统计
        /// </summary>
		public static void LoginUI()
		{	
			int result = SdkU3dManager.DRPF(getLoginUIPara());
		}

		public static string getLoginUIPara() {
            long nowTime = TimeUtils.getClientTimeMilliseconds();

            // Every visit to the login screen moves this mark, so logout online time counts from
            // the most recent visit.
            reach_login_time = nowTime;

		    Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "project", DeviceInfo.project },
                { "source", DeviceInfo.source },
                { "type", "LoginUI" },
                { "udid", DeviceInfo.udid },
                { "reach_login_time", nowTime },
                { "ip", DeviceInfo.ip },
                { "device_model", DeviceInfo.device_model },
                { "os_name", DeviceInfo.os_name },
                { "os_ver", DeviceInfo.os_ver },
                { "mac_addr", DeviceInfo.mac_addr },
                { "app_channel", DeviceInfo.app_channel },
                { "app_ver", DeviceInfo.app_ver },
                { "network", DeviceInfo.network }
            };

            loginUIPara = Json.Serialize(apara);
            DRPFPLog.Add(apara);
			return loginUIPara;
		}

        //client 游戏账号验证统计
        public static void Identification()
        {
            int result = SdkU3dManager.DRPF(getIdentificationPara());
        }

        /// <summary>
        /// The reach_login_time value sent here is the current time of identification, not the
        /// stored reach_login_time field.
        /// </summary>
        public static string getIdentificationPara() {
            long nowTime = TimeUtils.getClientTimeMilliseconds();

		    Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "project", DeviceInfo.project },
                { "source", DeviceInfo.source },
                { "type", "Identification" },
                { "udid", DeviceInfo.udid },
                { "reach_login_time", nowTime },
                { "ip", DeviceInfo.ip },
                { "device_model", DeviceInfo.device_model },
                { "os_name", DeviceInfo.os_name },
                { "os_ver", DeviceInfo.os_ver },
                { "mac_addr", DeviceInfo.mac_addr },
                { "app_channel", DeviceInfo.app_channel },
                { "app_ver", DeviceInfo.app_ver },
                { "network", DeviceInfo.network },
                { "account_id", DeviceInfo.getAccountId() }
		    };

            IdentificationPara = Json.Serialize(apara);
            DRPFPLog.Add(apara);
            return IdentificationPara;
        }


        /// <summary>
        /// client 进入游戏统计
        /// </summary>
		public static void Load()
		{
            int result = SdkU3dManager.DRPF(getLoadPara());
		}

        /// <summary>
        /// Load duration excludes the update time. Example: activeTime 10,000, now 70,000 and
        /// UpdateTime 45,000 give load_time_long 15,000.
        /// </summary>
        public static string getLoadPara() {
            long nowTime = TimeUtils.getClientTimeMilliseconds();


            Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "project", DeviceInfo.project },
                { "source", DeviceInfo.source },
                { "type", "Load" },
                { "udid", DeviceInfo.udid },
                { "reach_game_time", nowTime },
                { "load_time_long", (int)(nowTime - activeTime - UpdateTime) },
                { "ip", DeviceInfo.ip },
                { "device_model", DeviceInfo.device_model },
                { "os_name", DeviceInfo.os_name },
                { "os_ver", DeviceInfo.os_ver },
                { "mac_addr", DeviceInfo.mac_addr },
                { "app_channel", DeviceInfo.app_channel },
                { "app_ver", DeviceInfo.app_ver },
                { "network", DeviceInfo.network },
                { "account_id", DeviceInfo.getAccountId() },
                { "old_accountid", DeviceInfo.getOldAccountId() }
		    };

            // 如果不为空再添加
            if(!string.IsNullOrEmpty(DeviceInfo.getOldAccountId())) {
                apara["old_accountid"] = DeviceInfo.getOldAccountId();
            }

            loadPara = Json.Serialize(apara);
            DRPFPLog.Add(apara);
            return loadPara;
		}

        //退出角色统计
        public static void LogoutRole()
        {
            // The dictionary goes to Plog.LogToServer and is not added to DRPFPLog.
            Plog.LogToServer(getLogoutRolePara());
        }

        public static Dictionary<string, object> getLogoutRolePara()
        {
            long nowTime = TimeUtils.getClientTimeMilliseconds();
            // The creation timestamp and the role id both come from net.CYTATEC.instance, so that
            // object must be available when the role logs out.
            long create_time = net.CYTATEC.instance.getUserCreationTimestamp();
            // PlayerPrefs.GetString returns an empty string when "name" was never saved, so
            // role_name can be empty.
            string role_name = PlayerPrefs.GetString("name");
            // Level is read from the Home-location player's CommandRank.
            int role_level = Player.getPlayer(UserSerialization.ELocation.Home).CommandRank;

		    // vip_level, exp and exp_sum are fixed at 0, and scene, axis and last_operation are
		    // empty. online_time is now minus reach_login_time; for example, login at 100,000 and
		    // logout at 400,000 give 300,000.
		    Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "project", DeviceInfo.project },
                { "source", DeviceInfo.source },
                { "type", "LogoutRole" },
                { "device_model", DeviceInfo.device_model },
                { "device_width",DeviceInfo.device_width},
                { "device_height",DeviceInfo.device_height},
                { "os_name", DeviceInfo.os_name },
                { "os_ver", DeviceInfo.os_ver },
                { "mac_addr", DeviceInfo.mac_addr },
                { "udid", DeviceInfo.udid },
                { "isp", DeviceInfo.isp },
                { "network", DeviceInfo.getNetwork() },
                { "app_channel", DeviceInfo.app_channel },
                { "app_ver", DeviceInfo.app_ver },
                { "account_id", DeviceInfo.getAccountId() },
                { "old_accountid", DeviceInfo.getOldAccountId() },
                { "role_id", net.CYTATEC.instance.getUserId() },
                { "create_time", create_time },
                { "role_name", role_name },
                { "role_level", role_level },
                { "vip_level", 0 },
                { "exp", 0 },
                { "logout_time", nowTime },
                { "online_time", nowTime - reach_login_time },
                { "scene", string.Empty },
                { "axis", string.Empty },
                { "last_operation", string.Empty },
                { "money_sum", money_sum },
                { "exp_sum", 0}
            };

            // The JSON is kept in logoutRolePara, but the dictionary is what is returned and sent.
            logoutRolePara = Json.Serialize(apara);
            return apara;
        }

        /// <summary>
        /// client 聊天
        /// </summary>
        /// <param name="content"></param>	聊天内容
        public static void Chat(string content)
        {
            Plog.LogToServer(getChatPara(content));
        }

        public static Dictionary<string, object> getChatPara(string content)
        {
            long nowTime = TimeUtils.getClientTimeMilliseconds();

            string role_name = PlayerPrefs.GetString("name");
            int role_level = Player.getPlayer(UserSerialization.ELocation.Home).CommandRank;
            // The channel is whatever ChatUIController.m_chatChannel holds when the message is
            // logged.
            string channel = ChatUIController.m_chatChannel;

            // axis is always "(0,0,0)" and scene is always empty.
            Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "project", DeviceInfo.project },
                { "source", DeviceInfo.source },
                { "type", "Chat" },
                { "account_id", DeviceInfo.getAccountId() },
                { "old_accountid", DeviceInfo.getOldAccountId() },
                { "role_id", net.CYTATEC.instance.getUserId() },
                { "role_name", role_name },
                { "role_level", role_level },
                { "mac_addr", DeviceInfo.mac_addr },
                { "udid", DeviceInfo.udid },
                { "content", content },
                { "channel", channel },
                { "scene", string.Empty },
                { "axis", "(0,0,0)" },
                { "chat_time", nowTime }
            };
            string json = Json.Serialize(apara);

            return apara;
        }


        /// <summary>
        /// client  PvP
        /// </summary>
        /// <param name="end_state"></param>	结束状态
        public static void PVPLog(int end_state)
        {
            Plog.LogToServer(getPVPPara(end_state));
            // Cleared only after the report is built, so the cost entry of this battle is included
            // but does not carry over to the next one.
            buyAttack = false;

        }

        public static Dictionary<string, object> getPVPPara(int end_state)
        {
            string pvp_name = "PlanetOccupation";
            string role_name = PlayerPrefs.GetString("name");
            int role_level = Player.getPlayer(UserSerialization.ELocation.Home).CommandRank;

            // use_time is EndSeconds minus StartSeconds; for example, 500 and 620 give 120.
            // Producer fields use the s_ prefix and target fields the d_ prefix.
            Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "server", "None" },
                { "type", "PVP" },
                { "begin_time", CombatState.StartSeconds },
                { "use_time", CombatState.instance.EndSeconds - CombatState.StartSeconds },
                { "pvp_name", pvp_name },
                { "end_state", end_state },
                { "s_account_id", DeviceInfo.getAccountId() },
                { "s_old_accountid", DeviceInfo.getOldAccountId() },
                { "s_role_id", net.CYTATEC.instance.getUserId() },
                { "s_role_name", role_name },
                { "s_role_level", role_level },
                { "s_prod_item", prod_item() },
                { "s_prod_money", prod_money() },
                { "s_device_model", DeviceInfo.device_model },
                { "s_os_name", DeviceInfo.os_name },
                { "s_os_ver", DeviceInfo.os_ver },
                { "s_mac_addr", DeviceInfo.mac_addr },
                { "s_udid", DeviceInfo.udid },
                { "d_role_id", CombatState.TargetUserId },
                { "d_role_name", CombatState.TargetUserName },
                { "d_role_level", CombatState.TargetCommandRank },
            };

            // s_cost_item is included only when cost_item returns a value, which requires
            // buyAttack and a cost entry with at least two elements.
            if(cost_item() != null) {
                apara["s_cost_item"] = cost_item();
            }
            
            string json = Json.Serialize(apara);

            return apara;
        }

        /// <summary>
        /// Reports element [1] of the attack cost for the player's current rank as a "credit" item;
        /// it returns null when no attack was bought or the cost array is missing or too short.
        /// </summary>
        public static Dictionary<string, object> cost_item()
        { 
            if(!ClientPLog.buyAttack) {
                return null;
            }

            int rank = Player.getPlayer(UserSerialization.ELocation.Home).CommandRank;
            int[] attackCost = MetaMap.getAttackCost(rank);
            if(attackCost == null || attackCost.Length < 2) {
                return null;
            }

            Dictionary<string, object> s_cost_item_temp = new Dictionary<string, object>() {
                { "item_id", "credit"},
                { "item_name", Localizer.lookup("objects", "resource0201") },
                { "item_type", "Resource" },
                { "count",  attackCost[1]},
            };

            return s_cost_item_temp;
        }

        /// <summary>
        /// Returns null, not an empty list, when the battle has no AdditionalResources list;
        /// otherwise the list holds xp, credit and plasma in that order, then one entry per
        /// CombatComplete.Rewards key.
        /// </summary>
        public static List<Dictionary<string, object>> prod_item()
        {
            List<CombatState.AdditionalResource> AdditionalResources = CombatState.instance.AdditionalResources;
            List<Dictionary<string, object>> s_prod_item = new List<Dictionary<string, object>>();

            if (AdditionalResources == null) {
                return null;
            }

            float credit = 0;
            // xp starts from CombatComplete.Xp, while credit and plasma start at 0.
            float xp = CombatComplete.Xp;
            float plasma = 0;
            // Example: Xp 50 with entries (PLASMA 10), (CREDITS 200), (-1, 5) and (CREDITS 100)
            // give xp 55, credit 300 and plasma 10. Other resource types are ignored.
            foreach (CombatState.AdditionalResource ar in AdditionalResources)
            {
                if (ar.ResourceType == (int)EResources.PLASMA)
                    plasma += ar.Amount;
                if (ar.ResourceType == (int)EResources.CREDITS)
                    credit += ar.Amount;
                if (ar.ResourceType == -1)
                    xp += ar.Amount;
            }

            Dictionary<string, object> s_prod_item_credit = new Dictionary<string, object>() {
                { "item_id", "credit"},
                { "item_name", Localizer.lookup("objects", "resource0201") },
                { "item_type", "Resource" },
                { "count",  credit},
            };

            Dictionary<string, object> s_prod_item_xp = new Dictionary<string, object>() {
                { "item_id", "battleXp"},
                { "item_name", Localizer.lookup("resources", "battlexp") },
                { "item_type", "Resource" },
                { "count",  xp},
            };

            Dictionary<string, object> s_prod_item_plasma = new Dictionary<string, object>() {
                { "item_id", "plasma"},
                { "item_name", Localizer.lookup("meta", "tooltip04_header") },
                { "item_type", "Resource" },
                { "count",  plasma},
            };

            s_prod_item.Add(s_prod_item_xp);
            s_prod_item.Add(s_prod_item_credit);
            s_prod_item.Add(s_prod_item_plasma);
            if (CombatComplete.Rewards != null)
            {
                // The reward key is used as both item_id and item_name, without localization.
                foreach (KeyValuePair<string, int> e in CombatComplete.Rewards)
                {
                    Dictionary<string, object> s_prod_item_temp = new Dictionary<string, object>() {
                        { "item_id", e.Key },
                        { "item_name", e.Key },
                        { "item_type", "Resource" },
                        { "count",  e.Value},
                    };
                    s_prod_item.Add(s_prod_item_temp);
                }
            }

            return s_prod_item;
        }

        /// <summary>
        /// Sums every CombatComplete.Merit value; returns 0 when Merit is null or empty.
        /// </summary>
        public static float prod_money()
        {
            float money = 0;
            if (CombatComplete.Merit == null)
            {
                return money;
            }
            foreach (KeyValuePair<string, float> e in CombatComplete.Merit)
            {
                money = money + e.Value;
            }
            return money;
        }

        public static void TutorialLog(
            string tutorial_id,
            string tutorial_name,
            Dictionary<string, object> details,
            string begin_time,
            string begin_role_level,
            string end_role_level,
            string vip_level,
            string use_time,
            string step_type
        )
        {
            // Every field except details is passed through as a string, unchanged.
            Plog.LogToServer(getTutorialPara(tutorial_id, tutorial_name, details, begin_time, begin_role_level, end_role_level,
                vip_level, use_time, step_type));
        }

        public static Dictionary<string, object> getTutorialPara(string tutorial_id, string tutorial_name, Dictionary<string, object> details, string begin_time,
            string begin_role_level, string end_role_level, string vip_level, string use_time, string step_type)
        {
            string role_name = PlayerPrefs.GetString("name");
            int role_level = Player.getPlayer(UserSerialization.ELocation.Home).CommandRank;

            Dictionary<string, object> apara = new Dictionary<string, object>() {
                { "type", "Tutorial" },
                { "ip", DeviceInfo.ip },
                { "device_model", DeviceInfo.device_model },
                { "os_name", DeviceInfo.os_name },
                { "os_ver", DeviceInfo.os_ver },
                { "mac_addr", DeviceInfo.mac_addr },
                { "udid", DeviceInfo.udid },
                { "app_channel", DeviceInfo.app_channel },
                { "app_ver", DeviceInfo.app_ver },       
                { "network", DeviceInfo.network },  
                { "server", "None" },
                { "account_id", DeviceInfo.getAccountId() },
                { "old_accountid", DeviceInfo.getOldAccountId() },
                { "role_id", net.CYTATEC.instance.getUserId() },
                { "role_name", role_name },
                { "tutorial_id", tutorial_id },
                { "tutorial_name", tutorial_name },
                { "details", details },
                { "begin_time", begin_time },
                { "begin_role_level", begin_role_level },
                { "vip_level", vip_level },
                { "step_type", step_type }
            };

            // end_role_level and use_time are sent together or not at all: if either is null or
            // empty, neither key appears.
            if(!String.IsNullOrEmpty(use_time) && !String.IsNullOrEmpty(end_role_level)) {
                apara["end_role_level"] = end_role_level;
                apara["use_time"] = use_time;
            }

            return apara;
        }
    }
}
