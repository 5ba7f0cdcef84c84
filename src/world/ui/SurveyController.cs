/*
 * Shows a survey invitation using the review-prompt prefab. Create attaches the controller with a
 * fixed static listener. SurveyHandler shows only the first window, wires the go, no-thanks and
 * close buttons and takes over the back button. On a choice the handler restores the previous back
 * handler and reports the result. The controller passes it to the listener, then restores the HUD,
 * disposes the blur, detaches Create from the store-closed event and destroys the popup. The
 * listener opens a web view for GoToSurvey, reports completion and sets SurveyDone for NoThanks,
 * and does nothing for Close.
 */
using System;
using UnityEngine;

using utils;
using Engine;
using UI;

namespace world.ui
{
    public class SurveyController : MonoBehaviour
    {
        public enum SurveyResult
        {
            GoToSurvey,
            NoThanks,
            Close
        }

        public const int SurveyLevel = 5;
        /// <summary>
        /// Static, so it is shared by every popup; in this code it is set only when the player
        /// picks NoThanks.
        /// </summary>
        public static bool SurveyDone = false;
        private const string SurveyUrl = "https://survey.example/htmlmobile/unisdk_ma52_gongcewenjuan/paper.html";

        public delegate void onSurveyResult(SurveyResult result);
        public onSurveyResult onResult;

        private System.Action m_onPopupClosed;
        private RateGameHandler m_currentHandler;
        private GameObject m_blurredBackground;

        /// <summary>
        /// Handles every result from every popup made by Create; Close falls through to the default
        /// case and changes nothing.
        /// </summary>
        static private void resultListener(SurveyResult result)
        {
            switch (result)
            {
                case SurveyResult.GoToSurvey:
                    // The user id is appended as a "uid" query parameter to the fixed survey
                    // address.
                    string url = SurveyUrl + "?uid=" + net.CYTATEC.instance.getUserId();

                    BrivoRix.Unity3d.SdkU3d.ntOpenWebView(url);
                    break;
                case SurveyResult.NoThanks:
                    // Declining is reported as survey completion and marks the survey as done for
                    // this run.
                    BrivoRix.Unity3d.SdkU3dManager.SurveyComplete(String.Empty, 1);
                    SurveyDone = true;
                    break;
                default:
                    break;
            }

        }

        public static void Create()
        {
            // create popup
            GameObject popup = NGUIUtils.Create("UI/Game/ReviewPrompt", 1);
            SurveyController popController = popup.AddComponent<SurveyController>();
            // Every popup gets this static listener; m_onPopupClosed stays null because Create
            // takes no close callback.
            popController.onResult += resultListener;

            Platform.FlareTracking.track_event("rate_app_shown");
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
        protected void Start()
        {
            // The handler is not stored; the click and back delegates it registers keep it
            // reachable.
            SurveyHandler handler = new SurveyHandler();
            handler.Init(gameObject);
            handler.onResult += onHandlerCallback;
        }

        private void onBackButton(object data)
        {
            close();
        }

        private void onHandlerCallback(SurveyResult result)
        {
            // relay result to listener
            if (onResult != null)
            {
                onResult(result);
            }
            // The result is passed on first, so the web view or the completion report happens
            // before the popup is torn down.
            close();
        }

        protected void close()
        {
            NGUIUtils.HUD.SetActive(true);

            if (m_blurredBackground != null)
            {
                BlurredBackBufferDeferred.Dispose(m_blurredBackground);
                m_blurredBackground = null;
            }

            if (m_onPopupClosed != null)
                m_onPopupClosed();

            // Detaches Create from the store-closed event; removing a handler that was never added
            // is a no-op in C#.
            UIDispatcher.Instance.OnStoreClosed -= Create;

            // Unlike the rate prompt, the popup is destroyed without a delay, at the end of this
            // frame.
            Destroy(gameObject);
        }
    }

    public class SurveyHandler
    {
        public delegate void onRatingResult(SurveyController.SurveyResult result);
        public SurveyController.onSurveyResult onResult;

        protected Transform m_surveyPrompt;
        private ProcessManager.Callback m_onBackFurther;

        public virtual void Init(GameObject popupGameObject)
        {
            // The prefab has three windows; only the first is used for the survey.
            m_surveyPrompt = popupGameObject.getTransform("ModalWindow_01");

            m_surveyPrompt.gameObject.SetActive(true);
            popupGameObject.getTransform("ModalWindow_02").gameObject.SetActive(false);
            popupGameObject.getTransform("ModalWindow_03").gameObject.SetActive(false);

            initPrefab();
        }

        private void initPrefab()
        {
            NGUIUtils.setLabel(m_surveyPrompt.gameObject, "Label Body", Localizer.lookup("notices", "intro_survey"));
            // The survey text is forced to left alignment regardless of the prefab setting.
            m_surveyPrompt.gameObject.getTransform("Label Body").gameObject.GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;

            NGUIUtils.setClick(m_surveyPrompt.gameObject, "Button 1", delegate { onButton(SurveyController.SurveyResult.GoToSurvey); });
            NGUIUtils.setClick(m_surveyPrompt.gameObject, "Button 2", delegate { onButton(SurveyController.SurveyResult.NoThanks); });
            // The close button maps to the Close result, which the listener ignores.
            NGUIUtils.setClick(m_surveyPrompt.gameObject, "Button Close", delegate { onButton(SurveyController.SurveyResult.Close); });

            Transform btn1 = m_surveyPrompt.gameObject.getTransform("Button 1");
            Transform btn2 = m_surveyPrompt.gameObject.getTransform("Button 2");
            NGUIUtils.setLabel(btn1.gameObject, "Label", Localizer.lookup("notices", "goto_survey"));
            NGUIUtils.setLabel(btn2.gameObject, "Label", Localizer.lookup("notices", "no_thanks"));

            // Saves the current back handler so onButton can restore it.
            m_onBackFurther = ProcessManager.onBack;
            ProcessManager.onBack = onBackButton;
        }

        private void onBackButton(object data)
        {
            // Back simulates a click on Close, giving the Close result through onButton.
            UnityUtils.clickButton(m_surveyPrompt.gameObject, "Button Close");
        }

        protected void onButton(SurveyController.SurveyResult result)
        {
            // The previous back handler is restored before the result is reported, so it is back
            // in place before the controller closes the popup.
            ProcessManager.onBack = m_onBackFurther;
            m_onBackFurther = null;
            if (onResult != null)
            {
                onResult(result);
            }
        }
    }
}
