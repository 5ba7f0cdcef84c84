namespace daltezo.chat
{
	// What the chat needs to log in to the XMPP service: the game user id as the handle, the session
	// token as the password, and where the service is (a BOSH URI, or a host name and port). The
	// session payload fills it at login.
	public class ChatConfig
	{
		public string UserHandle;
		public string Password;
		public string UserName;
		public string ChatServiceName;
		public string XmppResource;
		public string XmppDomain;
		public string XmppBoshUri;
		public string XmppHostname;
		public int XmppPort = 5222;
		// The player's alliance: its room is joined beside the global one.
		public string AllianceId;
	}
}
