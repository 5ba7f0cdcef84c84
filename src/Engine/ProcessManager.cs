/*
 * Runs a persistent singleton that counts down a fixed table of 64 timed callbacks each frame and
 * routes app-level events: pause and resume, quit, the Escape and Menu keys, and a periodic
 * server-message check. Init creates the hosting GameObject, whose construction queues the onInit
 * callback for the first Update and sets default handlers. Dispose destroys that object and resets
 * the static state. Callbacks take the first free slot and fire in slot order once their timeout
 * reaches zero; removeCallback cancels one by the ID that addCallback returned.
 */
using UnityEngine;
using utils;

//! Timed callback and event management.
/*! A ProcessManager subsystem provides an interface for generating asynchronous
        callbacks. Each callback is referenced by a unique ID that can later be
        canceled if desired. \n \n

        Usage: call ProcessManager::addCallback(seconds, action, data) to generate
        a callback in the general form void action(object data) that will be
        triggered in at least \c seconds seconds, passing in \c data as a
        parameter. The result of this operation is an opaque integer, the ID of
        the newly-created callback. To cancel the callback, call
        ProcessManager::removeCallback() with this ID. */
namespace Engine
{
public class ProcessManager : MonoBehaviour
{
    private const float CHECKGMMESSAGE_INTERVAL = 60f;//每60秒检查游戏内邮件

    private const int MAX_ENTRIES = 64;
    public static ProcessManager instance = null;
    public static bool Active;
    public static bool AppStarted;
    public static bool Paused;
    public static bool Loading;

    private static Callback m_onInit;
	private static bool m_paused;
    /// <summary>
    /// These hold the pause timestamp and the measured pause length; Update adds the length to one
    /// frame's step and then clears it.
    /// </summary>
    private static long m_pausedTimestampMilliseconds;
    private static long m_pausedDurationMilliseconds;

    public static Callback onPause;
    public static Callback onResume;
    public static Callback onBack;
    public static Callback onMenu;
    public static Callback onSessionEnd;

    public static bool ApplicationQuitting;

    /// <summary>
    /// This starts at 0, so the first message check happens on the first Update while
    /// GmBridge.checkServerMsg is set.
    /// </summary>
    private float checkGmMessageInterval;
    private Entry[] m_list;

    private ProcessManager()
    {
		instance = this;
        Active = true;
        Paused = false;
        Loading = false;
        m_list = new Entry[MAX_ENTRIES];
        // The callback is queued with zero timeout, so onInit runs during the first Update rather
        // than inside Init.
        addCallback(0, m_onInit, null);
    }

    public static void Init(Callback onInit)
    {
        m_onInit = onInit;
        ApplicationQuitting = false;

        var go = new GameObject();
        go.name = "ProcessManager";
        DontDestroyOnLoad(go);
        // AddComponent runs the private constructor, which stores instance and allocates the
        // table.
        go.AddComponent(typeof(ProcessManager));

        // Empty handlers let OnApplicationPause and the key checks invoke them without null
        // checks. Because onBack is non-null from here on, DefaultOnBack only runs after onBack is
        // set to null.
        onPause = delegate(object data) {};
        onResume = delegate(object data) {};
        onMenu = delegate(object data) {};
		onBack = delegate(object data) {};
        onSessionEnd = DefaultOnSessionEnd;
        GlobalTime.Init();
    }

    public static void Dispose()
    {
		if (instance != null) {
			// purge empties the table straight away, while Unity removes the object itself later
			// in the frame.
			Destroy(instance.gameObject);
            instance.purge();
            instance = null;
		}
        Active = false;
        onResume = null;
        onPause = null;
        onMenu = null;
        onBack = null;
		onSessionEnd = DefaultOnSessionEnd;
        Paused = false;
        Loading = false;
        AppStarted = false;
    }

    //! Redefines Android's back button behavior.
    /*!
        When called with a delegate, this should function will unbind the back button's
        original functionality, lock the back button until a new callback is supplied.
      When called with a null body, back button functionality is reset to its default setting.
      \param onback The new callback to use for handling back button presses.
    */
    public static Callback setOnBack(Callback onback)
    {
        // The previous handler is returned so the caller can restore it; passing null makes Update
        // fall back to DefaultOnBack.
        var original = onBack;
        onBack = onback;
        return original;

    }

    /// <summary>
    /// Returns true when at least one of the 64 slots is empty, so a following addCallback will
    /// find room.
    /// </summary>
    public bool callbackAvailable() {
        for (int i = 0; i < MAX_ENTRIES; i++) {
            if (m_list[i] == null) {
                return true;
            }
        }
        return false;
    }

    public int addCallback(float seconds, Callback callback, object data = null) {
        // Each Entry takes its Id from a static counter when created, so IDs keep growing even
        // when the table is full and -1 is returned.
        var temp = new Entry();
        temp.Timeout = seconds;
        temp.Callback = callback;
        temp.Data = data;

        for (int i = 0; i < MAX_ENTRIES; i++) {
            if (m_list[i] == null) {
                m_list[i] = temp;
                return temp.Id;
            }
        }
        dumpToLog();
        return -1;
    }

    public void removeCallback(int id) {
        for (int i = 0; i < MAX_ENTRIES; i++) {
            // Only the first matching slot is cleared; an unknown or already fired ID is ignored.
            if (m_list[i] != null && m_list[i].Id == id) {
                m_list[i] = null;
                return;
            }
        }
    }

    public void dumpToLog() {
        string log = string.Empty;
        for (int i = 0; i < MAX_ENTRIES; i++) {
            if (m_list[i] != null) {
                log += "slot " + i + ": " + m_list[i] + "\n";
            }
        }
    }

    protected void purge()
    {
        if (m_list != null) {
            for (int i = 0; i < m_list.Length; i++) {
                m_list[i] = null;
            }
        }
    }

    private class Entry
    {
        private static int NEXT_ID = 0;

        public Entry() {
        }

        /// <summary>
        /// The field initializer runs on each construction and gives the Entry the next value of
        /// the shared counter.
        /// </summary>
        public int Id = NEXT_ID++;
        public Callback Callback;
        public object Data;
        public float Timeout;

        public override string ToString() {
            return "[c:" + Callback.Method + ", t:" + Timeout + "]";
        }
    }

    public delegate void Callback(object data);

    public static bool IsBackButtonPressed() {
        return Input.GetKeyDown(KeyCode.Escape);
    }

    void Update() {
        float dt = Time.deltaTime;

        if (GmBridge.checkServerMsg) {
            if (checkGmMessageInterval <= 0) {
                GmBridge.checkMessage();
                checkGmMessageInterval = CHECKGMMESSAGE_INTERVAL;
            } else {
                checkGmMessageInterval -= dt;
            }
        }

        // A zero step is treated as one 60th of a second so the timers still advance.
        if (dt == 0)
        {
            dt = 1.0f / 60.0f;
        }

        // Whole seconds of background time are added once, so a 2500 ms pause adds 2 s; the length
        // is then cleared.
        if (m_pausedDurationMilliseconds > 0)
        {
            dt += m_pausedDurationMilliseconds / 1000;
            m_pausedDurationMilliseconds = 0;
        }

        // Callbacks run in slot order. One added during this loop to a later free slot is counted
        // down in the same frame, while one added to an earlier slot waits until the next frame. A
        // slot is cleared only after Invoke returns, so a running callback cannot be given its own
        // slot.
        for (int i = 0; i < MAX_ENTRIES; i++) {
            var entry = m_list[i];
            if (entry != null) {
                entry.Timeout -= dt;
                if (entry.Timeout <= 0)
                {
                    entry.Callback.Invoke(entry.Data);
                    m_list[i] = null;
                }
            }
        }

        var backbutton = IsBackButtonPressed();
        if (backbutton) {
            // The default handler is used only when onBack has been set to null.
            if (onBack != null) {
                onBack.Invoke(null);
            } else {
                DefaultOnBack(null);
            }
        }

        if (Input.GetKeyDown(KeyCode.Menu) && onMenu != null) {
            onMenu.Invoke(null);
        }
    }

    void OnApplicationPause(bool pauseStatus) {
		// Repeated notifications with the same status are ignored, so the pause timestamp is not
		// overwritten.
		if (m_paused != pauseStatus) {
			m_paused = pauseStatus;
			if (pauseStatus) {
				m_pausedTimestampMilliseconds = TimeUtils.getClientTimeMilliseconds();
                onPause.Invoke(m_pausedTimestampMilliseconds);
                if (Platform.ChannelManager.IsChannel(Platform.ChannelName.zenvalor)) {
                    BrivoRix.Unity3d.SdkU3dManager.UpdateUserInfo(0);
                }
			} else {
                // This is the pause length in milliseconds, passed to onResume and later added to
                // one timer step by Update.
                m_pausedDurationMilliseconds = TimeUtils.getClientTimeMilliseconds() - m_pausedTimestampMilliseconds;
                m_pausedTimestampMilliseconds = 0;
                onResume.Invoke(m_pausedDurationMilliseconds);
			}
		}
    }

    void OnApplicationQuit() {
        ApplicationQuitting = true;
        onSessionEnd.Invoke(null);
    }

    private static bool shouldShowExitPopup() {

        // The exit popup is used on one distribution channel only, and only when a layer and the
        // HUD exist, no full-screen fade is running and nothing is loading.
        if (!Platform.ChannelManager.IsChannel(Platform.ChannelName.xinuuu)) {
            return false;
        }

        if (LayerManager.Current == null || utils.NGUIUtils.HUD == null || rendering.FullScreenFade.ActivelyFading() || Loading) {
            return false;
        }

        return true;
    }

    public static void DefaultOnBack(object data) {
        if (shouldShowExitPopup()) {
            if (utils.NGUIUtils.TUTORIAL_SINGULAR == null && metaMap.MetaMapDispatcher.Instance != null && metaMap.MetaMapDispatcher.Instance.OnSelectedEnded != null) {
                metaMap.MetaMapDispatcher.Instance.OnSelectedEnded();
            }

            // Game time stays paused until the popup reports any result; on Yes the Android task
            // moves to the background instead of quitting.
            TimeUtils.Pause(true);
            Paused = true;
            var popup = new PopupLayer(Localizer.lookup("ui", "confirmQuit", null), PopupLayer.EType.Exit, delegate(PopupLayer.EResult result, object obj) {
                TimeUtils.Pause(false);
                Paused = false;
                if (Application.loadedLevelName == "WorldScene" && utils.NGUIUtils.TUTORIAL_SINGULAR == null) {
                    world.WorldDispatcher.instance.OnSetStartingLayer();
                }

                if (result == PopupLayer.EResult.Yes) {
                	DeviceSuspendFromBackButton();
            	}
            }, null);
            popup.Header = Localizer.lookup("ui", "genericPopupHeader", null);
            popup.Icon = "ic_DroneUnit";
            popup.Depth = 100;
            LayerManager.Current.addLayer(popup);

        } else {
            // Without the popup, the back press is passed to the platform SDK.
            BrivoRix.Unity3d.SdkU3dManager.Escape();
        }
    }

    private static void DeviceSuspendFromBackButton() {
    	using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
    		AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
    		// moveTaskToBack(true) sends the whole activity task behind other apps without
    		// finishing it.
    		currentActivity.Call<bool> ("moveTaskToBack", new object[]{true});
    	}
    }

	public static void DefaultOnSessionEnd(object data) {
		AppStarted = false;
	}
}
}
