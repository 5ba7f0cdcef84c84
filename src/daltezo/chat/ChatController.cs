using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace daltezo.chat
{
	// The game's chat client. Chat runs over XMPP: Connect logs in with ChatConfig (the user id as
	// the handle, the session token as the password) and joins the rooms of the game on the
	// service's multi-user chat: the global room and the room of the player's alliance. The link
	// reads on its own thread; what it reads is queued and handled on the main thread, in the Update
	// of a small behaviour that Connect makes, so every delegate below fires on the main thread.
	public class ChatController
	{
		public const string MUC_SUBDOMAIN = "conference.";
		private const int HISTORY_STANZAS = 50;
		private const int RETRY_SECONDS = 15;

		private static ChatController s_instance = null;

		private ChatConfig m_chatConfig = new ChatConfig();
		private DateTime m_bannedUntil = DateTime.MinValue;

		private XmppConnection m_connection;
		private EServiceState m_serviceState = EServiceState.CLOSED;
		private readonly Queue<Action> m_fromLink = new Queue<Action>();
		private readonly Dictionary<string, ChatRoom> m_rooms = new Dictionary<string, ChatRoom>();
		private readonly ChatMessageManager m_messageManager;
		private ChatControllerPump m_pump;
		private DateTime m_retryAt = DateTime.MaxValue;

		// A room was joined or left.
		public OnRoomStateDelegate OnRoomStateDelegate;
		// The ban changed: the chat input shows its prompt again (null: the default prompt).
		public Action<string> onChatBanned;

		private ChatController()
		{
			m_messageManager = new ChatMessageManager(this);
		}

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

		public ChatMessageManager ChatMessageManager
		{
			get { return m_messageManager; }
		}

		// The player's full JID while connected.
		public string Jid { get; private set; }

		// seconds: how long the player may not speak from now on; 0 lifts a ban.
		public void SetChatBanned(int seconds)
		{
			m_bannedUntil = seconds > 0 ? DateTime.UtcNow.AddSeconds(seconds) : DateTime.MinValue;
			if (onChatBanned != null) onChatBanned(null);
		}

		public bool IsChatBanned()
		{
			return DateTime.UtcNow < m_bannedUntil;
		}

		// The global room, or the alliance room while the player has an alliance; null otherwise.
		public ChatRoom GetRoom(EChatRoom type)
		{
			foreach (ChatRoom room in m_rooms.Values)
				if (room.RoomType == type) return room;
			return null;
		}

		internal ChatRoom GetRoomByJid(string jid)
		{
			ChatRoom room;
			return jid != null && m_rooms.TryGetValue(jid, out room) ? room : null;
		}

		// Logs in with the current ChatConfig, unless already connected or connecting.
		public void Connect()
		{
			if (m_serviceState == EServiceState.CONNECTING || m_serviceState == EServiceState.CONNECTED) return;
			if (string.IsNullOrEmpty(m_chatConfig.XmppDomain) || string.IsNullOrEmpty(m_chatConfig.UserHandle))
			{
				ChatLogger.Log("no chat service in the session: chat stays closed");
				return;
			}

			if (m_pump == null)
			{
				GameObject go = new GameObject("ChatController");
				UnityEngine.Object.DontDestroyOnLoad(go);
				m_pump = go.AddComponent<ChatControllerPump>();
			}

			setupRooms();
			setServiceState(EServiceState.CONNECTING);

			XmppConnection connection = new XmppConnection(m_chatConfig);
			connection.OnOnline = jid => post(() => onOnline(connection, jid));
			connection.OnStanza = stanza => post(() => onStanza(connection, stanza));
			connection.OnClosed = reason => post(() => onClosed(connection, reason));
			m_connection = connection;
			connection.Open();
		}

		// Logs in again with the current ChatConfig (after a rename or an alliance change).
		public void Reconnect()
		{
			Disconnect();
			Connect();
		}

		public void Disconnect()
		{
			XmppConnection connection = m_connection;
			m_connection = null;
			Jid = null;
			if (connection != null) connection.Close();
			foreach (ChatRoom room in m_rooms.Values) room.Joined = false;
			m_retryAt = DateTime.MaxValue;
			setServiceState(EServiceState.CLOSED);
		}

		// Main thread: hands on what the link read, and logs in again a while after the link broke.
		public void Update()
		{
			if (m_serviceState == EServiceState.UNAVAILABLE && DateTime.UtcNow >= m_retryAt)
			{
				m_retryAt = DateTime.MaxValue;
				Connect();
			}
			while (true)
			{
				Action next;
				lock (m_fromLink)
				{
					if (m_fromLink.Count == 0) return;
					next = m_fromLink.Dequeue();
				}
				try
				{
					next();
				}
				catch (Exception e)
				{
					Debug.LogError("[Chat] " + e);
				}
			}
		}

		// Sends body to a room (groupchat) or a player (chat); returns the message id, null when not
		// connected.
		internal string SendChat(string to, string body, bool groupchat)
		{
			XmppConnection connection = m_connection;
			if (connection == null || m_serviceState != EServiceState.CONNECTED) return null;
			string id = connection.NextId() + Guid.NewGuid().ToString("N").Substring(0, 8);
			try
			{
				connection.Send("<message to='" + XmppConnection.Escape(to) + "' type='" + (groupchat ? "groupchat" : "chat") +
				                "' id='" + id + "'><body>" + XmppConnection.Escape(body) + "</body></message>");
			}
			catch (Exception e)
			{
				ChatLogger.Log("send failed: " + e.Message);
				return null;
			}
			return id;
		}

		private void post(Action action)
		{
			lock (m_fromLink)
			{
				m_fromLink.Enqueue(action);
			}
		}

		private void setServiceState(EServiceState state)
		{
			m_serviceState = state;
			ChatLogger.Log("service " + state);
		}

		// The rooms of this config: the global room always, the alliance room with an alliance.
		// Rooms of the last config that are no longer wanted go with their messages.
		private void setupRooms()
		{
			string service = MUC_SUBDOMAIN + m_chatConfig.XmppDomain;
			string prefix = string.IsNullOrEmpty(m_chatConfig.ChatServiceName) ? "" : m_chatConfig.ChatServiceName + "_";
			Dictionary<string, EChatRoom> wanted = new Dictionary<string, EChatRoom>();
			wanted[prefix + "global"] = EChatRoom.GLOBAL;
			if (!string.IsNullOrEmpty(m_chatConfig.AllianceId))
				wanted[prefix + "alliance_" + m_chatConfig.AllianceId.ToLowerInvariant()] = EChatRoom.ALLIANCE;

			foreach (ChatRoom room in new List<ChatRoom>(m_rooms.Values))
			{
				if (room.RoomType == EChatRoom.PRIVATE || wanted.ContainsKey(room.RoomName)) continue;
				m_rooms.Remove(room.RoomJid);
				m_messageManager.Clear(room.RoomName);
			}
			foreach (KeyValuePair<string, EChatRoom> w in wanted)
			{
				string jid = w.Key + "@" + service;
				if (!m_rooms.ContainsKey(jid)) m_rooms[jid] = new ChatRoom(w.Key, jid, w.Value);
			}
		}

		private string nick
		{
			get { return m_chatConfig.UserHandle; }
		}

		private void onOnline(XmppConnection connection, string jid)
		{
			if (connection != m_connection) return;
			Jid = jid;
			setServiceState(EServiceState.CONNECTED);
			foreach (ChatRoom room in m_rooms.Values)
			{
				if (room.RoomType == EChatRoom.PRIVATE) continue;
				connection.Send("<presence to='" + XmppConnection.Escape(room.RoomJid + "/" + nick) + "'><x xmlns='" + XmppConnection.NS_MUC +
				                "'><history maxstanzas='" + HISTORY_STANZAS + "'/></x></presence>");
			}
		}

		private void onClosed(XmppConnection connection, string reason)
		{
			if (connection != m_connection) return;
			m_connection = null;
			Jid = null;
			foreach (ChatRoom room in m_rooms.Values) room.Joined = false;
			ChatLogger.Log("link closed: " + reason);
			setServiceState(EServiceState.UNAVAILABLE);
			m_retryAt = DateTime.UtcNow.AddSeconds(RETRY_SECONDS);
		}

		private void onStanza(XmppConnection connection, XmlElement stanza)
		{
			if (connection != m_connection) return;
			string from = stanza.GetAttribute("from");
			string type = stanza.GetAttribute("type");
			switch (stanza.LocalName)
			{
				case "presence": onPresence(from, type, stanza); break;
				case "message": onMessage(from, type, stanza); break;
				case "iq":
					// Nothing is served: every request gets the standard refusal.
					if (type == "get" || type == "set")
						connection.Send("<iq type='error' to='" + XmppConnection.Escape(from) + "' id='" + XmppConnection.Escape(stanza.GetAttribute("id")) +
						                "'><error type='cancel'><service-unavailable xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>");
					break;
			}
		}

		private void onPresence(string from, string type, XmlElement stanza)
		{
			ChatRoom room = GetRoomByJid(bare(from));
			if (room == null) return;
			bool self = resource(from) == nick || hasStatus(stanza, "110");
			if (!self) return;
			if (type == "error")
			{
				ChatLogger.Log("could not join " + room.RoomJid + ": " + stanza.InnerXml);
				room.Joined = false;
			}
			else
			{
				room.Joined = type != "unavailable";
				// The player made the room: it opens at once with the service's defaults (an
				// instant room, XEP-0045 10.1.2).
				if (room.Joined && hasStatus(stanza, "201") && m_connection != null)
					m_connection.Send("<iq type='set' to='" + XmppConnection.Escape(room.RoomJid) + "' id='" + m_connection.NextId() + "'><query xmlns='" +
					                  XmppConnection.NS_MUC + "#owner'><x xmlns='jabber:x:data' type='submit'/></query></iq>");
			}
			if (OnRoomStateDelegate != null) OnRoomStateDelegate(room);
		}

		private void onMessage(string from, string type, XmlElement stanza)
		{
			XmlNode body = child(stanza, "body");
			if (type == "error" || body == null) return;

			string roomJid = bare(from);
			ChatRoom room = GetRoomByJid(roomJid);
			bool own;
			if (type == "groupchat")
			{
				if (room == null) return;
				own = resource(from) == nick;
			}
			else
			{
				if (room == null)
				{
					room = new ChatRoom(roomJid, roomJid, EChatRoom.PRIVATE);
					m_rooms[roomJid] = room;
				}
				own = false;
			}

			string id = stanza.GetAttribute("id");
			if (string.IsNullOrEmpty(id))
			{
				XmlElement stanzaId = child(stanza, "stanza-id") as XmlElement;
				id = stanzaId != null ? stanzaId.GetAttribute("id") : Guid.NewGuid().ToString("N");
			}

			long unixTs = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			XmlElement delay = child(stanza, "delay") as XmlElement;
			DateTimeOffset stamp;
			if (delay != null && DateTimeOffset.TryParse(delay.GetAttribute("stamp"), System.Globalization.CultureInfo.InvariantCulture,
			                                             System.Globalization.DateTimeStyles.AssumeUniversal, out stamp))
				unixTs = stamp.ToUnixTimeSeconds();

			m_messageManager.Received(room, id, from, body.InnerText, unixTs, own);
		}

		private static XmlNode child(XmlElement e, string localName)
		{
			foreach (XmlNode n in e.ChildNodes)
				if (n.LocalName == localName) return n;
			return null;
		}

		private static bool hasStatus(XmlElement presence, string code)
		{
			foreach (XmlNode x in presence.ChildNodes)
			{
				if (x.LocalName != "x" || x.NamespaceURI != XmppConnection.NS_MUC_USER) continue;
				foreach (XmlNode s in x.ChildNodes)
					if (s.LocalName == "status" && ((XmlElement)s).GetAttribute("code") == code) return true;
			}
			return false;
		}

		private static string bare(string jid)
		{
			int slash = jid.IndexOf('/');
			return slash < 0 ? jid : jid.Substring(0, slash);
		}

		private static string resource(string jid)
		{
			int slash = jid.IndexOf('/');
			return slash < 0 ? null : jid.Substring(slash + 1);
		}
	}

	// Drains the chat link's queue on the main thread, every frame.
	public class ChatControllerPump : MonoBehaviour
	{
		void Update()
		{
			ChatController.Instance.Update();
		}
	}
}
