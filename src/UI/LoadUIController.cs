using BrivoRix.Unity3d;
using Platform;
using UnityEngine;
using utils;

namespace UI {

    /// <summary>
    /// The login panel of the title screen: the start button, a spinner while the SDK logs in, and
    /// the SDK's notice badge. Pressing start (once logged in) lets InitChannel complete.
    /// </summary>
    public class LoadUIController : MonoBehaviour {

        private const string PREFAB = "UI/Game/LoadUI";

        /// <summary>
        /// The player has started the game.
        /// </summary>
        public static bool IsStart = false;

        /// <summary>
        /// 1 while the SDK has a notice for the player.
        /// </summary>
        public static int SdkNotify = 0;

        private static LoadUIController s_instance = null;

        private static bool s_loading = true;

        public static void Show(bool show) {
            if (show && s_instance == null) {
                GameObject gameObject = NGUIUtils.Create(PREFAB, 1);
                s_instance = gameObject.AddComponent<LoadUIController>();
                // The SDK's login is prompted as soon as the screen shows, as it is again after a
                // logout (SdkU3dManager.LogoutCallback); the start button shows once it is approved.
                if (!SdkU3dManager.IsLogin) {
                    ShowLoading(true);
                    SdkU3dManager.Login();
                }
            }
            else if (!show && s_instance != null) {
                Destroy(s_instance.gameObject);
                s_instance = null;
            }
        }

        /// <summary>
        /// While the SDK logs in, the spinner shows instead of the start button.
        /// </summary>
        public static void ShowLoading(bool loading) {
            s_loading = loading;
            if (s_instance != null) {
                s_instance.refresh();
            }
        }

        /// <summary>
        /// Starts the game without waiting for the start button.
        /// </summary>
        public static void SkipGameLogin() {
            startGame();
        }

        void Awake() {
            NGUIUtils.setClick(gameObject, "Button Start", onStartClicked);
            refresh();
        }

        void Update() {
            UnityUtils.getTransform(gameObject, "Notify").gameObject.SetActive(SdkNotify != 0);
        }

        void OnDestroy() {
            if (s_instance == this) {
                s_instance = null;
            }
        }

        private void refresh() {
            UnityUtils.getTransform(gameObject, "Spinner").gameObject.SetActive(s_loading);
            UnityUtils.getTransform(gameObject, "Button Start").gameObject.SetActive(!s_loading);
        }

        private static void onStartClicked() {
            // Not logged in yet (or logged out): the SDK's login comes first.
            if (!SdkU3dManager.IsLogin) {
                ShowLoading(true);
                SdkU3dManager.Login();
                return;
            }
            startGame();
        }

        private static void startGame() {
            if (IsStart) {
                return;
            }
            IsStart = true;
            ChannelManager.isUserStart = true;
            ChannelManager.onLoginComplete();
        }
    }
}
