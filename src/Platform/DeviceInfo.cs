/*
 * Holds device and account attributes in static fields that ClientPLog copies into its events.
 * init fills them once: fixed project and source strings, Unity SystemInfo and Screen values, SDK
 * platform, udid and channel, then lookups through Android Java classes for ISP, MAC, network type
 * and IP. It finishes by firing the one-time activation event, so ClientPLog.init must already
 * have created its event list. The account getters read the SDK again on every call.
 */
using UnityEngine;
using MiniJSON;
using utils;
using BrivoRix.Unity3d;

namespace Platform
{
    public class DeviceInfo : MonoBehaviour
    {
        public static string project;
        public static string source;
        public static string ip;
        public static string ipv6;
        public static string device_model;
        public static string os_name;
        public static string os_ver;
        public static string mac_addr;
        public static string udid;
        public static string app_channel;
        public static string network;
        public static string app_ver;
        public static string account_id;
        public static string old_account_id;
        public static int device_height = 0;
        public static int device_width = 0;
        public static string isp=null;
        public static void init()
        {
            project = "ma52";
            source = "zenvalor_p1";
            // Parts are joined with '#' and the fourth slot is empty, giving the form
            // model#processor#count##graphics.
            device_model = string.Format("{0}#{1}#{2}#{3}#{4}", SystemInfo.deviceModel, SystemInfo.processorType, SystemInfo.processorCount, string.Empty, SystemInfo.graphicsDeviceName);
            os_name = SdkU3d.getPlatform();
            os_ver = SystemInfo.operatingSystem;
            udid = SdkU3d.getUdid();
            app_channel = SdkU3d.getAppChannel();
            app_ver = BundleManager.versionName;
            device_height = Screen.height;
            device_width = Screen.width;
            isp = getisp();
            getMacAddr();
            // getNetwork must run before getIp, because getIp chooses its lookup from the network
            // field.
            getNetwork();
            getIp();
            // Called last so every field the activation event copies is already set.
            ClientPLog.Activation();
        }

        public static string getuid()
        {
           return SdkU3dManager.AccountInfo.uid;
        }
        public static string getAccountId()
        {
            account_id = SdkU3dManager.AccountInfo.userName;
            return account_id;
        }

        /// <summary>
        /// A non-empty guest SDK uid wins; otherwise the account userName is used, so for non-guest
        /// accounts old_accountid equals account_id.
        /// </summary>
        public static string getOldAccountId()
        {
            if(!string.IsNullOrEmpty(SdkU3dManager.GuestSdkUid))
            {
                old_account_id = SdkU3dManager.GuestSdkUid;
            }
            else
            {
                old_account_id = SdkU3dManager.AccountInfo.userName;
            }
            return old_account_id;
        }

        public static string getNetwork()
        {
            network = "None";

            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass jcDnetworkinfo = new AndroidJavaClass("com.zenvalor.deviceinfo.DeviceNetworkInfo");
            // The Java result replaces the "None" default.
            network = jcDnetworkinfo.CallStatic<string>("getReadableNetworkType", jo);

            return network;

        }

        public static bool isWifi()
        {
            // This makes a fresh Java query and requires an exact, case-sensitive "Wifi".
            return string.Compare(getNetwork(), "Wifi") == 0;
        }

        public static string getIp()
        {
            if (network == "None" || network == "Etherent" || network == "Unknown")
            {
                ip = "127.0.0.1";
            }

            AndroidJavaClass jcDnetworkinfo = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject joDnetworkinfo = jcDnetworkinfo.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass jcDnetwork = new AndroidJavaClass("com.zenvalor.deviceinfo.DeviceNetworkInfo");
            if (network == "Wifi")
            {
                ip = jcDnetwork.CallStatic<string>("getWifiIpAddr", joDnetworkinfo);
            }
            if (network == "2G" || network == "3G" || network == "4G")
            {
                ip = jcDnetwork.CallStatic<string>("getGPRSIpAddress");

            }
            return ip;
        }

        public static void getMacAddr()
        {
            mac_addr = UniSdkUtils.getMacAddress();
            mac_addr = UniSdkUtils.getMacAddress();
        }

        public static string getisp()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass jcDnetworkinfo = new AndroidJavaClass("com.zenvalor.deviceinfo.DeviceNetworkInfo");
            isp= jcDnetworkinfo.CallStatic<string>("getIMSI", jo);
            // The "Unknow" result is stored as null, so isp goes out as null in the logout event.
            if (isp == "Unknow")
                isp = null;
            return isp;

        }

    }
}
