using UnityEngine;

namespace world.repair
{
	/// <summary>
	/// A damaged base structure a repair drone flies to; completing it makes the structure pristine
	/// again and tells the world it changed and the object that it was repaired.
	/// </summary>
	public class RepairingStructure
	{
		private GameObject m_obj;
		private int m_id;
		private Vector3 m_position;

		public RepairingStructure(GameObject obj)
		{
			m_obj = obj;
			m_id = obj.GetInstanceID();
			m_position = obj.transform.position;
		}

		public int Id
		{
			get { return m_id; }
		}

		public Vector3 Position
		{
			get { return m_position; }
		}

		// purchased: finished at once for a price rather than by a drone.
		public void Complete(bool purchased)
		{
			if (m_obj != null)
			{
				utils.UnityUtils.setMode(m_obj, "Pristine");
			}
			if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnObjectRepair != null)
			{
				WorldDispatcher.instance.OnObjectRepair(m_id);
			}
			WorldDispatcher.worldUpdated();
		}
	}
}
