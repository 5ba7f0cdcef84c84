/*
 * Wraps the rank upgrade popup as a layer: it dampens music while the popup is up, and when the
 * popup closes it removes itself, restores the music and passes the result to the caller.
 */
using UnityEngine;
using Engine;

namespace world.ui {
	public class UpgradeRankLayer : Layer {
		private LevelLayer.OnEvent m_onComplete;

		public UpgradeRankLayer(LevelLayer.OnEvent onComplete) {
			m_onComplete = onComplete;
			// Dampened when the layer is built, not in init; only onPopupClosed undoes it.
			Engine.audio.AudioManager.Instance.dampenMusic(true);
		}

		public override void init() {
			base.init();
			GameObject obj = utils.NGUIUtils.Create("UI/Game/UpgradeRank", 1);
			UpgradeRankController controller = obj.AddComponent<UpgradeRankController>();
			controller.OnClosed = onPopupClosed;
		}

		void onPopupClosed(bool success) {
			LayerManager.Current.removeLayer(this);
			Engine.audio.AudioManager.Instance.undampenMusic();
			m_onComplete(success);
		}
	}
}
