using System.Collections.Generic;

namespace world
{
	/// <summary>
	/// The player of this device at home: besides the loaded state, it takes what the server's
	/// inbox and replies bring.
	/// </summary>
	public class HomePlayer : Player
	{
		public HomePlayer() : base()
		{
		}

		// Called when an inbox is read for the location. The inbox's rewards are claimed through
		// their own handlers, which update the player; nothing else of it is kept here.
		protected virtual void updateFromInbox(UserSerialization.ELocation location)
		{
		}

		// The player record of a user read: the blink rig state it holds, and the mechs with the rig,
		// replace ours.
		public void updateBlinkRigFromServer(object playerData)
		{
			Dictionary<string, object> data = playerData as Dictionary<string, object>;
			if (data != null && data.ContainsKey("blink_rig_unlocked"))
			{
				BlinkRigUnlocked = System.Convert.ToBoolean(data["blink_rig_unlocked"]);
			}
			if (data != null && data.ContainsKey("mechs"))
			{
				MechData.load(data["mechs"]);
			}
		}
	}
}
