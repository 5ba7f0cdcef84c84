using System.Collections.Generic;
using Engine;

namespace combat
{
	// The player's mechs that move as one group: each battle step drops the members that are
	// gone from the battle.
	public class GroupControl
	{
		public static GroupControl instance = null;

		private List<int> m_members = new List<int>();

		public static void Init()
		{
			instance = new GroupControl();
		}

		public static void Dispose()
		{
			instance = null;
		}

		public void update(float time)
		{
			m_members.Clear();
			foreach (UnityEngine.GameObject mech in ObjectManager.instance.PlayerMechs)
			{
				if (!ObjectManager.instance.destroyed(mech.GetInstanceID()))
				{
					m_members.Add(mech.GetInstanceID());
				}
			}
		}
	}
}
