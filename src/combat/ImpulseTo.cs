using UnityEngine;
using Engine;

namespace combat
{
	// Pushes a unit by a force for one AI step and turns it to a facing; an identity facing leaves
	// the rotation as it is (CombatUtils.getFacing answers identity when no turn is needed).
	public class ImpulseTo : Event
	{
		private int m_id;
		private Vector3 m_force;
		private Quaternion m_facing;

		public ImpulseTo(int id, Vector3 force, Quaternion facing)
		{
			m_id = id;
			m_force = force;
			m_facing = facing;
		}

		public override void execute()
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(m_id);
			if (entry == null)
			{
				return;
			}
			float time = world.AIProcess.TimeDelta;
			Vector3 pos = entry.transform.position + m_force * time;
			pos.y = entry.transform.position.y;
			entry.transform.position = pos;
			if (m_facing != Quaternion.identity)
			{
				entry.transform.rotation = m_facing;
			}
		}
	}
}
