using UnityEngine;
using Engine;

namespace world.ui {
	/// <summary>
	/// The layer of the Blink rig offer (BlinkRigCampaignController) opened from the HUD's
	/// campaign button.
	/// </summary>
	public class BlinkRigCampaingnLayer : Layer {
		private LevelLayer.OnEvent m_onComplete;

		public BlinkRigCampaingnLayer(LevelLayer.OnEvent onComplete) {
			m_onComplete = onComplete;
			Engine.audio.AudioManager.Instance.dampenMusic(true);
		}

		public override void init() {
			base.init();
			GameObject obj = utils.NGUIUtils.Create("UI/Game/BlinkRigCampaignPopup", 1);
			BlinkRigCampaignController controller = obj.AddComponent<BlinkRigCampaignController>();
			controller.OnClosed = onPopupClosed;
		}

		void onPopupClosed(bool success) {
			LayerManager.Current.removeLayer(this);
			Engine.audio.AudioManager.Instance.undampenMusic();
			m_onComplete(success);
		}
	}
}
