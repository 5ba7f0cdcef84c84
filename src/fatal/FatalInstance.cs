/*
 * Shows a blocking error screen with one recovery action. The static Create records the message,
 * header, footer, action type and stats context, ends the current session, then loads the Fatal
 * scene. The component in that scene reads the same statics in Start to fill its labels and the
 * action button. An optional ButtonStatus callback, kept only for Restart and Retry, is polled
 * every frame to enable the button or show a waiting spinner. ButtonAction then restarts, opens
 * the store page, or does nothing for a ban.
 */
using Platform;
using UI;
using UnityEngine;
using MiniJSON;
using System;
using Engine;
using utils;

namespace fatal
{
    public class FatalInstance : MonoBehaviour
    {
        public enum EType
        {
            Restart,
            Retry,
            Update,
            Banned
        };

        public delegate bool ButtonStatus();
        static string m_header;
        
        static string m_footer;

        static string m_message;

        private static FatalInstance.EType m_type = FatalInstance.EType.Restart;

        static ButtonStatus m_buttonStatus;

        static string m_buttonLabel;

        static UIButton m_buttonWidget;
        static GameObject m_button;
        static GameObject m_spinner;

        private static string m_statsContext;
        /// <summary>
        /// Set when the screen starts and cleared only before a restart, so Create calls made while
        /// the screen is up are ignored.
        /// </summary>
        private static bool m_active = false;

        public static void Create(string message, string statsContext, string header = null, string footer = null, EType type = (EType.Restart), ButtonStatus buttonStatus = null)
        {
            if (m_active) return;
            Logger.Crash("FatalInstance.Create: " + message);
            m_message = message;
            m_header = header;
            m_footer = footer;
            m_type = type;
            m_statsContext = statsContext;
            if ((type == EType.Restart || type == EType.Retry) && buttonStatus != null)
            {
                m_buttonStatus = buttonStatus;
            }
            else
            {
                m_buttonStatus = null;
            }

            // A registered session-end handler runs once with null before it is replaced by the
            // default.
            if (ProcessManager.onSessionEnd != null)
            {
                ProcessManager.onSessionEnd(null);
            }
            ProcessManager.onSessionEnd = ProcessManager.DefaultOnSessionEnd;

            // Everything the scene needs travels through the statics, since loading a level
            // replaces the current scene.
            Application.LoadLevel("Fatal");                
        }

        void Awake()
        {
            NGUIUtils.Awake();
        }

        void Start()
        {
            m_active = true;
            NGUIUtils.SceneInit();
            GameObject root = GameObject.Find("UI Root");

            NGUIUtils.setLabel(root, "Label Body", m_message);
            // Header precedence: the caller's header, then localized ui:errorHeader, otherwise the
            // scene's own header text stays.
            if (!string.IsNullOrEmpty(m_header))
            {
                NGUIUtils.setLabel(root, "Label Header", m_header);
            }
            else if (Localizer.exists("ui", "errorHeader"))
            {
                NGUIUtils.setLabel(root, "Label Header", Localizer.lookup("ui", "errorHeader"));
            }

            // These contexts hide the footer even when footer text was given; otherwise it shows
            // the caller's text or the localized default, and stays as the scene has it when
            // neither exists.
            if (m_statsContext == "session_invalidated" || m_statsContext == "upgrade_required" || m_statsContext == "user_banned" || m_statsContext == "maintenance_mode")
            {
                UnityUtils.getTransform(root, "Label Footer").gameObject.SetActive(false);
            }
            else if (!string.IsNullOrEmpty(m_footer))
            {
                UnityUtils.getTransform(root, "Label Footer").gameObject.SetActive(true);
                NGUIUtils.setLabel(root, "Label Footer", m_footer);
            }
            else if (Localizer.exists("ui", "fatal_footer"))
            {
                UnityUtils.getTransform(root, "Label Footer").gameObject.SetActive(true);
                NGUIUtils.setLabel(root, "Label Footer", Localizer.lookup("ui", "fatal_footer"));
            } 

            m_button = GameObject.Find("Button Action");
            m_buttonWidget = NGUIUtils.getWidget<UIButton>(GameObject.Find("Error"), "Button Action");
            m_spinner = GameObject.Find("Spinner");
            m_spinner.SetActive(false);
            NGUIUtils.setClick(root, "Button Action", ButtonAction);

            // A ban sets the support label but hides the button, and ButtonAction does nothing for
            // that type.
            if (m_type == FatalInstance.EType.Banned)
            {
                NGUIUtils.setLabel(m_button, "Label", Localizer.lookup("ui", "settingsSupportButtonLabel"));
                m_button.gameObject.SetActive(false);
            }
            else
            {
                // The label starts as the enum name: for Retry the code tries ui:retry, then
                // internal:fatalRetry, and keeps the plain word Retry if neither exists.
                m_buttonLabel = m_type.ToString();

                if (Localizer.exists("ui", m_buttonLabel.ToLower()))
                {
                    m_buttonLabel = Localizer.lookup("ui", m_buttonLabel.ToLower());
                }
                else if (Localizer.exists("internal", "fatal" + m_buttonLabel))
                {
                    m_buttonLabel = Localizer.lookup("internal", "fatal" + m_buttonLabel);
                }

                NGUIUtils.setLabel(m_button, "Label", m_buttonLabel);
            }
            //stop tutorial if we get a fatal
            settings.Tutorial.Restart();
            // The context reported here is the one Create stored.
            StatsManager.fatal(m_statsContext);
        }

        void Update()
        {
            // Runs only when Create kept a callback; the button stays disabled with the spinner
            // showing until the callback returns true.
            if (m_buttonStatus != null)
            {
                bool ready = m_buttonStatus();
                m_spinner.SetActive(!ready);
                m_buttonWidget.isEnabled = ready;

                string buttonText = m_buttonLabel;

                if (!ready)
                {
                    buttonText = "Waiting...";
                    if (Localizer.exists("ui", "fatalWaiting"))
                    {
                        buttonText = Localizer.lookup("ui", "fatalWaiting");
                    }
                    else if (Localizer.exists("internal", "fatalWaiting"))
                    {
                        buttonText = Localizer.lookup("internal", "fatalWaiting");
                    }
                }

                utils.NGUIUtils.setLabel(m_button, "Label", buttonText);
            }
        }

        public static void ButtonAction()
        {
            m_spinner.SetActive(false);
            // Clearing the callback stops Update from overriding the button state after the press.
            m_buttonStatus = null;
            m_buttonWidget.isEnabled = true;
            m_statsContext = null;

            if (m_type == FatalInstance.EType.Restart || m_type == FatalInstance.EType.Retry)
            {                
                // Resetting m_active before restarting lets a later failure open a new fatal
                // screen.
                m_active = false;
                utils.Restart.Perform();
            }
            else if (m_type == FatalInstance.EType.Update)
            {
                Application.OpenURL(Global.APP_STORE_URL);
            }
            else if (m_type == FatalInstance.EType.Banned)
            {
            }
        }
    }
}
