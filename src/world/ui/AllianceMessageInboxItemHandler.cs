/*
 * Base handler for alliance inbox messages. The constructor reads the alliance id, insignia and
 * command rank from the "data" dictionary, and the sender's name and id from the message. Header
 * and body text come from Alliance when it provides them, and from the base class otherwise.
 * updateData adds the alliance badge and makes the whole row open the sender's player card;
 * initButtons here offers only delete, and subclasses override it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using net;
using settings;
using utils;
using world;

namespace world.ui
{
	public class AllianceMessageInboxItemHandler : MessageInboxItemHandler
	{
		/// <summary>
		/// Null unless "data" carries "allianceid"; while it is null or empty, onClick does
		/// nothing.
		/// </summary>
		protected string m_allianceid;
		protected int m_commandRank;
		protected string m_playerName;
		protected int m_playerId;
		/// <summary>
		/// Null unless "data" carries "insignia"; it decides whether a badge is drawn.
		/// </summary>
		private string m_insignia;
		
		public AllianceMessageInboxItemHandler(/*Json.*/System.Object messageData, UI.SocialNotifs socialNotifs):base(messageData, socialNotifs)
		{
			var message = (Dictionary<string,/*Json.*/System.Object>)messageData;
			if (message["data"] is Dictionary<string, /*Json.*/System.Object>)
			{
				var data = (Dictionary<string, /*Json.*/System.Object>)message["data"];
				if (data.ContainsKey ("allianceid")) {
					m_allianceid = data ["allianceid"].ToString ();
				}
				if (data.ContainsKey ("insignia")) {
					m_insignia = data ["insignia"].ToString ();
				}
				m_commandRank = SettingsReader.getPossibleInt (data, "cr");
			}
			m_playerName = getSenderName (message);
			m_playerId = getSenderId (message);
			
		}
		
		/// <summary>
		/// The player card opens only when the alliance id and sender name are non-empty and the
		/// sender id is positive.
		/// </summary>
		private void onClick()
		{
			if (!string.IsNullOrEmpty(m_allianceid) && !string.IsNullOrEmpty (m_playerName) && m_playerId > 0)
			{
				showPlayerCard();
			}
		}
		
		private void showPlayerCard()
		{
			// The card is anchored to the "Label PlayerName" label, which must exist under the
			// active row or this line throws.
			var hiddenSource = utils.UnityUtils.getTransform(m_activeTransform.gameObject, "Label PlayerName").gameObject;

			UI.PlayerInfo pinfo = new UI.PlayerInfo () {
				AllianceId = m_allianceid,
				CommandRank = m_commandRank,
				PlayerName = m_playerName,
				PlayerId = m_playerId
			};
			
			UI.PlayerCardController.Create(hiddenSource, pinfo, UI.PlayerCardController.AnchorPosition.Center, UI.PlayerCardController.ArrowPosition.Left);			
		}
		
		/// <summary>
		/// A null result from Alliance falls back to the base text; getHeader below falls back the
		/// same way.
		/// </summary>
		protected override string getMessage (Dictionary<string, /*Json.*/System.Object> data, string sender)
		{
			string description = world.alliance.Alliance.getMessageBody (data, sender);
			if (description != null)
			{
				return description;
			}
			return base.getMessage (data, sender);
		}
		
		protected override string getHeader (Dictionary<string, /*Json.*/System.Object> data)
		{
			string header = world.alliance.Alliance.getMessageHeader (data);
			if (header != null)
			{
				return header;
			}
			return base.getHeader (data);
		}
		
		protected override InboxTopic InboxTopic {
			get {
				return InboxTopic.Alliance;
			}
		}
		

		public override void updateData(Transform container)
		{
			base.updateData(container);

			var tran = UnityUtils.getTransform (m_activeTransform.gameObject, "Sprite Icon");
			UISprite sprite = tran.GetComponent<UISprite>();

			// The badge is shown only when an insignia was parsed, and only then is it created on
			// the icon sprite.
			UI.AllianceBadge.showBadge (tran, m_insignia != null);
			if (m_insignia != null)
			{
				UI.AllianceBadge.CreateOnSprite (tran.gameObject, m_insignia, true);
			}

			NGUIUtils.setClick(container.gameObject, onClick, true);
			
			// The icon sprite is moved to a fixed local position.
			sprite.transform.localPosition = new Vector3(-424, 24, 0);
				
			// 设置sprite需要每次都要设置Null
			sprite.spriteName = null;
		}
		
		protected override void initText (int timestamp)
		{
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Label Header", m_header);
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Label Body", m_message);
			addTime(timestamp);
		}
		
		/// <summary>
		/// m_button03 is checked for null before any button is toggled; only Button01 stays
		/// visible, and it deletes the message.
		/// </summary>
		protected override void initButtons ()
		{			
			if (m_button03 == null) {
				Logger.Crash ("null m_button03");
				return;
			}
			
			m_button01.gameObject.SetActive (true);
			m_button02.gameObject.SetActive (false);
			m_button03.gameObject.SetActive (false);

			if (m_activeTransform == null) {
				Logger.Crash ("null m_activeTransform");
				return;
			}
			
			NGUIUtils.setClick (m_activeTransform.gameObject, "Button01", onDelete);
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Button01", Localizer.lookup ("ui", "inbox_delete"));
		}
	}
}
