/*
 * Loading-screen UI with a forward-only progress bar, a message label and an optional on-screen
 * log. Progress, log text and the log label are held in static fields, so log and
 * getProgressPercent work without an instance. OnDestroy resets that state.
 */
using UnityEngine;
using utils;

namespace UI {

    public class SplashScreenController : MonoBehaviour {

        private static UILabel s_label;

        private static bool s_started = false;

        private static bool s_showLog = false;

        private static string s_text = string.Empty;

        private static float s_progress = 0;

        public static bool ACTIVE = false;

        /// <summary>
        /// Marks the splash active, instantiates its prefab, then applies the starting progress and
        /// message; init runs first, so a higher progress left from earlier cannot reject the
        /// initial value.
        /// </summary>
        public static SplashScreenController create(float initalProgress = 0, string initalMessage = null) {
            ACTIVE = true;
            GameObject gameObject = NGUIUtils.Create("UI/Game/SplashScreen", 1);
            SplashScreenController splashScreenController = gameObject.AddComponent<SplashScreenController>();
            splashScreenController.init();
            splashScreenController.progress = initalProgress;
            splashScreenController.message = initalMessage;
            return splashScreenController;
        }

        public void init() {
            s_progress = 0.0f;
            // OnDestroy nulls the text, which stops log from collecting; a new instance restores
            // it here.
            if (s_text == null) {
                s_text = string.Empty;
            }
        }

        public float progress {
            set {
                // Lower values are ignored, so the bar never moves back; at 1 or above the bar is
                // hidden.
                if (value >= s_progress) {
                    UISlider progressBar = NGUIUtils.getWidget<UISlider>(gameObject, "ProgressBar");
                    progressBar.gameObject.SetActive(value < 1);
                    progressBar.value = s_progress = value;
                }
            }
        }

        public static int getProgressPercent() {
            // Truncates, so 0.456 gives 45.
            return (int)(s_progress * 100);
        }

        public string message {
            set {
                NGUIUtils.setLabel(gameObject, "Label Message", value);
            }
        }
        public bool showLog {
            get { return s_showLog; }
            set {
                // Each set rebinds the label and refreshes it, which shows any text logged while
                // the terminal was hidden.
                UnityUtils.getTransform(gameObject, "Terminal").gameObject.SetActive(value);
                s_label = NGUIUtils.getWidget<UILabel>(gameObject, "Label");
                s_label.text = s_text;
                s_showLog = value;
            }
        }
        public void showBackground() {
        }

        public static void log(string text, bool crash = false, bool exception = false) {
            if (s_text != null) {
                // Crash lines are wrapped in a red NGUI colour tag and exceptions in a gold one;
                // "[-]" closes the tag.
                if (crash) {
                    s_text = s_text + "[FF0000]" + text + "[-]\n";
                }
                else if (exception) {
                    s_text = s_text + "[FFD700]" + text + "[-]\n";
                }
                else {
                    s_text = s_text + text + "\n";
                }
                // The label is updated live only while the log is shown; otherwise the text waits
                // for the next showLog set.
                if (s_showLog) {
                    s_label.text = s_text;
                }
            }
        }

        void Start() {
            s_started = true;
            // Hides the terminal at start and binds s_label.
            showLog = false;
        }

        void Update() {
        }

        public void ShowUpdateVersion() {
            UnityUtils.getTransform(gameObject, "UpdateVersion").gameObject.SetActive(true);
            NGUIUtils.setClick(gameObject, "Button", utils.ServerListManager.UpdateVersion);
        }

        public void ShowNetTypeHint() {
            GameObject NetTypeHint = UnityUtils.getTransform(gameObject, "NetTypeHint").gameObject;
            NetTypeHint.SetActive(true);
            // OK hides the hint and continues with ConfigManager's mobile-data download; Quit
            // exits the application.
            NGUIUtils.setClick(gameObject, "Button OK", () =>
            {
                NetTypeHint.SetActive(false);
                ConfigManager.MobiledataDownloadConfig();
            });
            NGUIUtils.setClick(gameObject, "Button Quit", () =>
            {
                Application.Quit();
            });
        }

        void OnDestroy() {
            s_progress = 0.0f;
            s_label = null;
            s_text = null;
            ACTIVE = false;
        }
    }
}
