using daltezo.chat;

namespace ChatSystem
{
	/// <summary>
	/// Ties the chat to the player's alliance while the base is shown: an alliance change moves the
	/// chat to the new alliance's room, and replays are shared into that room.
	/// </summary>
	public static class AllianceChatAdapter
	{
		private static bool s_initialized = false;

		// reconnect: move the chat to the current alliance's room now, not only on the next change.
		public static void Init(bool reconnect)
		{
			if (!s_initialized)
			{
				s_initialized = true;
				world.alliance.Alliance.onAllianceChanged += onAllianceChanged;
			}
			if (reconnect) onAllianceChanged();
		}

		public static void Dispose()
		{
			if (!s_initialized) return;
			s_initialized = false;
			world.alliance.Alliance.onAllianceChanged -= onAllianceChanged;
		}

		private static void onAllianceChanged()
		{
			world.alliance.Alliance alliance = world.alliance.Alliance.PlayerAlliance;
			string allianceId = alliance != null && alliance.Info != null ? alliance.Info.Id : null;
			ChatConfig config = ChatController.Instance.ChatConfig;
			if (string.Equals(config.AllianceId, allianceId)) return;
			config.AllianceId = allianceId;
			ChatController.Instance.Reconnect();
		}

		/// <summary>
		/// Posts the player's text with the replay in the alliance room; nothing without one, or
		/// while the player may not speak.
		/// </summary>
		public static void OnShareReplay(string metaData, string text)
		{
			ChatRoom room = ChatController.Instance.GetRoom(EChatRoom.ALLIANCE);
			if (room == null || ChatController.Instance.IsChatBanned()) return;

			DosHumanReadableChatMessage message = new DosHumanReadableChatMessage();
			message.UpdateValues(false);
			message.HumanReadableMessage = text;
			message.ReplayMetaData = metaData;
			ChatController.Instance.ChatMessageManager.SendMessage(
				Newtonsoft.Json.JsonConvert.SerializeObject(message), room.RoomJid, room.RoomName);
		}
	}
}
