/*
 * Turns one attack entry of the inbox into a row of the player-card list. The constructor unpacks
 * the raw message dictionary into fields once. updateData later writes those fields into the
 * labels, the rank sprite, the alliance info and the win/loss text of whatever row transform the
 * list passes in. initButtons then hides the unused buttons and wires the replay. The same replay
 * metadata feeds the base class's share-replay feature through the overridden properties.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace world.ui {
	public class AttackInboxItemHandler : PlayerCardInboxItemHandler {

		/// <summary>
		/// Local y given to both Button03 and Button04 in initButtons, so the two sit at the same
		/// height.
		/// </summary>
		private const float btnLocalY = 0f;

		/// <summary>
		/// Expects messageData to be a dictionary holding a "data" dictionary and a "metadata"
		/// entry. Any other shape makes a cast throw, and a missing key makes the indexer throw.
		/// </summary>
		public AttackInboxItemHandler(object messageData) : base(messageData, InboxTopic.Attack) {

			var messageDic = (Dictionary<string, object>)messageData;
			var data = (Dictionary<string, object>)messageDic["data"];
			m_resourcesStolen = settings.SettingsReader.getPossibleResources(data, "s");
			m_metadata = messageDic["metadata"].ToString();
			m_win = settings.SettingsReader.getPossibleBool(data, "rs");
			m_seconds = settings.SettingsReader.getPossibleFloat(data, "t");
			m_ratingDelta = settings.SettingsReader.getPossibleInt(data, "rta");
			m_defenderAllianceName = settings.SettingsReader.getPossibleString(data, "tan");
			m_defenderAllianceInsignia  = settings.SettingsReader.getPossibleString(data, "taf");
			m_itemRevengeState = settings.SettingsReader.getPossibleInt(data, "irs");
		}

		public override void updateData(Transform container) {
			base.updateData(container);

			showChildsByTopic(InboxTopic.Attack);

			utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Time", utils.TimeUtils.asString(m_seconds));
			utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Level", m_commandRank.ToString());

			utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Label RewardName", m_ago);
			utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Label RewardHeader", string.Empty);
					
			utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Label New", string.Empty);
			utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Label PlayerName", m_playerName);

			var color = new Color(0.478f, 0.788f, 0.262f, 1f);
			// Assumes m_resourcesStolen has at least two entries. Index 0 feeds the phazon label
			// and index 1 the credits label, both drawn in the same fixed colour.
			utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Phazon", utils.TextUtils.getResourceString((int)combat.REWARD_TYPE.phazon, m_resourcesStolen[0]), color);
			utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Credits", utils.TextUtils.getResourceString((int)combat.REWARD_TYPE.credits, m_resourcesStolen[1]), color);
			Transform rankTransform = utils.UnityUtils.getTransform(m_activeTransform.gameObject, "Sprite Rank");
			// The rank badge appears only for a nonzero rating change. A delta of -12 picks the
			// negative text with value 12, and a delta of 0 hides the badge. A row without the
			// sprite skips both branches.
			if (m_ratingDelta != 0 && rankTransform != null) {
				rankTransform.gameObject.SetActive(true);
				utils.NGUIUtils.setLabel(rankTransform.gameObject, "Label", Localizer.lookup("ui", (m_ratingDelta > 0) ? "genericPositive" : "genericNegative", Localizer.sub("value", Mathf.Abs(m_ratingDelta).ToString())));
			} else if (rankTransform != null) {
				rankTransform.gameObject.SetActive(false);
			}

			setAlliance(m_defenderAllianceName, m_defenderAllianceInsignia);

			string replayWinLoca;
			string replayLoseLoca;
			// Both revenge-related states select the revenge wording for the win/loss text; any
			// other state uses the plain attack wording.
			if (m_itemRevengeState == Convert.ToInt32(combat.CombatState.RevengeState.FROM_REVENGE) ||
				m_itemRevengeState == Convert.ToInt32(combat.CombatState.RevengeState.HAVE_REVENGE)) {
				replayWinLoca = "atkRvgWin";
				replayLoseLoca = "atkRvgLos";
			} else {
				replayWinLoca = "atkAtkWin";
				replayLoseLoca = "atkAtkLos";
			}
			setWinLoss(m_win, replayWinLoca, replayLoseLoca);

			initButtons();

		}

		/// <summary>
		/// Hides the first three buttons and the revenge button and binds Button04 to the replay.
		/// It moves Button03 and Button04 to the same local y before adding the share-replay
		/// control. Both transforms must exist, since SetLocalY dereferences them without a check.
		/// </summary>
		private void initButtons() {
			
			m_button01.gameObject.SetActive(false);
			m_button02.gameObject.SetActive(false);
			m_button03.gameObject.SetActive(false);

			utils.NGUIUtils.setClick(m_activeTransform.gameObject, "Button04", onReplay);

			Transform button3 = utils.UnityUtils.getTransform(m_activeTransform.gameObject, "Button03");
			Transform button4 = utils.UnityUtils.getTransform(m_activeTransform.gameObject, "Button04");

			SetLocalY(button3, btnLocalY);
			SetLocalY(button4, btnLocalY);

			utils.UnityUtils.getTransform(m_activeTransform.gameObject, "RevengeButton").gameObject.SetActive(false);

			addShareReplay();
		}

		private void SetLocalY(Transform trans, float y) {
			trans.localPosition = new Vector3(trans.localPosition.x, y, trans.localPosition.z);
		}

		/// <summary>
		/// Leaves the world view before starting the replay, passing the stored metadata and the
		/// base class's player id.
		/// </summary>
		private void onReplay() {
			WorldDispatcher.leaveWorld();
			combat.replay.Replay.play(m_metadata, m_playerId, "atk");
		}

		#region PlayerCardInboxItemHandler implementation

		/// <summary>
		/// Hands the stored replay metadata to the base class's share-replay code. ReplayName and
		/// DefaultReplayText supply the name and default text used with it.
		/// </summary>
		protected override string MetaData {
			get {
				return m_metadata;
			}
		}

		protected override string DefaultReplayText {
			get {
				return "alliance_shareReplayAttack";
			}
		}

		protected override string ReplayName {
			get {
				return m_playerName;
			}
		}

		#endregion

		/// <summary>
		/// Filled in the constructor; updateData reads only indexes 0 and 1.
		/// </summary>
		private int[] m_resourcesStolen;

		private string m_metadata;
		private string m_defenderAllianceName;
		private string m_defenderAllianceInsignia;

		private string m_inputText;

		private float m_seconds;
		private bool m_win;
		private int m_ratingDelta;

		private int m_itemRevengeState;
	}
}
