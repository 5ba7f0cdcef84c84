/*
 * Turns an inbox message whose "data" field holds a JSON reward description into a claimable
 * reward row. The constructor parses the reward type and amounts into fields. updateData later
 * shows one icon per nonzero amount, fills the text and elapsed time, and wires the claim button.
 * Claiming first checks battle XP, credit and plasma against their caps and asks for confirmation
 * on overflow. UpdatedResources then sends the grant requests for the parsed type, and
 * deleteMessage removes the message. Subclasses change the topic, text and buttons through the
 * virtual hooks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using net;
using settings;
using utils;
using world;
using MiniJSON;

namespace world.ui
{
	public class AddResInboxItemHandler : InboxItemHandler
	{
		/// <summary>
		/// Values of the "Type" field in the reward JSON; each one selects which amount keys
		/// parseRewardsInfo reads and which grants UpdatedResources sends.
		/// </summary>
		private const int REWARD_POWERCELL = 0;
		private const int REWARD_XP = 1;
		private const int REWARD_RESOURCE = 2;
		private const int REWARD_ALL = 3;
		/// <summary>
		/// Codes passed to a promise's onFailure when the server answers a grant call with false,
		/// one code for each grant request.
		/// </summary>
		public const int ERROR_ADD_POWERCELL = 201;
		public const int ERROR_ADD_BATTLEXP = 202;
		public const int ERROR_ADD_RESOURCES = 203;
		
		/// <summary>
		/// Raised by deleteMessage with this handler once the message has been removed.
		/// </summary>
		public delegate void onCallback (AddResInboxItemHandler handler);
		public onCallback OnAddResMsgDeleted;
		
		private UI.SocialNotifs m_socialNotifs;
		
		private int m_timestamp;
		/// <summary>
		/// Server time taken once in the constructor; addTime subtracts the message stamp from it,
		/// so the shown age does not advance while this handler lives.
		/// </summary>
		private long m_intimestamp;
		protected string m_header;
		
		private int m_powercell;
		private int m_battlexp;
		private int m_plasma;
		private int m_credit;
		private int m_influence;
		/// <summary>
		/// Stays -1 when the JSON has no "Type" key; then no amount is parsed, and claiming neither
		/// grants anything nor deletes the message.
		/// </summary>
		private int m_rewardtype = -1;
		
		/// <summary>
		/// The default localized text is set first so that a "msg" key in the reward JSON can
		/// replace it; "data" is turned into text and parsed with MiniJSON.
		/// </summary>
		public AddResInboxItemHandler (/*Json.*/System.Object messageData, UI.SocialNotifs socialNotifs):base(messageData)
		{
			m_socialNotifs = socialNotifs;
			
			var message = (Dictionary<string,/*Json.*/System.Object>)messageData;
			string sender = getSenderName (message);

			m_message = "\n" + Localizer.lookup("ui", "inbox_reword_msg");

			string json = message ["data"].ToString ().Trim ();
			/*Json.*/System.Object reward_info = MiniJSON.Json.Deserialize (json);
			parseRewardsInfo (reward_info);
			
			m_timestamp = SettingsReader.getPossibleInt (message, "stamp");
			m_intimestamp = TimeUtils.getServerTime ();
		}
		
		protected virtual string getMessage (Dictionary<string, /*Json.*/System.Object> data, string sender)
		{
			string message = data.ToString ();
			return "\n\n" + message;
		}
		
		/// <summary>
		/// Reads only the keys that its type needs. A payload that is not a dictionary leaves every
		/// field at its default, and int.Parse throws on a value that is not an integer.
		/// </summary>
		protected virtual void parseRewardsInfo (/*Json.*/System.Object reward_info)
		{
			if (reward_info != null && reward_info is Dictionary<string,/*Json.*/System.Object>) {
				var reward = reward_info as Dictionary<string,/*Json.*/System.Object>;

				if (reward.ContainsKey ("msg")) {
					m_message = "\n" + reward ["msg"].ToString ();
				}
				if (reward.ContainsKey ("Type")) {
					m_rewardtype = int.Parse (reward ["Type"].ToString ());
				}

				if (m_rewardtype == REWARD_POWERCELL) {
					if (reward.ContainsKey ("powerCell")) {
						m_powercell = int.Parse (reward ["powerCell"].ToString ());
					}
				} else if (m_rewardtype == REWARD_XP) {						
					if (reward.ContainsKey ("battleXP")) {
						m_battlexp = int.Parse (reward ["battleXP"].ToString ());
					}
				} else if (m_rewardtype == REWARD_RESOURCE) {
					// If any of the three keys is missing, plasma, credit and influence all stay 0
					// and no partial set is read; the all-reward branch below works the same way
					// with five keys.
					if (reward.ContainsKey ("plasma") && reward.ContainsKey ("credit") && reward.ContainsKey ("influence")) {
						m_plasma = int.Parse (reward ["plasma"].ToString ());
						m_credit = int.Parse (reward ["credit"].ToString ());
						m_influence = int.Parse (reward ["influence"].ToString ());
					}						
				} else if (m_rewardtype == REWARD_ALL) {
					if (reward.ContainsKey ("plasma") && reward.ContainsKey ("credit") && reward.ContainsKey ("influence") && reward.ContainsKey ("powerCell") && reward.ContainsKey ("battleXP")) {
						m_plasma = int.Parse (reward ["plasma"].ToString ());
						m_credit = int.Parse (reward ["credit"].ToString ());
						m_influence = int.Parse (reward ["influence"].ToString ());
						m_powercell = int.Parse (reward ["powerCell"].ToString ());
						m_battlexp = int.Parse (reward ["battleXP"].ToString ());
					}						
				} 
			}
		}
		
		protected virtual string getHeader (Dictionary<string, /*Json.*/System.Object> data)
		{
			return SettingsReader.getPossibleString (data, "header");
		}
		
		protected virtual string localize (string text, Dictionary<string, /*Json.*/System.Object> objData)
		{
			return Localizer.lookup (text);
		}
		
		/// <summary>
		/// A null container returns before anything is touched. Each reward icon is activated only
		/// for a nonzero amount and deactivated otherwise, so no icon stays visible with a zero
		/// amount.
		/// </summary>
		public override void updateData (Transform container)
		{
			if (container == null) {
				return;
			}
			
			base.updateData (container);
			showChildsByTopic (InboxTopic);
			
			// credits
			var creditTran = UnityUtils.getTransform (m_activeTransform.gameObject, "Sprite Credits");
			if (creditTran != null) {
				if (m_credit != 0) {
					creditTran.gameObject.SetActive (true);
					// Credits of 1000 or more are shown in thousands: 2000 gives "2K" and 2500
					// gives 2.5, formatted as "2.5K". Below 1000, negatives included, the plain
					// number is shown.
					if (m_credit >= 1000) {
						if (m_credit%1000 == 0) {
							int tmp = m_credit / 1000;
							NGUIUtils.setLabel (creditTran.gameObject, "Label Credits", tmp.ToString () + "K");
						} else {
							float tmp = (float)m_credit / 1000;
							NGUIUtils.setLabel (creditTran.gameObject, "Label Credits", tmp.ToString ("0.0") + "K");
						}					
					} else {
						NGUIUtils.setLabel (creditTran.gameObject, "Label Credits", m_credit.ToString ());
					}				
				} else {
					creditTran.gameObject.SetActive (false);
				}
			}			
			// plasma
			var plasmaTran = UnityUtils.getTransform (m_activeTransform.gameObject, "Sprite Phazon");
			if (plasmaTran != null) {
				if (m_plasma != 0) {
					plasmaTran.gameObject.SetActive (true);
					NGUIUtils.setLabel (plasmaTran.gameObject, "Label Phazon", m_plasma.ToString ());
				} else {
					plasmaTran.gameObject.SetActive (false);
				}
			}			
			// influence
			var influenceTran = UnityUtils.getTransform (m_activeTransform.gameObject, "Sprite Influence");
			if (influenceTran != null) {
				if (m_influence != 0) {
					influenceTran.gameObject.SetActive (true);
					NGUIUtils.setLabel (influenceTran.gameObject, "Label Influence", m_influence.ToString ());
				} else {
					influenceTran.gameObject.SetActive (false);
				}
			}			
			// PC
			var pcTran = UnityUtils.getTransform (m_activeTransform.gameObject, "Sprite PowerCell");
			if (pcTran != null) {
				if (m_powercell != 0) {
					pcTran.gameObject.SetActive (true);
					NGUIUtils.setLabel (pcTran.gameObject, "Label PowerCell", m_powercell.ToString ());
				} else {
					pcTran.gameObject.SetActive (false);
				}
			}			
			// XP
			var xpTran = UnityUtils.getTransform (m_activeTransform.gameObject, "Sprite XP");
			if (xpTran != null) {
				if (m_battlexp != 0) {
					xpTran.gameObject.SetActive (true);
					NGUIUtils.setLabel (xpTran.gameObject, "Label XP", m_battlexp.ToString ());
				} else {
					xpTran.gameObject.SetActive (false);
				}
			}
			
			// Text and buttons are filled last, through virtual hooks that subclasses replace.
			initText (m_timestamp);
			initButtons ();
		}
		
		/// <summary>
		/// Selects which child layout showChildsByTopic activates; subclasses return their own
		/// topic.
		/// </summary>
		protected virtual InboxTopic InboxTopic {
			get {
				return InboxTopic.SysReward;
			}
		}
		protected virtual void initText (int timestamp)
		{
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Label Reward", m_message);
			addTime (timestamp);
		}
		
		protected void addTime (int timestamp)
		{
			// Example: a stamp of 1000 and a construction-time server time of 1600 give 600, which
			// TimeUtils.format turns into the time label.
			string timelapse = TimeUtils.format (m_intimestamp - timestamp);
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Label Time", timelapse);
		}
		
		/// <summary>
		/// Hides the three shared buttons and wires only Button04, to the claim path. The buttons
		/// are hidden before the null check on the active transform.
		/// </summary>
		protected virtual void initButtons ()
		{			
			m_button01.gameObject.SetActive (false);
			m_button02.gameObject.SetActive (false);
			m_button03.gameObject.SetActive (false);

			if (m_activeTransform == null) {
				Logger.Crash ("null m_activeTransform");
				return;
			}
			
			NGUIUtils.setClick(m_activeTransform.gameObject,"Button04", UpdatedResourcesCheck);
			NGUIUtils.setLabel (m_activeTransform.gameObject, "Button04", Localizer.lookup ("ui", "inbox_get_reward"));
		}

		protected void onDelete ()
		{
			deleteMessage ();
		}

		/// <summary>
		/// Only battle XP, credit (resource index 1) and plasma (index 0) are checked against caps;
		/// influence and power cells are not. Example: a credit cap of 1000, 900 held and a reward
		/// of 200 give 1100 &gt; 1000, so a Yes/No popup asks first. With no positive amount or no
		/// overflow, the grant runs at once.
		/// </summary>
		private void UpdatedResourcesCheck()
		{
			int[] maxResources;
			int maxBattleXP;
			settings.Settings.getResourceCaps(out maxResources, out maxBattleXP);
			
			var player = Player.getPlayer (UserSerialization.ELocation.Home);
			var battleXPOverFlow = (m_battlexp + player.Tier.Points) > maxBattleXP;
			var creditOverFlow = (m_credit + player.getResource (1)) > maxResources [1];
			var plasmaOverFlow = (m_plasma + player.getResource (0)) > maxResources [0];
			var resourceOverFlow = battleXPOverFlow || creditOverFlow || plasmaOverFlow;
			var hasSomethingToGet = m_battlexp > 0 || m_credit > 0 || m_plasma > 0;
			
			if (hasSomethingToGet && resourceOverFlow)
			{
				var layer = new Engine.PopupLayer(Localizer.lookup("notices", "resOverFlow"), Engine.PopupLayer.EType.YesNo, onStickGet);
				layer.Header = string.Empty;
				layer.AdditionalCameras.Add(NGUIUtils.UiCam);
				Engine.LayerManager.Current.addLayer(layer);
			}
			else
			{
				UpdatedResources();
			}
		}
		
		/// <summary>
		/// Only Yes goes on to the grant; any other result leaves the message in the inbox so it
		/// can be claimed later.
		/// </summary>
		private void onStickGet(Engine.PopupLayer.EResult result, object data)
		{
			if (result == Engine.PopupLayer.EResult.Yes)
			{
				UpdatedResources();
			}
		}
		
		/// <summary>
		/// Sends the server requests for the parsed type and deletes the message straight after,
		/// without waiting for the responses. A type that matches no branch, -1 included, grants
		/// and deletes nothing.
		/// </summary>
		protected void UpdatedResources ()
		{
			if (m_rewardtype == REWARD_POWERCELL) {
				var player = Player.getPlayer (UserSerialization.ELocation.Home);
				add_powerCell (player.resources (), m_powercell);
				deleteMessage ();
			} else if (m_rewardtype == REWARD_XP) {					
				var player = Player.getPlayer (UserSerialization.ELocation.Home);
				var before = player.Tier.Points;
				// Battle XP is added to the local tier and the player UI is refreshed before any
				// server call. grant_xp is sent only for a positive amount, and with no client
				// resources to compare.
				player.Tier.Points += m_battlexp;
				UI.UIDispatcher.Instance.OnUpdatePlayerUI();

				if (m_battlexp > 0){
					Dictionary<string,object> args = new Dictionary<string, object>();
					args.Add("points", m_battlexp);
					add_battleXP (null, args);
				}
				
				deleteMessage ();					
			} else if (m_rewardtype == REWARD_RESOURCE) {					
				// The order plasma, credit, influence matches resource indices 0 and 1 as used in
				// UpdatedResourcesCheck. The current client resources are passed so the response
				// can be compared against them.
				int[] resources = { m_plasma, m_credit, m_influence };
				if (WorldDispatcher.instance != null) {				
					WorldDispatcher.instance.OnResourcesUpdated (resources);
				}					
				var player = Player.getPlayer (UserSerialization.ELocation.Home);
				add_resources (resources, player.resources ());
				
				deleteMessage ();
			} else if (m_rewardtype == REWARD_ALL) {					
				// Each part is granted only when its amount is nonzero, and the message is then
				// deleted once for all of them.
				var player = Player.getPlayer (UserSerialization.ELocation.Home);
				if (m_powercell != 0) {
					add_powerCell (player.resources (), m_powercell);
				}				
				if (m_battlexp != 0) {
					var before = player.Tier.Points;
					player.Tier.Points += m_battlexp;
					UI.UIDispatcher.Instance.OnUpdatePlayerUI();

					if (m_battlexp > 0) {
						Dictionary<string,object> args = new Dictionary<string, object> ();
						args.Add ("points", m_battlexp);
						add_battleXP (null, args);
					}
				}				
				if (m_plasma != 0 || m_credit != 0 || m_influence != 0) {
					int[] resources = { m_plasma, m_credit, m_influence };
					if (WorldDispatcher.instance != null) {
						WorldDispatcher.instance.OnResourcesUpdated (resources);
					}					
					add_resources (resources, player.resources ());
				}
				
				deleteMessage ();					
			}
		}

		/// <summary>
		/// All three grant calls follow this pattern. A bare false response fails the promise with
		/// that call's error code. Any other response is first compared with clientResources when
		/// they are given, then passed to onSuccess.
		/// </summary>
		private static ResponsePromise add_resources (int[] resources, int[] clientResources)
		{
			var promise = CYTATEC.instance.call ("gm", "grant_resources", new System.Collections.Generic.Dictionary<string,object>{{"resources", resources}});
			promise.onResponse = (object response) =>
				{
					if (response is bool && ((bool)response) == false)
					{
						promise.onFailure(ERROR_ADD_RESOURCES);
					}
					else
					{
						if(clientResources != null)
						{	//server believes client has clientResources, but client thinks otherwise... 
							//and doesn't want to lose the resources it thinks it has, syncronize back to server
							utils.SyncUtils.compareResources(promise, response, clientResources);
						}
						promise.onSuccess(response);
					}
				};
			return promise;
		}
		
		private static ResponsePromise add_battleXP (int[] clientResources, Dictionary<string,object> args = null)
		{
			var promise = CYTATEC.instance.call ("gm", "grant_xp", args);
			promise.onResponse = (object response) =>
				{
					if (response is bool && ((bool)response) == false)
					{
						promise.onFailure(ERROR_ADD_BATTLEXP);
					}
					else
					{
						if(clientResources != null)
						{	//server believes client has clientResources, but client thinks otherwise... 
							//and doesn't want to lose the resources it thinks it has, syncronize back to server
							utils.SyncUtils.compareResources(promise, response, clientResources);
						}
						promise.onSuccess(response);
					}
				};
			return promise;
		}
		
		/// <summary>
		/// Unlike battle XP, power cells reach the local inventory, and the player cache is saved,
		/// only after the server accepts the grant.
		/// </summary>
		private static ResponsePromise add_powerCell (int[] clientResources, int powerCellsCnt)
		{
			var promise = CYTATEC.instance.call ("gm", "grant_powercells", new System.Collections.Generic.Dictionary<string,object>{{"powercells", powerCellsCnt}});
			promise.onResponse = (object response) =>
				{
					if (response is bool && ((bool)response) == false)
					{
						promise.onFailure(ERROR_ADD_POWERCELL);
					}
					else  
					{
						var player = Player.getPlayer(UserSerialization.ELocation.Home);
						player.addToInventory("powerCell", powerCellsCnt);
						UserSerialization.savePlayerForCache();
						if(clientResources != null)
						{	//server believes client has clientResources, but client thinks otherwise... 
							//and doesn't want to lose the resources it thinks it has, syncronize back to server
							utils.SyncUtils.compareResources(promise, response, clientResources);
						}
						promise.onSuccess(response);
					}
				};
			return promise;
		}
		
		/// <summary>
		/// Removes the message from the player's transactions, from the notification list and
		/// through rpc.Transaction before raising OnAddResMsgDeleted. It then logs the text, the
		/// stamp and every amount through plog_mail.
		/// </summary>
		protected void deleteMessage ()
		{
			Player player = Player.getPlayer (UserSerialization.ELocation.Home);
			player.Transactions.delete (TransactionId);
			m_socialNotifs.remove (new List<int>{TransactionId});
			rpc.Transaction.destroy (TransactionId);
			
			if (OnAddResMsgDeleted != null) {
				OnAddResMsgDeleted (this);
			}
			
			Dictionary<string,object> rewardinfo = new Dictionary<string,object> () {
				{"message", m_message},
				{"time", m_timestamp},
				{"powercell", m_powercell},
				{"battlexp",m_battlexp},
				{"plasma",m_plasma},
				{"credit",m_credit},
				{"influence",m_influence}
			};
			rpc.Transaction.plog_mail (m_message, rewardinfo);
		}
	}
}
