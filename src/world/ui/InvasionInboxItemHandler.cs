/*
 * Shows an invasion log row. The constructor reads resources lost, battle time, rating change,
 * attacker and alliance data and revenge state from the message, and updateData writes them into
 * the log rung and sets up the Replay, Revenge and share buttons. Pressing Revenge asks the server
 * for permission. The reply then either blocks revenge against the player's own alliance, shows a
 * cooldown popup, or charges the attack cost and starts the combat. A lack of resources opens a
 * purchase dialog, and a successful purchase restarts the whole revenge request. Replay leaves the
 * world and plays the stored metadata.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using Engine;
using utils;
using settings;

using UI;

using combat.replay;

using combat;

namespace world.ui
{
	public class InvasionInboxItemHandler : PlayerCardInboxItemHandler
	{
		/// <summary>
		/// Local Y given to Button03 and Button04 in every invasion row.
		/// </summary>
		const float btnLocalY = 35f;

		/// <summary>
		/// Index 0 feeds the Phazon label and index 1 the Credits label.
		/// </summary>
		int[] m_resources;
		float m_seconds;
		float m_multiplier;
		string m_metadata;
		string m_attacker;
		int m_attackerId;
		string m_attackerAllianceId;
		string m_attackerAllianceName;
		string m_attackerAllianceInsignia;
		/// <summary>
		/// Raw integer from "irs". It is compared against CombatState.RevengeState values both to
		/// pick labels and to decide what the Revenge button does.
		/// </summary>
		int m_itemRevengeState;
		/// <summary>
		/// Set to the inverse of the "rs" flag.
		/// </summary>
		bool m_win;
		/// <summary>
		/// Its sign picks the positive or negative rank text, and zero hides the rank sprite.
		/// </summary>
		int m_ratingDelta;

		public InvasionInboxItemHandler(object messageData)
			: base(messageData, InboxTopic.Invasion)
		{
			Dictionary<string, object> objData = (Dictionary<string, object>)messageData;
			Dictionary<string, object> itemData = (Dictionary<string, object>)objData["data"];

			int id = int.Parse(objData["id"].ToString());
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			// Resources cached in player.InvasionData under the transaction id take precedence
			// over a fresh computation from the item data.
			if (player.InvasionData.Has(id.ToString()))
			{
				m_resources = player.InvasionData.Get(id.ToString());
			}
			else
			{
				m_resources = CombatResources.getInvasionResourcesLost(player, itemData);
			}

			m_transactionId = int.Parse(objData["id"].ToString());

			m_seconds = SettingsReader.getPossibleFloat(itemData, "t");
			m_ratingDelta = SettingsReader.getPossibleInt(itemData, "drt");

			m_attacker = getSenderName(objData);
			m_attackerId = getSenderId(objData);

			m_win = !SettingsReader.getPossibleBool(itemData, "rs");

			m_attackerAllianceId = SettingsReader.getPossibleString(itemData, "aai");
			m_attackerAllianceName = SettingsReader.getPossibleString(itemData, "aan");
			m_attackerAllianceInsignia = SettingsReader.getPossibleString(itemData, "aaf");

			m_itemRevengeState = SettingsReader.getPossibleInt(itemData, "irs");

			// A missing "metadata" key throws KeyNotFoundException. The value is used both by
			// Replay and by replay sharing.
			m_metadata = objData["metadata"].ToString();
		}

		/// <summary>
		/// PlayerCard related
		/// </summary>

		protected override void onPlayerShowPlayerCard()
		{
			// Fills the card with the attacker's id, name and alliance instead of the base "i"/"n"
			// fields; the command rank still comes from the base "cr" value.
			var player = new PlayerInfo
			{
				PlayerId = m_attackerId,
				PlayerName = m_attacker,
				AllianceId = m_attackerAllianceId,
				CommandRank = m_commandRank,
			};

			UI.PlayerCardController.Create(m_activeTransform.gameObject, player, UI.PlayerCardController.AnchorPosition.Center, UI.PlayerCardController.ArrowPosition.Left);
		}

		/// <summary>
		/// Order matters here. base.updateData caches the rungs and hooks the log click, and
		/// showChildsByTopic then sets m_activeTransform, which every label below and initButtons
		/// read.
		/// </summary>
		public override void updateData(UnityEngine.Transform container)
		{
			base.updateData(container);

			showChildsByTopic(InboxTopic.Invasion);

			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Time", utils.TimeUtils.asString(m_seconds));
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Level", m_commandRank.ToString(CultureInfo.InvariantCulture));

			// The RewardName label carries the time-ago text, and the header label is cleared.
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label RewardName", m_ago);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label RewardHeader", string.Empty);

			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label New", getIsThisMessageNewString());

			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label PlayerName", m_attacker);


			// getResourcePre puts a minus sign only in front of positive amounts. For example, 500
			// lost shows as "-" plus the formatted 500, while 0 has no sign.
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Phazon", getResourcePre(m_resources[0]) + utils.TextUtils.getResourceString(0, m_resources[0]));
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Credits", getResourcePre(m_resources[1]) + utils.TextUtils.getResourceString(1, m_resources[1]));

			var rankObj = UnityUtils.getTransform(m_activeTransform.gameObject, "Sprite Rank");
			if (m_ratingDelta != 0)
			{
				rankObj.gameObject.SetActive(true);
				// Shows the magnitude, with the sign carried by the chosen key: a delta of -12
				// picks genericNegative with value 12.
				NGUIUtils.setLabel(rankObj.gameObject, "Label", Localizer.lookup("ui", m_ratingDelta > 0 ? "genericPositive" : "genericNegative", Localizer.sub("value", UnityEngine.Mathf.Abs(m_ratingDelta).ToString())));
			}
			else
			{
				rankObj.gameObject.SetActive(false);
			}

			setAlliance(m_attackerAllianceName, m_attackerAllianceInsignia);

			string winLbl, lossLbl;
			// FROM_REVENGE and HAVE_REVENGE select the revenge win/loss texts, and any other state
			// selects the attack texts.
			if (m_itemRevengeState == Convert.ToInt32(CombatState.RevengeState.FROM_REVENGE) || m_itemRevengeState == Convert.ToInt32(CombatState.RevengeState.HAVE_REVENGE))
			{
				winLbl = "dfsRvgWin";
				lossLbl = "dfsRvgLos";
			}
			else
			{
				winLbl = "dfsAtkWin";
				lossLbl = "dfsAtkLos";
			}
			setWinLoss(m_win, winLbl, lossLbl);

			initButtons();
		}

		private string getResourcePre(int amount)
		{
			if (amount > 0)
			{
				return "-";
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the localized new tag until the home player's transactions record this id as
		/// seen.
		/// </summary>
		protected string getIsThisMessageNewString()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (!player.Transactions.hasSeen(m_transactionId))
			{
				return Localizer.lookup("ui:socialRung_New");
			}
			return string.Empty;
		}
        /// <summary>
        /// Hides buttons 1 to 3, wires Button04 to replay, moves Button03 and Button04 to btnLocalY
        /// and always shows the Revenge button. addShareReplay runs last because it may show
        /// Button03 again when the player has an alliance.
        /// </summary>
        private void initButtons()
        {
            m_button01.gameObject.SetActive(false);
            m_button02.gameObject.SetActive(false);
            m_button03.gameObject.SetActive(false);

            NGUIUtils.setClick(m_activeTransform.gameObject, "Button04", onReplay);

            UnityEngine.Transform b3 = UnityUtils.getTransform(m_activeTransform.gameObject, "Button03");
            UnityEngine.Transform b4 = UnityUtils.getTransform(m_activeTransform.gameObject, "Button04");

            SetLocalY(b3, btnLocalY);
            SetLocalY(b4, btnLocalY);

            UnityEngine.Transform rb = UnityUtils.getTransform(m_activeTransform.gameObject, "RevengeButton");
            rb.gameObject.SetActive(true);

            // HAVE_REVENGE and HAVE_ATTACK leave the Revenge button visible but disabled, with its
            // click cleared and the tertiary sprite. Any other state wires it to onRevenge.
            if (m_itemRevengeState == Convert.ToInt32(CombatState.RevengeState.HAVE_REVENGE) || m_itemRevengeState == Convert.ToInt32(CombatState.RevengeState.HAVE_ATTACK))
            {
                NGUIUtils.setClick(m_activeTransform.gameObject, "RevengeButton", (EventDelegate.Callback)null);
                NGUIUtils.setLabel(m_activeTransform.gameObject, "RevengeButton", Localizer.lookup("ui", "inbox_already_revenge"));

                UnityEngine.Transform rbutton = UnityUtils.getTransform(m_activeTransform.gameObject, "RevengeButton");
                UIButton rbComp = rbutton.GetComponent<UIButton>();
                UISprite rbCompSprite = rbutton.GetComponent<UISprite>();

                rbCompSprite.spriteName = "bt_Action_Tertiary";
                rbComp.isEnabled = false;
            }
            else
            {
                NGUIUtils.setClick(m_activeTransform.gameObject, "RevengeButton", onRevenge);
                NGUIUtils.setLabel(m_activeTransform.gameObject, "RevengeButton", Localizer.lookup("ui", "inbox_revenge"));
            }

            addShareReplay();
        }

        private void SetLocalY(UnityEngine.Transform trans, float y)
        {
            trans.localPosition = new UnityEngine.Vector3(trans.localPosition.x, y, trans.localPosition.z);
        }

		/// <summary>
		/// Only sends the permission request; the decision is made in onRevengePermissionLoad once
		/// the promise succeeds.
		/// </summary>
		private void onRevenge()
		{
			net.ResponsePromise promise = rpc.User.readRevengePermission(m_attackerId);
			promise.onSuccess = onRevengePermissionLoad;
		}

		/// <summary>
		/// Reads "sali" and "cds" from the reply. A non-empty "sali" equal to the player's own
		/// alliance blocks the revenge with a notice before the revenge state is looked at.
		/// </summary>
		private void onRevengePermissionLoad(object permissionData)
		{
			Dictionary<string, object> dataObj = (Dictionary<string, object>)permissionData;

			string sAID = SettingsReader.getPossibleString(dataObj, "sali");
			int cd = SettingsReader.getPossibleInt(dataObj, "cds");

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.Alliance != null && sAID != string.Empty && sAID == player.Alliance)
			{
				var popupLayer = new PopupLayer(string.Empty, PopupLayer.EType.Ok);
				popupLayer.Header = Localizer.lookup("notices", "cant_revenge_to_alliance");
				popupLayer.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(popupLayer);
			}
			else
			{
				// FROM_ATTACK buys at once, and FROM_REVENGE buys only when "cds" is not positive.
				// HAVE_REVENGE only logs, and any other value, HAVE_ATTACK included, logs an
				// error.
				switch ((CombatState.RevengeState)m_itemRevengeState)
				{
				case CombatState.RevengeState.FROM_ATTACK:
					buyRevenge();
					break;

				case CombatState.RevengeState.FROM_REVENGE:
					//on CD 
					if (cd > 0)
					{
						//calculate time
						TimeSpan t = new TimeSpan(0, 0, cd);
						// The cooldown is read as total hours and remaining minutes, so whole
						// days count as hours. Example: 3700 s gives 1 h 1 min.
						int h = (int)t.TotalHours; //Hour is hours
						int m = t.Minutes;
						// A cooldown under a minute, such as 30 s, would read 0 h 0 min, so it is
						// shown as 1 min.
						if (h == 0 && m == 0)
							m = 1;

						// value1 and value2 are the hour and minute placeholders of
						// cd_to_revenge_time.
						Dictionary<string, string> subs;
						subs = new Dictionary<string, string>();
						subs.Add("value1", h.ToString());
						subs.Add("value2", m.ToString());

						string msg = Localizer.lookup("notices", "cd_to_revenge");
						msg += "\n\n";
						msg += Localizer.lookup("notices", "cd_to_revenge_time", subs);

						var popup = new PopupLayer(msg, PopupLayer.EType.Ok);
						popup.Header = string.Empty;
						popup.AdditionalCameras.Add(NGUIUtils.UiCam);
						LayerManager.Current.addLayer(popup);
					}
					//no CD
					else
					{
						buyRevenge();
					}
					break;

				case CombatState.RevengeState.HAVE_REVENGE:
					UnityEngine.Debug.Log("Has revenged");
					break;

				default:
					UnityEngine.Debug.LogError("Not revenge state defined");
					break;
				}
			}
		}

		/// <summary>
		/// The cost depends on the command rank. On Success the purchase is reported to the server
		/// with the updated resources, and combat then starts against the attacker with this
		/// transaction id. NoCash opens the purchase dialog, and any other status does nothing.
		/// </summary>
		private void buyRevenge()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] cost = MetaMap.getAttackCost(player.CommandRank);

			Player.EBuyStatus result = player.spend(cost, Player.EUpdateResourcesContext.Attack, null);
			if (result == Player.EBuyStatus.Success)
			{
				rpc.Player.buy_attack(player.CommandRank, false, player.resources());

				int targetId = m_attackerId;
				//Start Combat
				CombatInstance.AttackInvasion(targetId, m_transactionId);
			}
			else if (result == Player.EBuyStatus.NoCash)
			{
				PurchaseResourcesController.Create(cost, "notices:meta_attackNoCash", onPurchasedResources, null, "metaAttack", null, new List<UnityEngine.Camera> { NGUIUtils.UiCam }, null);
			}
		}

		/// <summary>
		/// A successful purchase goes back through onRevenge, so permission and cooldown are
		/// checked again before buying.
		/// </summary>
		void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
		{
			if (result == PurchaseResourcesController.EResult.Success)
			{
				onRevenge();
			}
		}

		/// <summary>
		/// Leaves the world before starting the replay of the stored metadata, passing the current
		/// user id and "def".
		/// </summary>
		private void onReplay()
		{
			WorldDispatcher.leaveWorld();
			Replay.play(m_metadata, net.CYTATEC.instance.getUserId(), "def");
		}

		/// <summary>
		/// These three overrides feed the base share-replay flow: the metadata to share, the notice
		/// key for the default text, and the attacker name that fills its value.
		/// </summary>
		protected override string MetaData
		{
			get { return m_metadata; }
		}

		protected override string DefaultReplayText
		{
			get { return "alliance_shareReplayInvasion"; }
		}

		protected override string ReplayName
		{
			get { return m_attacker; }
		}
	}
}
