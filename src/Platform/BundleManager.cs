/*
 * Reads the Android package name, version name and version code from the current Unity activity
 * through JNI the first time each is requested, and caches each result in a static field.
 * superweapon and flare compare the package name against fixed package names, so either one
 * triggers the package lookup on its first use.
 */
using UnityEngine;

namespace Platform
{
    public class BundleManager
    {
        static string s_id = null;
        public static string id
        {
            get
            {
                // null means not fetched yet; the using blocks dispose the Java proxies after the
                // single call.
                if (s_id == null)
                    using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    using (AndroidJavaObject curActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                        s_id = curActivity.Call<string>("getPackageName");
                return s_id;
            }
        }

        static string bundle_version_name;
        public static string versionName
        {
            get
            {
                if (bundle_version_name == null)
                    using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    using (AndroidJavaObject curActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                        bundle_version_name = curActivity.Call<string>("getAppVersionName");
                return bundle_version_name;
            }
        }

        /// <summary>
        /// -1 marks the code as not fetched; any negative value makes the next access query the
        /// activity again.
        /// </summary>
        static int bundle_version_code = -1;

        public static int versionCode
        {
            get
            {
                if (bundle_version_code < 0)
                    using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    using (AndroidJavaObject curActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                        bundle_version_code = curActivity.Call<int>("getAppVersionCode");
                return bundle_version_code;
            }
        }


        public static bool superweapon
        {
            get { return id == "com.mitalia.Macro"; }
        }

		public static bool flare
		{
			get { return id == "com.lanralio.projectmacro"; }
		}
    }
}
