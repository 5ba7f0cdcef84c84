/*
 * Handles an inbox invitation to join an alliance. Accept starts the join flow, one at a time;
 * decline deletes the message and removes the invite for the current user; view opens the
 * alliance. On a successful join a JoinedAllianceController is created and
 * OnAllianceInviteAccepted is raised. On a failed join the message is deleted.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using net;
using settings;
using utils;
using world;
using world.alliance;
using world.ui.celebration;

namespace world.ui
{
	public class AllianceInviteInboxItemHandler : AllianceMessageInboxItemHandler
	{
		public delegate void onAllianceCallback (AllianceInviteInboxItemHandler handler);
		public onAllianceCallback OnAllianceInviteAccepted;
		
		/// <summary>
		/// Set while a join is pending so that repeated taps on accept start only one join flow;
		/// cleared when the result arrives.
		/// </summary>
		private bool m_acceptInProgress;
		
		public AllianceInviteInboxItemHandler (/*Json.*/System.Object messageData, UI.SocialNotifs socialNotifs) : base (messageData, socialNotifs)
		{
		}
		
		public override void dispose ()
		{
			base.dispose ();
			OnAllianceInviteAccepted = null;
		}
		
		/// <summary>
		/// Reports true for any other alliance invite handler; every other kind of handler is
		/// decided by the base class.
		/// </summary>
		public override bool removedBy (InboxItemHandler other)
		{
			if (other is AllianceInviteInboxItemHandler) {
				return true;
			}
			return base.removedBy(other);
		}
		
		/// <summary>
		/// Expects "data" to be a dictionary with a "name" key; otherwise the cast or the lookup
		/// throws.
		/// </summary>
		protected override string localize (string text, Dictionary<string, /*Json.*/System.Object> objData)
		{
			string allianceName = ((Dictionary<string, /*Json.*/System.Object>)objData ["data"]) ["name"].ToString ();
			return Localizer.lookup (text, Localizer.sub ("name", allianceName));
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
			NGUIUtils.setClick (m_activeTransform.gameObject, "Button03", onView);
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Button03", Localizer.lookup ("ui", "playercard_view_alliance"));
		}
			
		private void onDecline ()
		{
			deleteMessage ();
			// The invite is removed for the current user's id, taken from CYTATEC.instance, with
			// no result callback.
			var playerId = CYTATEC.instance.getUserId ();
			Alliance.removeInvite (m_allianceid, playerId, null);
		}
		
		private void onView ()
		{
			UI.UIDispatcher.displayAlliance (m_allianceid);
		}
		
		private void onAccept ()
		{
			if(!m_acceptInProgress)
			{
				m_acceptInProgress = true;
				UI.JoinFlowHelper.startJoin (m_allianceid, onAcceptResult);
			}
		}
			
		/// <summary>
		/// The message is deleted here only when the join fails; a successful join leaves it in
		/// place and raises the event instead.
		/// </summary>
		private void onAcceptResult (bool success)
		{
			m_acceptInProgress = false;
			
			if (success)	{
				JoinedAllianceController.Create(Alliance.PlayerAlliance.Info, new GameObject[]{GameObject.Find("Log(Clone)")});
				if (OnAllianceInviteAccepted != null)
				{
					OnAllianceInviteAccepted(this);
				}
			}
			else
			{
				deleteMessage();
			}
		}
	}
}
