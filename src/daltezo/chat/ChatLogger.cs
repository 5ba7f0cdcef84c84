using System;

namespace daltezo.chat
{
	// The chat's trace: every line the XMPP link sends or reads, and what the client makes of it.
	// A listener (a debug console) takes OnChatLog; with none, nothing is kept. Lines come from the
	// link's thread too, so a listener must not touch the scene.
	public static class ChatLogger
	{
		public delegate void OnChatLogDelegate(object _msg);

		public static OnChatLogDelegate OnChatLog;

		public static void Log(object msg)
		{
			OnChatLogDelegate log = OnChatLog;
			if (log != null) log(msg);
		}
	}
}
