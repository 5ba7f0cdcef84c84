using System;

namespace daltezo.chat
{
	// The chat's trace: every line the XMPP link sends or reads, and what the client makes of it,
	// goes to the log ("[chat] ...") and to the listener of OnChatLog (a debug console). Lines come
	// from the link's thread too, so a listener must not touch the scene.
	public static class ChatLogger
	{
		public delegate void OnChatLogDelegate(object _msg);

		public static OnChatLogDelegate OnChatLog;

		public static void Log(object msg)
		{
			UnityEngine.Debug.Log("[chat] " + msg);
			OnChatLogDelegate log = OnChatLog;
			if (log != null) log(msg);
		}
	}
}
