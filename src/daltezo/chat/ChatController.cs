using System;
using UnityEngine;

namespace daltezo.chat
{
	// The game's chat client. Chat runs over XMPP; the connection itself (login with ChatConfig, the
	// alliance rooms) is a later job, so for now this keeps the configuration and the chat ban and
	// reports that the chat is not connected.
	public class ChatController
	{
		private static ChatController s_instance = null;

		private ChatConfig m_chatConfig = new ChatConfig();
		private DateTime m_bannedUntil = DateTime.MinValue;

		public static ChatController Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new ChatController();
				}
				return s_instance;
			}
		}

		public ChatConfig ChatConfig
		{
			get { return m_chatConfig; }
			set { m_chatConfig = value ?? new ChatConfig(); }
		}

		// seconds: how long the player may not speak from now on; 0 lifts a ban.
		public void SetChatBanned(int seconds)
		{
			m_bannedUntil = seconds > 0 ? DateTime.UtcNow.AddSeconds(seconds) : DateTime.MinValue;
		}

		public bool IsChatBanned()
		{
			return DateTime.UtcNow < m_bannedUntil;
		}

		// Logs in again with the current ChatConfig (after a rename or an alliance change). There is
		// no XMPP connection yet (a later job), so this only says so.
		public void Reconnect()
		{
			Debug.Log("[Chat] not connected yet: the XMPP client is not written; config user " + m_chatConfig.UserHandle + "@" + m_chatConfig.XmppDomain);
		}
	}
}
