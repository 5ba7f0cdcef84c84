  /*
   * Shows a rate-the-game prompt. Create makes the prompt prefab, attaches the controller with a
   * result listener and an optional close callback, and records a tracking event. Awake hides the
   * HUD and blurs both the main and UI cameras. Start builds a RateGameHandler that shows only the
   * rating window, wires its buttons and takes over the back button. When a choice is made, the
   * handler restores the previous back handler and reports the result. The controller passes it to
   * its listener, restores the HUD, disposes the blur, runs the close callback and destroys the
   * popup one second later.
   */
  using System;
  using UnityEngine;

  using utils;
  using Engine;
  using UI;

  namespace world.ui
  {
    public class RateGameController : MonoBehaviour
  {
    public enum RatingResult
    {
      DontShowAgain,
      GiveFeedback,
      GoStoreRate,
      Later
    }
    public delegate void onRatingResult(RatingResult result);
    public onRatingResult onResult;

    private System.Action m_onPopupClosed;
    private RateGameHandler m_currentHandler;
    private GameObject m_blurredBackground;

    public static void Create(onRatingResult resultListener, System.Action onPopupClosed=null)
    {
      // create popup
      GameObject popup = NGUIUtils.Create ("UI/Game/ReviewPrompt", 1);
      RateGameController popController = popup.AddComponent<RateGameController> ();
      // The listener is added to the delegate rather than assigned, so a null listener just leaves
      // onResult empty.
      popController.onResult += resultListener;
      popController.m_onPopupClosed = onPopupClosed;

      Platform.FlareTracking.track_event ("rate_app_shown");
    }

    protected void Awake()
    {
      // hide UI
      NGUIUtils.HUD.SetActive(false);

      m_blurredBackground = BlurredBackBufferDeferred.Create();
      BlurredBackBufferDeferred BlurredBackbufferDeferred = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();

      BlurredBackbufferDeferred.AddCamera(Camera.main);
      BlurredBackbufferDeferred.AddCamera(NGUIUtils.UiCam);
    }

    // Use this for initialization
    protected void Start ()
    {
      RateGameHandler handler = new RateGameHandler();
      handler.Init(gameObject);
      // The handler is not stored in a field; the button and back delegates it registers keep it
      // reachable.
      handler.onResult += onHandlerCallback;
    }

    private void onBackButton(object data)
    {
      close();
    }

    private void onHandlerCallback(RatingResult result)
    {
      // relay result to listener
      if(onResult != null)
      {
        onResult(result);
      }
      // Closes after passing on the result, so listeners see the result before the HUD comes back.
      close ();
    }

    protected void close()
    {
      NGUIUtils.HUD.SetActive(true);

      // The null check and reset make a second close skip the dispose.
      if(m_blurredBackground != null)
      {
        BlurredBackBufferDeferred.Dispose(m_blurredBackground);
        m_blurredBackground = null;
      }

      if (m_onPopupClosed != null)
        m_onPopupClosed ();

      // The one-second delay keeps the object alive briefly after close.
      Destroy(gameObject, 1.0f);
    }
  }

  /// <summary>
  /// Drives the buttons of the prompt prefab and reports one RatingResult per popup.
  /// </summary>
  public class RateGameHandler
  {
    public delegate void onRatingResult(RateGameController.RatingResult result);
    public RateGameController.onRatingResult onResult;

    protected Transform m_enjoyPrompt;
    protected Transform m_dontEnjoyPrompt;
    protected Transform m_ratePromt;

    private ProcessManager.Callback m_onBackFurther;
    /// <summary>
    /// Set by the first answer; later clicks or back presses are ignored.
    /// </summary>
    private bool m_answered;

    public virtual void Init(GameObject popupGameObject)
    {
      m_enjoyPrompt = popupGameObject.getTransform("ModalWindow_01");
      m_dontEnjoyPrompt = popupGameObject.getTransform("ModalWindow_02");
      m_ratePromt = popupGameObject.getTransform("ModalWindow_03");

      // Of the three windows in the prefab, only the third, the rating window, is shown.
      m_enjoyPrompt.gameObject.SetActive(false);
      m_dontEnjoyPrompt.gameObject.SetActive(false);
      m_ratePromt.gameObject.SetActive(true);

      initPrefab();
    }

    private void initPrefab()
    {
      NGUIUtils.setLabel(m_ratePromt.gameObject, "Label Header", Localizer.lookup("notices", "rateGame_rateHeader"));
      NGUIUtils.setLabel(m_ratePromt.gameObject, "Label Body", Localizer.lookup("notices", "rateGame_rateBody"));
      // Each button maps to one result; the close button counts as Later.
      NGUIUtils.setClick(m_ratePromt.gameObject, "Button 1", delegate {onButton(RateGameController.RatingResult.DontShowAgain);});
      NGUIUtils.setClick(m_ratePromt.gameObject, "Button 2", delegate {onButton(RateGameController.RatingResult.GiveFeedback);});
      NGUIUtils.setClick(m_ratePromt.gameObject, "Button 3", delegate {onButton(RateGameController.RatingResult.GoStoreRate);});
      NGUIUtils.setClick(m_ratePromt.gameObject, "Button Close", delegate {onButton(RateGameController.RatingResult.Later);});

      Transform btn1 = m_ratePromt.gameObject.getTransform("Button 1");
      Transform btn2 = m_ratePromt.gameObject.getTransform("Button 2");
      Transform btn3 = m_ratePromt.gameObject.getTransform("Button 3");
      NGUIUtils.setLabel(btn1.gameObject, "Label", Localizer.lookup("notices", "rateGame_dontShowAgain"));
      NGUIUtils.setLabel(btn2.gameObject, "Label", Localizer.lookup("notices", "rateGame_goForum"));
      NGUIUtils.setLabel(btn3.gameObject, "Label", Localizer.lookup("notices", "rateGame_rate"));

      // Takes over the global back handler; onButton restores it when an answer is given.
      m_onBackFurther = ProcessManager.onBack;
      ProcessManager.onBack = onBackButton;
    }
    
    /// <summary>
    /// Back simulates a click on Close, so it goes through onButton and yields Later.
    /// </summary>
    private void onBackButton(object data)
    {
      UnityUtils.clickButton( m_ratePromt.gameObject, "Button Close");
    }

    protected void onButton(RateGameController.RatingResult result)
    {
      // Only the first answer restores the back handler and is reported; repeats return here.
      if (m_answered)
        return;
      m_answered = true;
      ProcessManager.onBack = m_onBackFurther;
      m_onBackFurther = null;
      if(onResult != null)
      {
        onResult(result);
      }
    }
  }
  }
