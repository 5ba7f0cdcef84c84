// Stand-in for the publisher's native SDK wrapper SdkU3d (sign-in and billing are not rebuilt): it keeps the properties, answers one account (STANDIN_ACCOUNT names another) and leaves every order unpaid
// until the payment service (the server stand-in, which only a test's own call pays) says it is paid.
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace BrivoRix.Unity3d
{
    public static class SdkU3d
    {
        private static readonly string STANDIN_UID = System.Environment.GetEnvironmentVariable("STANDIN_ACCOUNT") ?? "standin-user";
        private const string STANDIN_SESSION = "standin-session-token";

        private static Dictionary<string, string> s_props = new Dictionary<string, string>();
        private static Dictionary<string, NtProduct> s_products = new Dictionary<string, NtProduct>();
        private static string s_callbackModule;
        private static NativeSide s_native;

        // What the native side sends back reaches the callback object's OnSdkMsgCallback on the
        // next frame, as UnitySendMessage does.
        private class NativeSide : MonoBehaviour
        {
            public Queue<string> pending = new Queue<string>();
            private WWW m_asking;
            private float m_nextAsk;

            void Update()
            {
                askPayment();
                for (int i = pending.Count; i > 0; i--)
                {
                    string json = pending.Dequeue();
                    GameObject go = s_callbackModule == null ? null : GameObject.Find(s_callbackModule);
                    if (go == null)
                        log("no callback object for " + json);
                    else
                        go.SendMessage("OnSdkMsgCallback", json);
                }
            }

            // One unpaid order a second is asked after; once paid, the order checks out as it does when
            // the player pays.
            private void askPayment()
            {
                if (m_asking != null && m_asking.isDone)
                {
                    NtOrderInfo order = s_unpaid.Find(o => m_asking.url.EndsWith("=" + o.orderId));
                    if (order != null && m_asking.error == null)
                    {
                        s_unpaid.Remove(order);
                        log("order " + order.orderId + " paid");
                        order.orderStatus = OrderStatus.OS_SDK_CHECK_OK;
                        order.transactionReceipt = "standin-receipt-" + order.orderId;
                        send(ConstProp.CALLBACKTYPE_OnOrderCheck, 0, order.ToJsonData());
                    }
                    m_asking = null;
                }
                if (m_asking == null && s_unpaid.Count > 0 && Time.time >= m_nextAsk)
                {
                    m_nextAsk = Time.time + 1f;
                    NtOrderInfo order = s_unpaid[0];
                    s_unpaid.RemoveAt(0);
                    s_unpaid.Add(order);
                    m_asking = new WWW("https://pay.sdk.example/standin/paid?order=" + order.orderId);
                }
            }
        }

        private static List<NtOrderInfo> s_unpaid = new List<NtOrderInfo>();

        private static void send(string callbackType, int code, JsonData data)
        {
            if (s_native == null)
            {
                GameObject go = new GameObject("SdkU3dNativeSide");
                Object.DontDestroyOnLoad(go);
                s_native = go.AddComponent<NativeSide>();
            }

            JsonData msg = new JsonData();
            msg["callbackType"] = callbackType;
            msg["code"] = code;
            msg["data"] = data;
            s_native.pending.Enqueue(msg.ToJson());
        }

        private static void log(string msg)
        {
            Debug.Log("SdkU3d stand-in: " + msg);
        }

        public static void setCallbackModule(string moduleName)
        {
            s_callbackModule = moduleName;
        }

        public static void init()
        {
            log("init");
            setPropStr(ConstProp.DEVICE_ID, getUdid());
            setPropStr(ConstProp.APP_CHANNEL, getAppChannel());
            send(ConstProp.CALLBACKTYPE_OnFinishInit, 0, "");
        }

        //============== properties ==============

        public static void setPropStr(string name, string value)
        {
            s_props[name] = value;
        }

        public static string getPropStr(string name)
        {
            string value;
            return s_props.TryGetValue(name, out value) ? value : null;
        }

        public static void setPropInt(string name, int value)
        {
            s_props[name] = value.ToString();
        }

        public static string getChannel()
        {
            return ConstProp.SDK_ZENVALOR;
        }

        public static string getAppChannel()
        {
            return ConstProp.SDK_ZENVALOR;
        }

        public static string getPayChannel()
        {
            return ConstProp.SDK_ZENVALOR;
        }

        public static string getPayChannelByPid(string productId)
        {
            NtProduct product;
            if (productId != null && s_products.TryGetValue(productId, out product) && !string.IsNullOrEmpty(product.payChannel))
                return product.payChannel;
            return getPayChannel();
        }

        public static string getPlatform()
        {
            return "ad";
        }

        public static string getSDKVersion(string channel)
        {
            return "standin-1.0";
        }

        public static string getUdid()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        public static int getAuthType()
        {
            return ConstProp.AUTH_NATIVE;
        }

        // The stand-in has none of the SDK's own views (exit view, user centre ...).
        public static bool hasFeature(string feature)
        {
            log("hasFeature " + feature + ": no");
            return false;
        }

        //============== sign-in ==============

        // The account of the stand-in: its properties are set, then OnLoginDone is sent.
        public static void ntLogin()
        {
            log("ntLogin answers the account " + STANDIN_UID);
            setPropStr(ConstProp.UID, STANDIN_UID);
            setPropStr(ConstProp.USR_NAME, STANDIN_UID);
            setPropStr(ConstProp.SESSION, STANDIN_SESSION);
            setPropStr(ConstProp.TIMESTAMP, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
            setPropInt(ConstProp.LOGIN_STAT, ConstProp.E_LS_LOGIN_OK);
            send(ConstProp.CALLBACKTYPE_OnLoginDone, 0, "");
        }

        public static void ntGameLoginSuccess()
        {
            log("ntGameLoginSuccess");
        }

        public static void setUserInfo(string key, string value)
        {
            log("setUserInfo " + key + "=" + value);
        }

        public static void ntUpLoadUserInfo()
        {
            log("ntUpLoadUserInfo");
        }

        public static void ntOpenManager()
        {
            log("ntOpenManager");
        }

        public static void ntShowCompactView(bool show)
        {
            log("ntShowCompactView " + show);
        }

        public static void ntSetFloatBtnVisible(bool visible)
        {
            log("ntSetFloatBtnVisible " + visible);
        }

        public static void ntIsDarenUpdated()
        {
            log("ntIsDarenUpdated");
        }

        public static void ntOpenExitView()
        {
            log("ntOpenExitView");
        }

        public static void ntOpenWebView(string url)
        {
            log("ntOpenWebView " + url);
        }

        public static int DRPF(string strPara)
        {
            log("DRPF " + strPara);
            return (int)DRPF_CODE.DRPF_SUCCESS;
        }

        public static void exit()
        {
            log("exit");
        }

        //============== billing ==============

        internal static void regProduct(NtProduct product)
        {
            s_products[product.id] = product;
        }

        // Billing answers unpaid: whatever the order says, it comes back not ready with the SDK.
        public static void ntCheckOrder(NtOrderInfo order)
        {
            log("ntCheckOrder " + order.orderId + " answers unpaid");
            JsonData answer = order.ToJsonData();
            NtProduct product;
            if (order.productId != null && s_products.TryGetValue(order.productId, out product))
                answer["productCurrentPrice"] = (double)product.price;
            answer["orderStatus"] = (int)OrderStatus.OS_SDK_CHECK_ERR;
            answer["transactionReceipt"] = "";
            send(ConstProp.CALLBACKTYPE_OnOrderCheck, 0, answer);
            s_unpaid.Add(NtOrderInfo.FromJsonData(answer));
        }

        public static void removeCheckedOrders(string orderId)
        {
            log("removeCheckedOrders " + orderId);
        }
    }
}
