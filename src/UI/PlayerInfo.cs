namespace UI
{
	// Who a player card is about: what an inbox row or a chat line knows of the player.
	public class PlayerInfo
	{
		public int PlayerId;
		public string PlayerName;
		public string AllianceId;
		public int CommandRank;
	}
}
