using UnityEngine;
using System;
using System.Reflection;
using utils;
using Engine;
using Object = UnityEngine.Object;

namespace Platform
{
  public class MemoryManager : MonoBehaviour
  {
    public delegate void Callback();
    public static Callback onMemoryWarningReceived = null;

    public static void init()
    {
      #if UNITY_ANDROID && !UNITY_EDITOR
      if (GameObject.Find("MemoryManager") == null)
      {
        GameObject obj = new GameObject();
        obj.name = "MemoryManager";
        DontDestroyOnLoad(obj);
        obj.AddComponent(typeof(MemoryManager));
      }
      #endif
    }

    protected void OnApplicationPause(bool pauseStatus)
    {
      if (pauseStatus)
      {
        OnDisable();
      }
      else
      {
        OnEnable();
      }
    }

    protected void OnApplicationQuit()
    {
      OnDisable();
    }

    protected void OnEnable()
    {
      #if UNITY_ANDROID && !UNITY_EDITOR
      if (s_thread != null)
      {
        return;
      }

      s_samplerActive = true;
      s_thread = new AndroidJavaObject("java.lang.Thread", new AndroidJavaRunnable(AndroidMemorySampler));
      s_thread.Call("start");
      #endif
    }

    protected void OnDisable()
    {
      #if UNITY_ANDROID && !UNITY_EDITOR
      // This guards against pause/resume cycling which results in a disabled thread.
      if (s_thread == null)
      {
        return;
      }

      s_samplerActive = false;
      s_thread.Dispose();
      s_thread = null;
      #endif
    }

    public class AndroidJavaObjectLocalRefLeakFix // This should really be in the Unity build of Java classes, but isn't.
    {
      private static AndroidJavaObject CallInternalConstructor(IntPtr jobject)
      {
        Type type = typeof(AndroidJavaObject);

        return type.Assembly.CreateInstance(
          type.FullName,
          false,
          BindingFlags.Instance | BindingFlags.NonPublic,
          null,
          new object[] { jobject },
          null,
          null
        ) as AndroidJavaObject;
      }

      private static IntPtr GetProtectedField(AndroidJavaObject obj, string fieldName)
      {
        FieldInfo field = typeof(AndroidJavaObject).GetField(
          fieldName,
          BindingFlags.Instance | BindingFlags.NonPublic
        );

        if (field == null) return IntPtr.Zero;

        return (IntPtr)field.GetValue(obj);
      }

      private static IntPtr GetClass(AndroidJavaObject obj)
      {
        return GetProtectedField(obj, "m_jclass");
      }

      private static IntPtr GetObject(AndroidJavaObject obj)
      {
        return GetProtectedField(obj, "m_jobject");
      }

      public static AndroidJavaObject[] Call(AndroidJavaObject obj, string methodName, params object[] args)
      {
        if (args == null)
        {
          args = new object[1];
        }

        IntPtr method = AndroidJNIHelper.GetMethodID<AndroidJavaObject[]>(GetClass(obj), methodName, args, false);

        jvalue[] jniArgs = AndroidJNIHelper.CreateJNIArgArray(args);

        try
        {
          IntPtr ret = AndroidJNI.CallObjectMethod(GetObject(obj), method, jniArgs);

          IntPtr[] temp = AndroidJNI.FromObjectArray(ret);

          int len = temp.GetLength(0);

          AndroidJavaObject[] local_object = new AndroidJavaObject[len];

          for (int i = 0; i < len; ++i)
          {
            IntPtr local_ref = temp[i];

            local_object[i] = CallInternalConstructor(local_ref);

            AndroidJNI.DeleteLocalRef(local_ref);
          }

          AndroidJNI.DeleteLocalRef(ret);

          return local_object;
        }
        finally
        {
          AndroidJNIHelper.DeleteJNIArgArray(args, jniArgs);
        }
      }
    }

    public static void AndroidMemorySampler()
    {
    }

    private static uint s_free;
    private static uint s_used;

    public static uint Free { get { return s_free; } }
    public static uint Used { get { return s_used; } }

    private static AndroidJavaObject s_thread = null;
    private static bool s_samplerActive = false;

    public void ReceivedMemoryWarning(string message)
    {
      if (onMemoryWarningReceived != null)
      {
        onMemoryWarningReceived();
      }
    }

    /// <summary>
    /// Clears out the static state of some classes that have memory issues and cleans up unused assets.
    /// This should only be called while transitioning between levels because it could cause temporary performance hitches.
    /// If used to free up memory during the gameplay of a level, mucn more sparsely.
    /// </summary>
    public static void ReleaseSceneAssets()
    {
      settings.LoadoutTemplate.ClearCache();
      TextureCache.clear();
      TemplateCache.clear();
      MaterialCache.clear();
      AudioCache.clear();
      UIDrawCall.ReleaseInactive();

      Resources.UnloadUnusedAssets();

      if (NGUIText.dynamicFont != null)
      {
        /**
         * NOTE: if error is thrown, that means you are using non-dynamic font with UILabel. Use dynamic font instead:
         * @see http://www.tasharen.com/forum/index.php?topic=7785.msg37208#msg37208
         */
        NGUIText.dynamicFont.characterInfo = null;
      }
    }

    public static void ReleaseScreenAssets()
    {
      if (ProcessManager.instance != null)
      {
        ProcessManager.instance.addCallback(1f, freeTransientAssets);
      }
    }

    private static void freeTransientAssets(object data)
    {
      if (UIDrawCall.inactiveList == null)
      {
        Logger.Crash("UIDrawCall.inactiveList is null");
      }
      else
      {
        UIDrawCall.ReleaseInactive();
      }

      Resources.UnloadUnusedAssets();
    }
  }
}
