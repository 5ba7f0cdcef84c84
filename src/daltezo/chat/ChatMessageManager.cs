using System.Collections.Generic;
using ChatSystem;

namespace daltezo.chat
{
	/// <summary>
	/// The messages of every room, by room name and message id, and the sending of new ones.
	/// OnMessageInRoom fires on the main thread for each room that got a message.
	/// </summary>
	public class ChatMessageManager
	{
		private readonly ChatController m_controller;
		private readonly Dictionary<string, Dictionary<string, DosChatMessage>> m_messages = new Dictionary<string, Dictionary<string, DosChatMessage>>();

		public OnMessagesDelegate OnMessageInRoom;

		internal ChatMessageManager(ChatController controller)
		{
			m_controller = controller;
		}

		public DosChatMessage GetMessage(string id, string roomName)
		{
			Dictionary<string, DosChatMessage> room;
			DosChatMessage message;
			if (id == null || roomName == null || !m_messages.TryGetValue(roomName, out room)) return null;
			return room.TryGetValue(id, out message) ? message : null;
		}

		/// <summary>
		/// Sends json (a DosChatMessage) to the room roomJid: a room of the service gets it as a
		/// group message and echoes it back; a private talk keeps its own copy at once. A player's
		/// text that the text filter refuses (utils.TextRegexManager, by the room's channel) is not sent.
		/// </summary>
		public void SendMessage(string json, string roomJid, string roomName)
		{
			ChatRoom room = m_controller.GetRoomByJid(roomJid);
			DosHumanReadableChatMessage text = DosChatMessage.Parse(json) as DosHumanReadableChatMessage;
			string channel = room != null && room.RoomType == EChatRoom.ALLIANCE ? "alliance" : "global";
			if (text != null && !string.IsNullOrEmpty(text.HumanReadableMessage) && !utils.TextRegexManager.wordPass(channel, text.HumanReadableMessage))
			{
				ChatLogger.Log("not sent to " + roomName + ": the text filter refused \"" + text.HumanReadableMessage + "\"");
				return;
			}
			string id = m_controller.SendChat(roomJid, json, room == null || room.RoomType != EChatRoom.PRIVATE);
			if (id != null && room != null && room.RoomType == EChatRoom.PRIVATE)
			{
				Received(room, id, m_controller.Jid, json, DosChatMessage.Now(), true);
			}
		}

		internal void Received(ChatRoom room, string id, string from, string body, long unixTs, bool own)
		{
			if (room.Has(id)) return;
			DosChatMessage message = DosChatMessage.Parse(body);
			if (string.IsNullOrEmpty(message.DuplicateId)) message.DuplicateId = id;
			if (message.UnixTs == 0) message.UnixTs = unixTs;

			Dictionary<string, DosChatMessage> messages;
			if (!m_messages.TryGetValue(room.RoomName, out messages))
			{
				messages = new Dictionary<string, DosChatMessage>();
				m_messages[room.RoomName] = messages;
			}
			messages[id] = message;
			room.Add(new SimpleChatMessage { Id = id, From = from, UnixTs = message.UnixTs, OwnMessage = own });

			if (OnMessageInRoom != null) OnMessageInRoom(room);
		}

		internal void Clear(string roomName)
		{
			m_messages.Remove(roomName);
		}
	}
}
