using System;
using System.Collections.Generic;

namespace ChatSystem
{
	/// <summary>
	/// A player's chat text, optionally a reply to another player (ReplyTo with the substitutions of
	/// the reply line) or the share of a replay (ReplayMetaData).
	/// </summary>
	public class DosHumanReadableChatMessage : DosChatMessage
	{
		public string HumanReadableMessage;
		public Dictionary<string, string> ReplySubs;
		public long? ReplyTo;
		public string ReplayMetaData;
		public bool Global;

		/// <summary>
		/// Fills the sender's part from the player as he is now, with a fresh id and time: called
		/// before each send, as one instance is reused.
		/// </summary>
		public void UpdateValues(bool global)
		{
			Global = global;
			DuplicateId = Guid.NewGuid().ToString("N");
			UnixTs = Now();
			SenderId = net.CYTATEC.instance.getUserId();
			SenderName = net.CYTATEC.instance.getUserName();
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
			SenderCommandRank = player != null ? player.CommandRank : 0;
			world.alliance.Alliance alliance = world.alliance.Alliance.PlayerAlliance;
			SenderAllianceName = alliance != null && alliance.Info != null ? alliance.Info.Name : null;
			SenderAllianceInsignia = alliance != null && alliance.Info != null ? alliance.Info.Insignia : null;
			ReplayMetaData = null;
		}
	}
}
