using UnityEngine;
using Engine;

namespace combat
{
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
			}
		}
	}
}
