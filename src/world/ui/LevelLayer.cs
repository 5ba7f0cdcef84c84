/*
 * Holds the level choose popup as a layer: it dampens music on construction, adds a
 * LevelChooseController to the LevelChoose prefab on init, and on close removes itself, undampens
 * music and passes the success flag on.
 */
using UnityEngine;
using Engine;

namespace world.ui {
	public class LevelLayer : Layer {
		public delegate void OnEvent(bool success);
	
		private OnEvent m_onComplete;
	
		public LevelLayer(OnEvent onComplete) {
			m_onComplete = onComplete;
            Engine.audio.AudioManager.Instance.dampenMusic(true);
		}
	
		public override void init() {
			base.init();
			GameObject obj = utils.NGUIUtils.Create("UI/Level/LevelChoose", 1);
			LevelChooseController controller = obj.AddComponent<LevelChooseController>();
			controller.OnClosed = onPopupClosed;
		}

		void onPopupClosed(bool success) {
	        LayerManager.Current.removeLayer(this);
	        Engine.audio.AudioManager.Instance.undampenMusic();
	        m_onComplete(success);
		}
	}
}
