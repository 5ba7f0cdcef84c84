using UnityEngine;
using utils;
using world.ui.mechbay;

namespace units.states.structure
{
	/// <summary>
	/// The mech bay structure at home: tapping it opens the hangar screen with the player's mechs.
	/// </summary>
	public class HangarState : Engine.State
	{
		private const string HANGAR_WINDOW = "ui:Prefabs/MechBay/MechBay";

		public HangarState(string success, string failure)
			: base(success, failure)
		{
		}

		public override void click()
		{
			openHangar();
		}

		// Opens the mech bay screen unless it is already open.
		public static void openHangar()
		{
			if (MechBayController.Instance != null)
			{
				return;
			}
			GameObject window = NGUIUtils.Create(HANGAR_WINDOW);
			if (window != null && window.GetComponent<MechBayController>() == null)
			{
				window.AddComponent<MechBayController>();
			}
		}
	}
}
