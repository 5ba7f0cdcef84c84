using System;
using System.Collections.Generic;
using UnityEngine;
using daltezo.chat;
using utils;

namespace ChatSystem
{
	/// <summary>
	/// One line of a chat list: a room message and its body, shown on whichever pooled row the
	/// list hands it (updateContent). Tapping the sender of another player's line opens his card,
	/// from which he can be answered; a shared replay gets a button that plays it.
	/// </summary>
	public class ChatEntry
	{
		private SimpleChatMessage m_simpleMessage;
		private DosChatMessage m_message;
		private bool m_isAlliance;
		private GameObject m_row;

		public ChatEntry(SimpleChatMessage simpleMessage, DosChatMessage message, bool isAlliance)
		{
			m_simpleMessage = simpleMessage;
			m_message = message;
			m_isAlliance = isAlliance;
		}

		public string Id
		{
			get { return m_message.DuplicateId; }
		}

		// Seconds since 1970: when the sender sent it, or when the room got it.
		public long UnixTs
		{
			get { return m_message.UnixTs != 0 ? m_message.UnixTs : m_simpleMessage.UnixTs; }
		}

		public void updateContent(GameObject row)
		{
			m_row = row;
			string time = DateTimeOffset.FromUnixTimeSeconds(UnixTs).ToLocalTime().ToString("HH:mm");
			NGUIUtils.setLabel(row, "Label Time", time);

			AllianceSystemMessage system = m_message as AllianceSystemMessage;
			DosHumanReadableChatMessage text = m_message as DosHumanReadableChatMessage;
			Transform replay = UnityUtils.getTransform(row, "Button Replay");
			replay.gameObject.SetActive(text != null && !string.IsNullOrEmpty(text.ReplayMetaData));

			if (system != null)
			{
				NGUIUtils.setLabel(row, "Label Name", "");
				NGUIUtils.setLabel(row, "Label Message", Localizer.lookup("ui", system.MessageLocaKey, system.MessageSubs));
				NGUIUtils.setClick(row, "Label Name", null);
				return;
			}

			// The alliance tag goes with the name only in the global room: in the alliance room
			// everybody shares it.
			string name = text.SenderName ?? "";
			if (!m_isAlliance && !string.IsNullOrEmpty(text.SenderAllianceName))
				name = "[" + text.SenderAllianceName + "] " + name;
			NGUIUtils.setLabel(row, "Label Name", name, m_simpleMessage.OwnMessage ? new Color(1f, 0.92f, 0.016f) : Color.white);

			string body = text.HumanReadableMessage ?? "";
			if (text.ReplySubs != null && text.ReplySubs.ContainsKey("name"))
				body = "@" + text.ReplySubs["name"] + " " + body;
			NGUIUtils.setLabel(row, "Label Message", body);

			NGUIUtils.setClick(row, "Label Name", m_simpleMessage.OwnMessage ? (EventDelegate.Callback)null : onSenderClicked);
			NGUIUtils.setClick(row, "Button Replay", onReplayClicked);
		}

		private void onSenderClicked()
		{
			DosHumanReadableChatMessage text = m_message as DosHumanReadableChatMessage;
			if (m_row == null || text == null) return;
			var player = new UI.PlayerInfo
			{
				PlayerId = text.SenderId,
				PlayerName = text.SenderName,
				CommandRank = text.SenderCommandRank,
			};
			UI.PlayerCardController.Create(m_row, player, UI.PlayerCardController.AnchorPosition.Center, UI.PlayerCardController.ArrowPosition.Left);
		}

		private void onReplayClicked()
		{
			DosHumanReadableChatMessage text = m_message as DosHumanReadableChatMessage;
			if (text == null || string.IsNullOrEmpty(text.ReplayMetaData)) return;
			world.WorldDispatcher.leaveWorld();
			combat.replay.Replay.play(text.ReplayMetaData, text.SenderId, "chat");
		}

		public void destroy()
		{
			m_row = null;
			m_simpleMessage = null;
			m_message = null;
		}
	}
}
