/*
 * Shows a campaign popup over a blurred copy of the main camera's view, with a close button and a
 * "Button" entry that opens the blink rig campaign. Awake sets up the blur and OnDestroy disposes
 * of it. Start wires the buttons and the back action. Update keeps "Button" enabled only while the
 * blink rig promo reports itself available. Both closing and selecting go through onClose, which
 * hands m_success to the OnClosed callback.
 */
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;
using net;
using rpc;
using Engine;
using UI;

namespace world.ui {
    public class CampaignController : MonoBehaviour {

        /// <summary>
        /// The owning layer sets this right after adding the component, and onClose calls it
        /// directly, so it must be assigned before the popup can close.
        /// </summary>
        public LevelLayer.OnEvent OnClosed;

        private List<CommandRankSettings.RatingScore> m_ratingScores = null;
        private GameObject m_blurredBackBuffer = null;

        private UITexture m_characterTexture = null;

        private string m_failMessage = string.Empty;
        private bool m_success = false;
        private bool m_fail = false;

        private int m_sectionId = 1;
        private int m_chapterId = 1;
        private bool m_doneChallengeMessage = false;

        private GameObject m_sectionTitle;
        private GameObject m_chapterDescTitle;
        private GameObject m_chapterDescContent;

        /// <summary>
        /// The blur object is attached to Camera.main at Position 0 and lives exactly as long as
        /// this popup, because OnDestroy disposes of it.
        /// </summary>
        void Awake() {
            m_blurredBackBuffer = BlurredBackBufferDeferred.Create();
            BlurredBackBufferDeferred blurredBackBufferComp = m_blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>();
            blurredBackBufferComp.AddCamera(Camera.main);
            blurredBackBufferComp.Position = 0.0f;
        }

        void Start() {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            NGUIUtils.enableItemCamera(false, true);
            NGUIUtils.setClick(gameObject, "Button Close", onClose);
            m_doneChallengeMessage = false;
            NGUIUtils.setClick(gameObject, "Button", onCampaignSelected, true);

            UnityUtils.convertStrings(gameObject);

            // Routes the platform back action to onBack, so it closes this popup; onClose puts the
            // default handler back.
            Engine.ProcessManager.setOnBack(onBack);
            updateUI();
        }

        private void onBack(object data) {
            onClose();
        }

        /// <summary>
        /// Rechecks availability every frame, so the button follows promo changes while the popup
        /// stays open.
        /// </summary>
        void Update() {
            updateUI();
        }

        void OnDestroy() {
            NGUIUtils.enableItemCamera(false, false);
            BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
            m_blurredBackBuffer = null;
        }
      
        /// <summary>
        /// The back handler is reset before the object is destroyed, so a later back press doesn't
        /// reach this dead popup; the callback runs last, with m_success.
        /// </summary>
        void onClose() {
            ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
            Destroy(gameObject);
            OnClosed(m_success);
        }

        /// <summary>
        /// Creates the blink rig campaign controller first, then closes this popup through the same
        /// path as the close button.
        /// </summary>
        void onCampaignSelected () {
            BlinkRigCampaignController.Create();
            onClose();
        }

        private void updateUI() {
            NGUIUtils.setButtonEnable(gameObject, "Button", PromoData.blinkRig.Available());
        }
    }
}
