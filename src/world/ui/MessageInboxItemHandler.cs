/*
 * Shows a plain message row with a Delete button. The constructor builds the text and an optional
 * header from the "data" dictionary, or appends "data" as text when it is not a dictionary. It
 * also records the server time once, so the age shown is measured against construction time.
 * Deleting removes the transaction locally, from the social notifications and on the server, then
 * raises OnMessageDeleted. Subclasses can change the text, header, topic, labels and buttons
 * through the virtual members.
 */
using System;
using System.Collections.Generic;

using Engine;
using utils;
using settings;

using UI;

namespace world.ui
{
	public class MessageInboxItemHandler : InboxItemHandler
	{
		public delegate void onCallback(MessageInboxItemHandler handler);
		/// <summary>
		/// Raised after a deletion, and may stay null.
		/// </summary>
		public onCallback OnMessageDeleted;
		
		private SocialNotifs m_socialNotifs;
		
		/// <summary>
		/// m_timestamp is "stamp" as an int, and m_intimestamp is the server time at construction;
		/// addTime shows their difference.
		/// </summary>
		int m_timestamp;
		long m_intimestamp;

		protected string m_header;

		public MessageInboxItemHandler(object messageData, SocialNotifs socialNotifs)
			: base(messageData)
		{
			m_socialNotifs = socialNotifs;

			Dictionary<string, object> objData = (Dictionary<string, object>)messageData;

			string sender = getSenderName(objData);
			if (objData["data"] is Dictionary<string, object>)
			{
				Dictionary<string, object> itemData = objData["data"] as Dictionary<string, object>;
				m_message = getMessage(itemData, sender);
				m_header = getHeader(itemData);

				// A colon after the first character marks a localization key, so the header is
				// looked up; plain text is kept as is.
				if (m_header != null && m_header.IndexOf(':') > 0)
				{
					m_header = Localizer.lookup(m_header);
				}
			}
			else
			{
				// m_message starts null here, and appending to null yields just the text.
				m_message += objData["data"].ToString();
			}
			
			m_timestamp = SettingsReader.getPossibleInt(objData, "stamp");
			m_intimestamp = utils.TimeUtils.getServerTime();
		}

		virtual protected string getMessage(Dictionary<string, object> data, string sender)
		{
			string message = data["message"].ToString();

			// Text with a colon after its first character is localized. Otherwise the sender is
			// prefixed, so sender "S" and text "hi" give "S:hi".
			if (message.IndexOf(':') > 0)
			{
				message = Localizer.lookup(message);
			}
			else if (sender != null)
			{
				message = sender + ":" + message;
			}

			return message;
		}

		virtual protected string getHeader(Dictionary<string, object> data)
		{
			return SettingsReader.getPossibleString(data, "header");
		}

		virtual protected string localize(string text, Dictionary<string, object> objData)
		{
			return Localizer.lookup(text);
		}

		public override void updateData(UnityEngine.Transform container)
		{
			// A null row is ignored and nothing is bound.
			if (container == null)
			{
				return;
			}

			base.updateData(container);

			showChildsByTopic(InboxTopic);

			initText(m_timestamp);
			initButtons();
		}

		/// <summary>
		/// Subclasses override this to show another rung through the same flow.
		/// </summary>
		virtual protected InboxTopic InboxTopic { get { return ui.InboxTopic.Message; } }

		virtual protected void initText(int timestamp)
		{
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label PlayerName", m_message);
			addTime(timestamp);
		}

		protected void addTime(int timestamp)
		{
			// Example: server time 5000 at construction and stamp 4400 pass 600 to
			// TimeUtils.format.
			long diff = m_intimestamp - timestamp;
			string time = utils.TimeUtils.format(diff);

			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Time", time);
		}

		/// <summary>
		/// Hides buttons 1 to 3 and turns Button04 into Delete.
		/// </summary>
		virtual protected void initButtons()
		{
			m_button01.gameObject.SetActive(false);
			m_button02.gameObject.SetActive(false);
			m_button03.gameObject.SetActive(false);

			if (m_activeTransform == null)
			{
				Logger.Crash("null m_activeTransform");
				return;
			}

			NGUIUtils.setClick(m_activeTransform.gameObject, "Button04", onDelete);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Button04", Localizer.lookup("ui", "inbox_delete"));
		}

		protected void onDelete()
		{
			deleteMessage();
		}

		/// <summary>
		/// Local removal happens before the server call and the callback, so listeners see the
		/// transaction already gone.
		/// </summary>
		protected void deleteMessage()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.Transactions.delete(TransactionId);
			m_socialNotifs.remove(new List<int> { TransactionId });

			rpc.Transaction.destroy(TransactionId);

			if (OnMessageDeleted != null)
			{
				OnMessageDeleted(this);
			}
		}
	}
}
