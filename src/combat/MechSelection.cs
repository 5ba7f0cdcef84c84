using UnityEngine;

namespace combat
{
	/// <summary>
	/// The row of the player's mechs in the combat HUD ("Mechs"); shown with the abilities.
	/// </summary>
	public class MechSelection
	{
		private GameObject m_root;

		public MechSelection()
		{
			m_root = GameObject.Find("Mechs");
		}

		public void active(bool on)
		{
			if (m_root != null)
			{
				m_root.SetActive(on);
			}
		}

		public void dispose()
		{
			m_root = null;
		}
	}
}
