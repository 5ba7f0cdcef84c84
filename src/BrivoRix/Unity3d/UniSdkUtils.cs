/*
 * Android-only bridge that calls static Java methods returning strings on a fixed Java class.
 */
using UnityEngine;

namespace BrivoRix.Unity3d
{
    public class UniSdkUtils
    {

        const string UTILS_JAVA_CLASS = "com.zenvalor.brivorix.base.UniSdkUtils";

        public static string getMobileModel()
        {
            return callRawSdkApiReturnString("getMobileModel");
        }

        public static string getMacAddress()
        {
            // Passes the current Unity activity as the Java method's only argument.
            AndroidJavaClass uc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = uc.GetStatic<AndroidJavaObject>("currentActivity");
            return callRawSdkApiReturnString("getMacAddress",jo);
        }

        static string callRawSdkApiReturnString(string apiName, params object[] args)
        {
            Debug.Log("callSdkApiReturnString Unity3D " + apiName + " calling...");

            string ret = string.Empty;
            // The using block disposes the Java class reference after the call.
            using (AndroidJavaClass jc = new AndroidJavaClass(UTILS_JAVA_CLASS))
            {
            	// With params, a call with no extra arguments yields an empty array rather than
            	// null, so the first branch is taken.
            	if (args != null)
                    ret = jc.CallStatic<string>(apiName, args);
                else
                    ret = jc.CallStatic<string>(apiName);
            }
            return ret;
        }
    }
}
