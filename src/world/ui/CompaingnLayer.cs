/*
 * Holds the campaign popup as a layer: it dampens music on construction, instantiates the
 * Campaigns prefab with a CampaignController on init, and on close removes itself, undampens music
 * and passes the success flag on.
 */
using UnityEngine;
using utils;
using Engine;
using settings;

namespace world.ui {
	public class BlinkRigCampaingnLayer : Layer {
		public delegate void OnEvent(bool success);

		private OnEvent m_onComplete;

		public BlinkRigCampaingnLayer(OnEvent onComplete) {
			m_onComplete = onComplete;
            Engine.audio.AudioManager.Instance.dampenMusic(true);
		}

		public override void init() {
			base.init();
            GameObject obj = NGUIUtils.Create("UI/Campaign/Campaigns", 1);
			CampaignController controller = obj.AddComponent<CampaignController>();
			controller.OnClosed = onPopupClosed;
		}

		void onPopupClosed(bool success) {
            LayerManager.Current.removeLayer(this);
            Engine.audio.AudioManager.Instance.undampenMusic();
            m_onComplete(success);
		}

	}
}
