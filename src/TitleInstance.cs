using UnityEngine;
using UI;

/// <summary>
/// The title scene's root behaviour. Its start completes InitWaitForTitleScreen (OnStart); it shows
/// the splash screen with the start-up progress and, once the start-up batch is complete and the
/// intro cinematic has run (or been skipped), asks LoadSceneInstance for the world.
/// </summary>
public class TitleInstance : MonoBehaviour
{
    public delegate void Callback();

    public static Callback OnStart = null;

    /// <summary>
    /// Seconds of intro cinematic still to run before the world is asked for.
    /// </summary>
    public static float CinematicTimeout = 0f;

    /// <summary>
    /// Seconds before a tap may skip the cinematic.
    /// </summary>
    public static float RemainUnSkipCinematicTime = 0f;

    private static TitleInstance s_instance = null;
    private static bool s_updateVersionHint = false;

    private SplashScreenController m_splash;
    private bool m_worldRequested = false;

    void Start()
    {
        s_instance = this;

        m_splash = GetComponent<SplashScreenController>();
        if (m_splash == null)
        {
            m_splash = SplashScreenController.create(title.ProgressBar.Progress, title.ProgressBar.SegmentLoading);
        }
        else
        {
            m_splash.progress = title.ProgressBar.Progress;
        }

        rendering.FullScreenFade.FadeIn(rendering.FullScreenFade.SCENE_FADE_TIME, true);

        if (s_updateVersionHint)
        {
            m_splash.ShowUpdateVersion();
        }
        if (OnStart != null)
        {
            Callback onStart = OnStart;
            OnStart = null;
            onStart();
        }
    }

    void Update()
    {
        if (m_worldRequested)
        {
            return;
        }

        RemainUnSkipCinematicTime -= Time.deltaTime;
        CinematicTimeout -= Time.deltaTime;
        if (RemainUnSkipCinematicTime <= 0 && Input.GetMouseButtonDown(0))
        {
            CinematicTimeout = 0;
        }

        if (LoadingInstance.isInitComplete() && CinematicTimeout <= 0)
        {
            m_worldRequested = true;
            m_splash.progress = 1f;
            LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.World);
        }
    }

    void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    /// <summary>
    /// A loading step or a download stream moved on: the splash shows the progress and what loads.
    /// </summary>
    public static void OnAssetLoadProgress(int streamIndex)
    {
        if (s_instance == null || s_instance.m_splash == null)
        {
            return;
        }
        s_instance.m_splash.progress = title.ProgressBar.Progress;
        if (title.ProgressBar.SegmentLoading != null)
        {
            s_instance.m_splash.message = title.ProgressBar.SegmentLoading;
        }
    }

    /// <summary>
    /// Shows (or hides) the login panel, where the player starts the game.
    /// </summary>
    public static void showLoadUI(bool show)
    {
        LoadUIController.Show(show);
    }

    /// <summary>
    /// The server list names a newer client: the splash asks the player to update.
    /// </summary>
    public static void ShowUpdateVersionHint()
    {
        // The server list arrives while the intros play: the title shows the hint when it starts.
        s_updateVersionHint = true;
        if (s_instance != null && s_instance.m_splash != null)
        {
            s_instance.m_splash.ShowUpdateVersion();
        }
    }

    /// <summary>
    /// The world has loaded: the start is over and the game has started.
    /// </summary>
    public static void complete()
    {
        LoadUIController.Show(false);
        title.ProgressBar.reset();
        CinematicTimeout = 0f;
        RemainUnSkipCinematicTime = 0f;
        Engine.ProcessManager.AppStarted = true;
    }
}
