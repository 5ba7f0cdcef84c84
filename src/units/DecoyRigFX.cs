using UnityEngine;

namespace units
{
	/// <summary>
	/// The decoy rig's look: it scales up when placed and, once Killed is set, shrinks away;
	/// update answers true when that is over.
	/// </summary>
	public class DecoyRigFX
	{
		private const float FADE_TIME = 0.5f;

		public bool Killed;

		private GameObject m_obj;
		private Vector3 m_scale;
		private float m_time;

		public DecoyRigFX(GameObject obj, bool killed)
		{
			m_obj = obj;
			Killed = killed;
			m_scale = obj.transform.localScale;
			m_time = 0.0f;
		}

		public bool update(float time)
		{
			if (m_obj == null)
			{
				return true;
			}
			if (Killed)
			{
				m_time -= time;
			}
			else if (m_time < FADE_TIME)
			{
				m_time += time;
			}
			float percent = Mathf.Clamp01(m_time / FADE_TIME);
			m_obj.transform.localScale = m_scale * percent;
			return Killed && m_time <= 0.0f;
		}
	}
}
