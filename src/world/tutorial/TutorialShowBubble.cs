using Engine;
using UnityEngine;
using utils;

namespace world.tutorial
{
	// Holds the battle while a hint bubble is open: the HUD hides (unless the hint belongs to the
	// started combat) until the player taps the hint window, or at once for auto-shown hints.
	public class TutorialShowBubble : Layer
	{
		private const string WINDOW = "TutorialBubble";

		private bool m_combatStarted;
		private bool m_autoShow;
		private GameObject m_window;

		public TutorialShowBubble(bool combatStarted, bool autoShow)
		{
			m_combatStarted = combatStarted;
			m_autoShow = autoShow;
		}

		public override void init()
		{
			if (!m_combatStarted)
			{
				NGUIUtils.HUD.SetActive(false);
			}
			m_window = UnityUtils.getTransform(NGUIUtils.Windows, WINDOW).gameObject;
			m_window.SetActive(true);
			NGUIUtils.setClick(m_window, close, true);
		}

		public override void update(float time)
		{
			if (m_autoShow && m_combatStarted)
			{
				close();
			}
		}

		public override void deinit()
		{
			NGUIUtils.setClick(m_window, null, true);
			m_window.SetActive(false);
			NGUIUtils.HUD.SetActive(true);
		}

		private void close()
		{
			LayerManager.Current.removeLayer(this);
		}
	}
}
