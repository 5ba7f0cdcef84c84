/*
 * Destroys a Unity object when executed; clearing the field makes any later execute do nothing.
 */
using UnityEngine;

namespace combat
{
	public class DestroyObject : Event
	{
		private GameObject m_obj;

		public DestroyObject(GameObject obj)
		{
			m_obj = obj;
		}

		public override void execute()
		{
			if (m_obj != null)
			{
				Object.Destroy(m_obj);
				m_obj = null;
			}
		}
	}
}
