using UnityEngine;
using settings;
using utils;

namespace world.ui.bubble
{
	/// <summary>
	/// A hint bubble over a point of the scene: the hint's text ("bubbles:bubble<Id>"), kept over
	/// the point, closed by a tap.
	/// </summary>
	public class Bubble
	{
		private const string PREFAB = "UI/Game/Bubble";

		private Vector3 m_target;
		private GameObject m_window;

		public Bubble(Vector3 target, BubbleTemplate template)
		{
			m_target = target;
			m_window = NGUIUtils.Create(PREFAB, 2);
			NGUIUtils.setLabel(m_window, "Label", Localizer.lookup("bubbles", "bubble" + template.Id));
			NGUIUtils.setClick(m_window, close, true);
			place();
			if (BubbleManager.Instance != null)
			{
				BubbleManager.Instance.add(this);
			}
		}

		public void update(float time)
		{
			place();
		}

		public void close()
		{
			if (m_window != null)
			{
				Object.Destroy(m_window);
				m_window = null;
			}
			if (BubbleManager.Instance != null)
			{
				BubbleManager.Instance.remove(this);
			}
		}

		// Over the target point.
		private void place()
		{
			if (m_window != null)
			{
				m_window.transform.position = m_target;
			}
		}
	}
}
