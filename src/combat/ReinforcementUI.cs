using UnityEngine;
using utils;
using world;

namespace combat
{
	/// <summary>
	/// The reinforcements of the combat HUD: the count of the player's mechs that can still be
	/// sent in. Hidden until the fight starts and while the abilities are hidden.
	/// </summary>
	public class ReinforcementUI
	{
		private Transform m_root;
		private bool m_started = false;

		public ReinforcementUI(Transform root)
		{
			m_root = root;
			m_root.gameObject.SetActive(false);
		}

		public void init()
		{
			m_started = CombatState.Mode != CombatState.EMode.Replay;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int count = player.MechData.getAvailableMechs(false).Count;
			NGUIUtils.setLabel(m_root.gameObject, "Label Count", count.ToString());
			m_root.gameObject.SetActive(m_started && count > 0);
		}

		public void active(bool on)
		{
			m_root.gameObject.SetActive(on && m_started);
		}

		public void dispose()
		{
			m_root = null;
		}
	}
}
