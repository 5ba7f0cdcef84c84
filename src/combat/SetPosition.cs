using UnityEngine;
using Engine;

namespace combat
{
	// Puts a unit at a position at once (a blink), logged.
	public class SetPosition : Event
	{
		private int m_id;
		private Vector3 m_position;

		public SetPosition(int id, Vector3 position)
		{
			m_id = id;
			m_position = position;
		}

		public override void execute()
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(m_id);
			if (entry != null)
			{
				entry.transform.position = m_position;
				Debug.Log("[combat] " + entry.obj.name + " set at " + m_position);
			}
		}
	}
}
