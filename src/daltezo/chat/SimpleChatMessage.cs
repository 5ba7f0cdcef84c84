namespace daltezo.chat
{
	/// <summary>
	/// One message of a room as the room keeps it: its id (the key of the full message in
	/// ChatMessageManager), who sent it, when, and whether the player sent it and has read it.
	/// </summary>
	public class SimpleChatMessage
	{
		public string Id;
		public string From;
		public long UnixTs;
		public bool OwnMessage;
		public bool Read;
	}
}
