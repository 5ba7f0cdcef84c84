/*
 * Client-side wrappers for the "user" RPC service. Most actions go through the private call
 * helper, which turns a false reply into an ERROR_USER_FAILURE failure. On a dictionary reply the
 * helper runs SyncUtils.checkSync with any client values passed in. create and read set their own
 * handler, which accepts only dictionary replies. authenticate, sdkauth, SurveyComplete,
 * binding_account and lookup return the raw promise with no handler set here.
 */
using System.Collections.Generic;
using MiniJSON;
using Platform;
using UnityEngine;

namespace rpc
{
    /// <summary>
    /// Static wrappers for the "user" RPC service; every method only builds an argument dictionary
    /// and returns the promise from CYTATEC without waiting for the reply.
    /// </summary>
    public class User
    {
        #region Class constants

        // User type constants.
        public const int TYPE_PLAYER = 0;
        public const int TYPE_BOT = 1;
        public const int TYPE_CHALLENGE = 2;

        public const int NPC_ID_MAX = 9999;

        public const int PLATFORM_IOS = 1;
        public const int PLATFORM_ANDROID = 2;
        public const int PLATFORM_WINDOWS = 3;



        // User actions:
        public const int ERROR_USER_FAILURE = 200;
        public const int ERROR_NOT_ENOUGH_ARGUMENTS = 201;
        public const int ERROR_NO_SUCH_USER = 202;
        public const int ERROR_GC_VERIFY_FAILED = 203;
        public const int ERROR_NO_CAPACITY = 204;
        public const int ERROR_INVALID_ARGUMENT = 205;
        public const int ERROR_WRONG_PASSWORD = 206;
        public const int ERROR_NAME_IN_USE = 207;
        public const int ERROR_ALREADY_REGISTERED = 208;
        public const int ERROR_GC_ID_MISMATCH = 209;
        public const int ERROR_NAME_TOO_LONG = 210;
        public const int ERROR_UPDATE_FROM_INBOX = 211;
        public const int ERROR_GPLAY_ID_MISMATCH = 212;
        public const int ERROR_GPLAY_VERIFY_FAILED = 213;

        #endregion

        #region User actions

        public static net.ResponsePromise authenticate(int uid, string password)
        {

            // Language and locale go with every authenticate call; the SDK fields below are added
            // only when ChannelManager reports an SDK login.
            Dictionary<string, object> args = new Dictionary<string, object>
            {
                { "lang", Localizer.systemLanguage },
                { "locale", LocaleManager.getCurrentLocale() }
            };

            args["bundle_id"] = BundleManager.id;

            if (ChannelManager.isSDKLogin)
            {
                args["unisdk_enable"] = true;
                args["ip"] = ChannelManager.userAccount.ip;
                args["udid"] = ChannelManager.userAccount.uid;
                args["uid"] = BrivoRix.Unity3d.SdkU3d.getPropStr("USERINFO_AID");
                args["username"] = ChannelManager.userAccount.userName;
                // Starts as the SDK user name and may be replaced below, because a later indexer
                // assignment overwrites the earlier value.
                args["old_accountid"] = ChannelManager.userAccount.userName;
                args["deviceId"] = ChannelManager.userAccount.deviceId;
                args["login_channel"] = ChannelManager.userAccount.loginChannel;
                args["sessionid"] = ChannelManager.userAccount.session;
                args["plat_form"] = ChannelManager.userAccount.platform;
                args["app_channel"] = ChannelManager.userAccount.appChannel;
                args["sdk_version"] = ChannelManager.userAccount.SDKVersion;

                args["reach_login_time"] = ClientPLog.reach_login_time;

                // third sdk other params
                args["ip"] = DeviceInfo.ip;
                args["ipv6"] = DeviceInfo.ipv6;
                args["device_model"] = DeviceInfo.device_model;
                args["os_ver"] = DeviceInfo.os_ver;
                args["app_ver"] = DeviceInfo.app_ver;
                args["mac_addr"] = DeviceInfo.mac_addr;
                args["network"] = DeviceInfo.network;
                args["isp"] = DeviceInfo.getisp();
                args["device_height"] = DeviceInfo.device_height;
                args["device_width"] = DeviceInfo.device_width;

                //试玩能自动帮你转登陆
                if (!string.IsNullOrEmpty(BrivoRix.Unity3d.SdkU3dManager.GuestSdkUid))
                {
                    // A non-empty guest SDK id replaces the user name sent as old_accountid.
                    args["old_accountid"] = BrivoRix.Unity3d.SdkU3dManager.GuestSdkUid;
                }
            }

            // create sends the same fixed version string.
            args["version"] = "r1804.build964";

            return net.CYTATEC.instance.call("user", "authenticate", args);
        }
        
        
        /*
         *  SDK账号验证
         */
        public static net.ResponsePromise sdkauth(
            SDKAccountInfo AccountInfo
            )
        {
            // Every value here comes from the passed SDKAccountInfo, whereas authenticate reads
            // ChannelManager.userAccount.
            var args = new Dictionary<string, object>
            {
                { "login_channel", AccountInfo.loginChannel },
                { "app_channel", AccountInfo.appChannel },
                { "plat_form", AccountInfo.platform },
                { "ip", AccountInfo.ip },
                { "username", AccountInfo.userName },
                { "udid", AccountInfo.uid },
                { "sessionid", AccountInfo.session },
                { "sdk_version", AccountInfo.SDKVersion },
                { "timestamp", AccountInfo.timestamp },
                { "deviceId", AccountInfo.deviceId },
            };
            
            // Only this one channel adds a userid read from the SDK's USER_ID property.
            if (ChannelManager.IsChannel(Platform.ChannelName.xinuuu))
            {
                args["userid"] = BrivoRix.Unity3d.SdkU3d.getPropStr("USER_ID");
            }
            
            return net.CYTATEC.instance.call("user", "sdkauth", args);
        }


        /*
         *  問卷回傳獎勵
         */
        public static net.ResponsePromise SurveyComplete(string surveyid,int statuscode)
        {
            var args = new Dictionary<string, object>
            {
                { "paperid", surveyid },
                { "paperstatus", statuscode},
            };
            
            

            // The action name sent is surveyreward, not the name of this method.
            return net.CYTATEC.instance.call("user", "surveyreward", args);
        }


        public static net.ResponsePromise create(string password)
        {
            var args = new Dictionary<string, object>
            {
                { "password", password },
                { "lang", Localizer.systemLanguage }
            };

            args["version"] = "r1804.build964";

            args["bundle_id"] = BundleManager.id;

            // create does not use the shared call helper, so it runs neither the false check nor
            // the sync check. Any reply that is not a dictionary, including false or null, fails
            // with ERROR_USER_FAILURE.
            var promise = net.CYTATEC.instance.call("user", "create", args);
            promise.onResponse = (response) => {
                if (response is Dictionary<string, object>) {
                    promise.onSuccess (response);
                }
                else {
                    promise.onFailure (ERROR_USER_FAILURE);
                }
            };

            return promise;
        }

        public static net.ResponsePromise binding_account(string username,string old_username)
        {
            int uid = net.CYTATEC.instance.getUserId();
            var args = new Dictionary<string, object>
            {
                { "uid", uid },
                { "username", username },
                { "old_username", old_username },
            };
            // A uid of 0 or below selects the anonymous binding action. Both actions get the same
            // three arguments, uid included.
            if (uid <= 0)
            {
                return net.CYTATEC.instance.call("user", "binding_account_anony", args);
            }
            
            return net.CYTATEC.instance.call("user", "binding_account", args);
        }


        public static net.ResponsePromise friends(
            bool all = false)
        {
            var args = new Dictionary<string, object>();
            // all is sent only when true; otherwise the key is left out.
            if (all) {
                args["all"] = true;
            }
            return call("friends", args);
        }

        public static net.ResponsePromise link()
        {
            // An empty dictionary is sent rather than null.
            var args = new Dictionary<string, object>();
            return call("link", args);
        }

        public static net.ResponsePromise lookup(
            string[] gameCenterIds, string[] googlePlayIds)
        {
            // No onResponse handler is set here, unlike the actions sent through the helper.
            return net.CYTATEC.instance.call(
                "user", "lookup", new Dictionary<string, object>
                {
                    { "gc_ids", gameCenterIds },
                    { "gpgs_ids", googlePlayIds }
                });
        }

        public static net.ResponsePromise push(string token, int type)
        {
            var args = new Dictionary<string, object>();
            args.Add("token", token);
            args.Add("type", type);

            return call("push", args);
        }

        public static net.ResponsePromise report(int uid, string reason, object payload)
        {
            var args = new Dictionary<string, object>();
            // The reported user's id goes under id, and payload is sent as given.
            args.Add("id", uid);
            args.Add("reason", reason);
            args.Add("payload", payload);

            return call("report", args);
        }

        public static net.ResponsePromise read(int uid)
        {
            // The id is sent directly rather than through call, so no sync check runs on the
            // reply.
            var promise = net.CYTATEC.instance.call(
                "user", "read", new Dictionary<string, object>
                {
                    { "id", uid }
                });
            
            // Same acceptance rule as create: only a dictionary reply succeeds.
            promise.onResponse = (response) => {
                if (response is Dictionary<string, object>) {
                    promise.onSuccess (response);
                }
                else {
                    promise.onFailure (ERROR_USER_FAILURE);
                }
            };

            return promise;
        }

        public static net.ResponsePromise readRevengePermission(int attackerId)
        {
            var args = new Dictionary<string, object>();
            args.Add("atkid", attackerId);

            return call("readRevengePermission", args);
        }

        public static net.ResponsePromise register(string name)
        {
            var args = new Dictionary<string, object>();
            // register and rename send the same single name argument and differ only in the
            // action.
            args.Add("name", name);

            return call("register", args);
        }

        public static net.ResponsePromise rename(string name)
        {
            var args = new Dictionary<string, object>();
            args.Add("name", name);

            return call("rename", args);
        }

        public static net.ResponsePromise redeemGift(string code)
        {
            var args = new Dictionary<string, object>();
            args.Add("code", code);

            return call("redeemGift", args);
        }

        public static net.ResponsePromise transfer(
            string code = null, bool redeem = false, string password = null)
        {
            Dictionary<string, object> args = null;
            // Without a code, args stays null and null is passed on. redeem is sent only alongside
            // a code, and password only when redeem is set as well.
            if (!string.IsNullOrEmpty(code)) {
                args = new Dictionary<string, object> {
                    { "code", code }
                };

                if (redeem) {
                    args["redeem"] = true;
                    if (!string.IsNullOrEmpty(password)) {
                        args["password"] = password;
                    }
                }
            }

            return call("transfer", args);
        }

        public static net.ResponsePromise update_from_inbox(
            string[] allianceTypes, long currentTime,
            int[] clientResources, int clientXP, object clientTutorial,
            int clientRating)
        {
            // The round trip through MiniJSON builds a fresh graph of plain dictionaries and
            // lists. This fixes the tutorial state as it is now for the later sync comparison.
            if (clientTutorial != null) {
                string clientTutorialSerialized = Json.Serialize(clientTutorial);
                clientTutorial = Json.Deserialize(clientTutorialSerialized);
            }

            // Only ts and types go to the server; the client values are passed to call for the
            // sync check on a dictionary reply.
            return call(
                "update_from_inbox", new Dictionary<string, object> {
                    { "ts", currentTime },
                    { "types", allianceTypes }
                },
                clientResources, clientXP, clientTutorial, clientRating);
        }

        /// <summary>
        /// The defaults let an action send no arguments and no sync values. The client values are
        /// used only if the reply is a dictionary.
        /// </summary>
        private static net.ResponsePromise call(
            string action,
            Dictionary<string, object> args = null,
            int[] clientResources = null,
            int clientXP = 0,
            object clientTutorial = null,
            int clientRating = 0)
        {
            var promise = net.CYTATEC.instance.call("user", action, args);

            // A 'false' response is treated as a failure instead of being
            // passed on as data.
            promise.onResponse = (response) => {
                // Any other reply, null included, counts as success. onSuccess runs before
                // checkSync, which receives the promise and the client values captured when the
                // call was made.
                if ((response is bool) && (bool)response == false) {
                    promise.onFailure (ERROR_USER_FAILURE);
                }
                else
                {
                    promise.onSuccess (response);
                    if (response is Dictionary<string, object>)
                        utils.SyncUtils.checkSync(
                            (Dictionary<string, object>)response, promise,
                            clientResources, clientXP, clientTutorial, clientRating);
                }    
            };

            return promise;
        }

        #endregion
    }
}
