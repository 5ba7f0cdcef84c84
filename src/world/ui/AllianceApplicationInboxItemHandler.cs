/*
 * Handles an inbox message in which a player applies to join the current player's alliance. The
 * constructor reads the applicant id from the "data" dictionary, and initButtons offers accept,
 * decline and a visit to the applicant. Accept and decline delete the message first and then ask
 * Alliance.PlayerAlliance to act. A confirmation popup naming the sender appears only when the
 * result is OK.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using net;
using settings;
using utils;
using world;
using world.alliance;

namespace world.ui
{
	public class AllianceApplicationInboxItemHandler : AllianceMessageInboxItemHandler
	{
		public delegate void onAllianceCallback(AllianceApplicationInboxItemHandler handler);
		public onAllianceCallback OnAllianceApplicationAccepted;
		/// <summary>
		/// Stays 0 when "data" is not a dictionary or has no "from_user_id" key.
		/// </summary>
		private int m_applicantId;

		public AllianceApplicationInboxItemHandler(/*Json.*/System.Object messageData, UI.SocialNotifs socialNotifs) : base(messageData, socialNotifs)
		{
			var message = (Dictionary<string,/*Json.*/System.Object>)messageData;

			if (message["data"] is Dictionary<string, /*Json.*/System.Object>)
			{
				var data = (Dictionary<string, /*Json.*/System.Object>)message["data"];
				if (data.ContainsKey ("from_user_id")) {
					m_applicantId = SettingsReader.getPossibleInt (data, "from_user_id");
				}
			}
		}
		
		/// <summary>
		/// Clears the accept listener so that a disposed handler no longer calls out.
		/// </summary>
		public override void dispose ()
		{
			base.dispose ();
			OnAllianceApplicationAccepted = null;
		}

		/// <summary>
		/// Fills the "name" placeholder with the sender name read from the message.
		/// </summary>
		protected override string localize (string text, Dictionary<string, /*Json.*/System.Object> objData)
		{
			string sender = getSenderName (objData);
			return Localizer.lookup (text, Localizer.sub ("name", sender));
		}
		
		protected override void initButtons ()
		{
			m_button01.gameObject.SetActive (true);
			m_button02.gameObject.SetActive (true);
			m_button03.gameObject.SetActive (true);

			NGUIUtils.setClick (m_activeTransform.gameObject, "Button01", onAccept);
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Button01", Localizer.lookup ("ui", "inbox_allianceinvite_accept"));
			NGUIUtils.setClick (m_activeTransform.gameObject, "Button02", onDecline);
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Button02", Localizer.lookup ("ui", "inbox_allianceinvite_decline"));	
			NGUIUtils.setClick (m_activeTransform.gameObject, "Button03", onVisit);
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Button03", Localizer.lookup ("ui", "playercard_visit"));
		}

		private void onVisit ()
		{
			UI.PlayerCardController.visitPlayer(m_applicantId);
		}

		/// <summary>
		/// The message is deleted even when there is no current alliance; in that case no decline
		/// is sent and no popup follows.
		/// </summary>
		private void onDecline()
		{
			deleteMessage ();
			
			if (Alliance.PlayerAlliance != null) {				
				Alliance.PlayerAlliance.declineApplication (m_applicantId, onDeclinedResult);
			}
		}

		/// <summary>
		/// OnAllianceApplicationAccepted is raised before the accept request is sent, so listeners
		/// cannot rely on the accept having succeeded.
		/// </summary>
		private void onAccept()
		{
			deleteMessage ();
			if (OnAllianceApplicationAccepted != null) {
				OnAllianceApplicationAccepted (this);
			}
			if (Alliance.PlayerAlliance != null) {							
				Alliance.PlayerAlliance.acceptApplication (m_applicantId, onAcceptResult);
			}
		}
		
		/// <summary>
		/// A result that is not OK shows nothing; onAcceptResult works the same way, with the
		/// accept text.
		/// </summary>
		private void onDeclinedResult (AllianceResult result)
		{
			if (result.isOK ()) {
				Dictionary<string, string> subs = new Dictionary<string,string>() {
					{"name", m_playerName}
				};
				UI.JoinFlowHelper.showPopup (null, Localizer.lookup ("notices", "alliance_decline_confirmation_description", subs));
			}			
		}
		
		private void onAcceptResult (AllianceResult result)
		{
			if (result.isOK ()) {
				Dictionary<string, string> subs = new Dictionary<string,string>() {
					{"name", m_playerName}
				};
				UI.JoinFlowHelper.showPopup (null, Localizer.lookup ("notices", "alliance_accept_confirmation_description", subs));
			}
		}
	}
}
