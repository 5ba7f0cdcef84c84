using System.Collections.Generic;
using Engine;
using loading;
using UI;
using UnityEngine;
using utils;
using Platform;
using rpc;
using rendering;

public class LoadingInstance : MonoBehaviour
{
#if UNITY_STANDALONE_OSX || UNITY_STANDALONE_WIN
	private const int TARGET_FPS = -1;
#else
	private const int TARGET_FPS = 60;
#endif


	private static Batch m_init;
	private static InitAssetBundles m_assetInit;
	private static Engine.LayerManager m_layerManager;

	private static bool m_initComplete = false;

	private void Awake()
	{
		utils.NGUIUtils.Awake();
	}

	private void Start()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = TARGET_FPS;

		m_initComplete = false;
		if (m_assetInit != null)
		{
			m_assetInit = null;
		}

		MemoryManager.init();
		m_layerManager = new Engine.LayerManager();

		NGUIUtils.AppInit();
		NGUIUtils.SceneInit();

		m_init = new Batch("init");

		m_init.onComplete = new Batch.OnReady(OnGameInitComplete);

		// Connection must be verified before loading local data.
		m_init.AddJob(new InitVerifyNetworkReachability());
		m_init.AddJob(new InitProcessManager());

		m_init.AddJob(new InitSDK(SdkInitComplete));

		m_init.AddJob(new InitServerList());
		m_init.AddJob(new InitClientPLog());
		m_init.AddJob(new InitManifest());
		m_init.AddJob(new InitAnnounce());
		m_init.AddJob(new InitConfig());
		m_init.AddJob(new InitLocalizer());
		m_init.AddJob(m_assetInit = new InitAssetBundles(TitleInstance.OnAssetLoadProgress));
		m_init.AddJob(new InitTemplates());
		m_init.AddJob(new InitQualitySettings());
		m_init.AddJob(new InitStaticCache());
		m_init.AddJob(new InitChannel());
		m_init.AddJob(new InitVideoRecording());
		m_init.AddJob(new InitCYTATEC());
		m_init.AddJob(new InitShop());
		m_init.AddJob(new InitInbox());
		m_init.AddJob(new InitNotifications());
		m_init.AddJob(new InitTextRegexSDK());
		m_init.AddJob(new InitUser());
		m_init.AddJob(new InitWaitForTitleScreen());
		m_init.Start();

		ProcessManager.setOnBack(onBackButton);
	}

	public static bool isInitComplete()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		return m_initComplete;
	}

	private void OnGameInitComplete(long initDurationMs)
	{
		m_init = null;
		m_assetInit = null;
		m_initComplete = true;
		utils.StatsManager.count("init_seconds", (int) initDurationMs / 1000);
	}

	private void OnLogoControllerComplete()
	{
		FullScreenFade.FadeOut("TitleScene", 0.4f, true);
	}

	private void SdkInitComplete()
	{
		gameObject.SendMessage("StartPlaySplash");
	}

	private void OnDestroy()
	{
		m_layerManager.dispose();
		m_layerManager = null;
		NGUIUtils.Dispose();
	}

	private void onBackButton(object data)
	{
		ProcessManager.DefaultOnBack(null);
	}


	public static void trackInit(object data)
	{
		if (!m_initComplete)
		{
			Dictionary<string, object> vars = new Dictionary<string, object>()
			{
				{ "seconds_elapsed", (int) m_init.elapsedTimeMilliseconds / 1000 },
				{ "bundles_loaded", 0},
			};

			if (m_assetInit != null)
			{
				vars["bundles_loaded"] = m_assetInit.bundlesLoaded;
				vars["bundles_total"] = m_assetInit.bundlesTotal;
			}

			if (SplashScreenController.getProgressPercent() > 0)
			{
				vars["progress_percent"] = SplashScreenController.getProgressPercent();
			}

			FlareTracking.track_event("init_progress", vars, true);
			ProcessManager.instance.addCallback(2f, trackInit, null);
		}
	}
}
