// Stand-in for Unity's Application, Screen, Time, Debug and Input.
// Folders live under one data folder (STANDIN_HOME, else a folder in the system's temp);
// internetReachability follows the setting STANDIN_OFFLINE; the host passes keys and taps on.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static readonly List<LogCallback> s_logCallbacks = new List<LogCallback>();
        static string s_home;

        public static string Home
        {
            get
            {
                if (s_home == null)
                    s_home = Environment.GetEnvironmentVariable("STANDIN_HOME") ?? Path.Combine(Path.GetTempPath(), "standin-home");
                Directory.CreateDirectory(s_home);
                return s_home;
            }
            set { s_home = value; PlayerPrefs.Reload(); }
        }

        static string Folder(string name) { string p = Path.Combine(Home, name); Directory.CreateDirectory(p); return p; }

        /// <summary>
        /// Unity's is a per-application system folder; here it is a folder under Home, created on
        /// each read.
        /// </summary>
        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }

        public static bool offline = Environment.GetEnvironmentVariable("STANDIN_OFFLINE") == "1";
        public static NetworkReachability internetReachability
        {
            get { return offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        /// <summary>
        /// These are fixed here: Unity's isEditor is true inside the editor, and its isPlaying is
        /// false there outside play mode.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = 30;
        public static string loadedLevelName { get; internal set; } = "";
        public static bool quitRequested { get; private set; }
        public static readonly List<string> openedUrls = new List<string>();

        public static void LoadLevel(string name) { EngineLoop.LoadLevel(name); }

        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("[engine] OpenURL " + url); }

        /// <summary>
        /// This only sets the flag; Unity's Quit closes the running player.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
            Debug.Log("[engine] Application.Quit");
        }

        /// <summary>
        /// Handlers add up here and null is ignored; Unity's RegisterLogCallback keeps a single
        /// handler, which each call replaces.
        /// </summary>
        public static void RegisterLogCallback(LogCallback handler) { if (handler != null) s_logCallbacks.Add(handler); }

        [ThreadStatic] static bool s_inCallback;

        // As in Unity, a log written by a log callback does not call the callbacks again.
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            if (s_inCallback) return;
            s_inCallback = true;
            try
            {
                foreach (LogCallback cb in s_logCallbacks.ToArray())
                {
                    try { cb(condition, stackTrace, type); } catch (Exception) { }
                }
            }
            finally { s_inCallback = false; }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable here; Unity's Screen.width and Screen.height are read-only and follow
        /// the display.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Time
    {
        static float s_levelLoadedAt;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Unity's fixedTime is the time of the last FixedUpdate step; here it is just time.
        /// </summary>
        public static float fixedTime { get { return time; } }
        public static float timeSinceLevelLoad { get { return time - s_levelLoadedAt; } }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() { s_levelLoadedAt = time; }
    }

    public static class Debug
    {
        // Where the log goes: the host's console unless a test sets another writer.
        public static TextWriter Output = Console.Out;

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (typeof(Debug)) Output.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + text);
            Application.Log(text, type == LogType.Log ? "" : Environment.StackTrace, type);
        }

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        // The host presses a key for the next frame.
        public static void PressKey(KeyCode key) { s_down.Add(key); }

        static bool s_pointer, s_pressed;

        // The host's pointer (one finger, or the left button): held down at a screen point, or up.
        public static void SetPointer(Vector3 position, bool down)
        {
            s_pressed |= down && !s_pointer;
            s_pointer = down;
            mousePosition = position;
        }

        internal static void EndFrame() { s_down.Clear(); s_pressed = false; }

        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetMouseButton(int button) { return button == 0 && s_pointer; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_pressed; }
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// A held pointer counts as one touch here; Unity counts only real touches.
        /// </summary>
        public static int touchCount { get { return s_pointer ? 1 : 0; } }
    }
}
