using UnityEngine;

namespace world.ui
{
	/// <summary>
	/// Base of the full-screen social screens (inbox, alliance, leaderboards): a player card opened
	/// from the screen closes with it.
	/// </summary>
	public class AllianceRootController : MonoBehaviour
	{
		protected virtual void Start()
		{
			UI.PlayerCardController.close();
		}

		protected virtual void OnDestroy()
		{
		}

		// Closing: called by the screen before it is destroyed.
		protected virtual void dispose()
		{
			UI.PlayerCardController.close();
		}
	}
}
