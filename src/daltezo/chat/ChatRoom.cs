using System.Collections.Generic;

namespace daltezo.chat
{
	/// <summary>
	/// A chat room: a multi-user room of the chat service (global, alliance) or the private talk
	/// with one player. Keeps its messages in the order they came, oldest first.
	/// </summary>
	public class ChatRoom
	{
		private readonly List<SimpleChatMessage> m_messages = new List<SimpleChatMessage>();

		public ChatRoom(string roomName, string roomJid, EChatRoom roomType)
		{
			RoomName = roomName;
			RoomJid = roomJid;
			RoomType = roomType;
		}

		public string RoomName { get; private set; }
		public string RoomJid { get; private set; }
		public EChatRoom RoomType { get; private set; }

		// Set once the service confirms the player is in the room.
		public bool Joined { get; internal set; }

		public List<SimpleChatMessage> GetMessages()
		{
			return m_messages;
		}

		public void SetAllRead()
		{
			foreach (SimpleChatMessage m in m_messages) m.Read = true;
		}

		internal bool Has(string id)
		{
			foreach (SimpleChatMessage m in m_messages) if (m.Id == id) return true;
			return false;
		}

		internal void Add(SimpleChatMessage message)
		{
			m_messages.Add(message);
		}
	}
}
