using UnityEngine;

namespace zonewar
{
	/// <summary>
	/// The combo meter that zone-war battles show in the combat HUD.
	/// </summary>
	public class ZoneWarCombatUI
	{
		private GameObject m_comboMeter;

		public ZoneWarCombatUI()
		{
			m_comboMeter = GameObject.Find("ComboMeter");
			m_comboMeter.SetActive(true);
		}

		public void dispose()
		{
			m_comboMeter = null;
		}
	}
}
