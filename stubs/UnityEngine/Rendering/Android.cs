// Stand-in for Unity's Android bridge: no Java VM here, so every call answers a plain default, but for the
// publisher's text review (TextReview).
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

#pragma warning disable CS8981 // Unity's own lower-case name
    public struct jvalue
    {
        public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        protected IntPtr m_jobject;
        protected IntPtr m_jclass;
        readonly string m_className;

        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        internal AndroidJavaObject(IntPtr jobject) { m_jobject = jobject; }

        // What the installed package reports of itself, as the activity answers it.
        static readonly System.Collections.Generic.Dictionary<string, object> s_package = new System.Collections.Generic.Dictionary<string, object>
        {
            { "getAppVersionName", "1.0.0" }, { "getAppVersionCode", 1 },
        };

        // A Java object handed back is a blank stand-in, so chained calls on it answer defaults too.
        internal static T Answer<T>(string name = null)
        {
            if (name != null && s_package.TryGetValue(name, out object v) && v is T t) return t;
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(IntPtr.Zero) : default(T);
        }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName); }
        // What the game asks of Java without an answer shows in the log (the GM page it opens ...).
        public void CallStatic(string methodName, params object[] args) { Debug.Log("[engine] Java " + m_className + "." + methodName); }
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (m_className == TextReview.CLASS && typeof(T) == typeof(string)) return (T)(object)TextReview.Review(args[args.Length - 1] as string);
            return Answer<T>();
        }
        public T GetStatic<T>(string fieldName) { return Answer<T>(); }

        public void Dispose() { m_jobject = IntPtr.Zero; }

        public override string ToString() { return m_className ?? "java.lang.Object"; }
    }

    // The publisher's text review (reviewNickname, reviewWords): a text that holds a word of its list
    // is refused (code 201), any other passes (200).
    static class TextReview
    {
        public const string CLASS = "com.zenvalor.environment.EnvManager";
        static readonly string[] s_refused = { "admin", "moderator", "gamemaster" };

        public static string Review(string text)
        {
            foreach (string word in s_refused)
                if (text != null && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                    return "{\"code\":201,\"message\":\"refused\",\"regularId\":\"" + word + "\"}";
            return "{\"code\":200,\"message\":\"pass\",\"regularId\":\"-1\"}";
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNI
    {
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
        public static IntPtr[] FromObjectArray(IntPtr array) { return new IntPtr[0]; }
        public static void DeleteLocalRef(IntPtr obj) { }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID<ReturnType>(IntPtr jclass, string methodName, object[] args, bool isStatic) { return IntPtr.Zero; }
        public static jvalue[] CreateJNIArgArray(object[] args) { return new jvalue[args == null ? 0 : args.Length]; }
        public static void DeleteJNIArgArray(object[] args, jvalue[] jniArgs) { }
    }
}
