using UnityEngine;

namespace world.ui
{
	/// <summary>
	/// The tip line of the HUD: shows the localized tips ("tips:tip0", "tips:tip1" ...) one after
	/// the other, a new one every few seconds, until disposed.
	/// </summary>
	public class Tip
	{
		private const float SECONDS_PER_TIP = 8f;

		private UILabel m_label;
		private int m_count;
		private int m_index;
		private int m_callback = -1;

		public Tip(GameObject label)
		{
			m_label = label.GetComponent<UILabel>();
			if (m_label == null)
			{
				m_label = label.AddComponent<UILabel>();
			}
			while (Localizer.exists("tips", "tip" + m_count))
			{
				m_count++;
			}
			m_index = (m_count > 0) ? Random.Range(0, m_count) : 0;
			next(null);
		}

		public void dispose()
		{
			if (m_callback >= 0 && Engine.ProcessManager.instance != null)
			{
				Engine.ProcessManager.instance.removeCallback(m_callback);
			}
			m_callback = -1;
			m_label = null;
		}

		private void next(object data)
		{
			if (m_label == null)
			{
				return;
			}
			m_label.gameObject.SetActive(m_count > 0);
			if (m_count > 0)
			{
				m_label.text = Localizer.lookup("tips", "tip" + m_index);
				m_index = (m_index + 1) % m_count;
			}
			if (Engine.ProcessManager.instance != null)
			{
				m_callback = Engine.ProcessManager.instance.addCallback(SECONDS_PER_TIP, next);
			}
		}
	}
}
