/*
 * Base for inbox rows about another player. The constructor reads that player's id, name, command
 * rank, rating and alliance, using "tai"/"tan" for Attack and "aai"/"aan" for every other topic.
 * updateData makes the log rung open a player card when clicked. The helpers fill the win/loss,
 * alliance name and badge in the active rung. Subclasses supply MetaData, DefaultReplayText and
 * ReplayName and call addShareReplay to offer sharing a replay in alliance chat through a yes/no
 * popup with editable text.
 */
using System.IO;
using System.Collections.Generic;

using Engine;
using utils;
using settings;

using UI;


namespace world.ui
{
	public class PlayerCardInboxItemHandler : InboxItemHandler
	{
		/// <summary>
		/// Filled once from "data" in the constructor.
		/// </summary>
		protected int m_playerId;
		protected string m_playerName;
		protected int m_commandRank;
		protected int m_rating;
		protected string m_allianceId;
		protected string m_allianceName;

		public PlayerCardInboxItemHandler(object messageData, InboxTopic topic)
			: base(messageData)
		{
			Dictionary<string, object> objData = (Dictionary<string, object>)messageData;
			Dictionary<string, object> itemData = (Dictionary<string, object>)objData["data"];

			m_playerId = SettingsReader.getPossibleInt(itemData, "i");
			m_playerName = SettingsReader.getPossibleString(itemData, "n");
			m_commandRank = SettingsReader.getPossibleInt(itemData, "cr");

			if (topic == InboxTopic.Attack)
			{
				m_allianceId = SettingsReader.getPossibleString(itemData, "tai");
				m_allianceName = SettingsReader.getPossibleString(itemData, "tan");
			}
			else
			{
				m_allianceId = SettingsReader.getPossibleString(itemData, "aai");
				m_allianceName = SettingsReader.getPossibleString(itemData, "aan");
			}

			m_rating = SettingsReader.getPossibleInt(itemData, "rt");
		}

		/// <summary>
		/// Hooks the row's RungLog directly, so the click works before any topic is chosen; rows
		/// without that child get no click.
		/// </summary>
		public override void updateData(UnityEngine.Transform container)
		{
			base.updateData(container);

			UnityEngine.Transform clickTrans = UnityUtils.getTransform(container.gameObject, "RungLog");
			if (clickTrans != null)
			{
				NGUIUtils.setClick(clickTrans.gameObject, onPlayerShowPlayerCard, true);
			}
		}

		/// <summary>
		/// Shows exactly one of You Won and You Lost, and sets both labels from the given keys
		/// under the ui namespace.
		/// </summary>
		protected virtual void setWinLoss(bool win, string sWin, string sLoss)
		{
			UnityEngine.Transform win_object = UnityUtils.getTransform(m_activeTransform.gameObject, "You Won");
			UnityEngine.Transform loss_object = UnityUtils.getTransform(m_activeTransform.gameObject, "You Lost");

			win_object.gameObject.SetActive(win);
			loss_object.gameObject.SetActive(!win);

			NGUIUtils.setLabel(win_object.gameObject, "Label", Localizer.lookup("ui:" + sWin));
			NGUIUtils.setLabel(loss_object.gameObject, "Label", Localizer.lookup("ui:" + sLoss));
		}

		/// <summary>
		/// A null name hides the alliance sprite. A null insignia hides the badge; otherwise the
		/// badge is built on the Sprite Level object and shown.
		/// </summary>
		protected virtual void setAlliance(string name, string insignia)
		{
			UnityEngine.Transform allianceTransform = UnityUtils.getTransform(m_activeTransform.gameObject, "Sprite Alliance");
			if (name != null)
			{
				allianceTransform.gameObject.SetActive(true);
				NGUIUtils.setLabel(allianceTransform.gameObject, "Label Alliance", name);
			}
			else
			{
				allianceTransform.gameObject.SetActive(false);
			}

			UnityEngine.Transform allianceInsigniaTransform = UnityUtils.getTransform(m_activeTransform.gameObject, "Sprite Level");

			if (insignia != null)
			{
				AllianceBadge.CreateOnSprite(allianceInsigniaTransform.gameObject, insignia, true);
				AllianceBadge.showBadge(allianceInsigniaTransform, true);
			}
			else
			{
				AllianceBadge.showBadge(allianceInsigniaTransform, false);
			}
		}

		virtual protected void onPlayerShowPlayerCard()
		{
			var player = new PlayerInfo
			{
				PlayerId = m_playerId,
				PlayerName = m_playerName,
				AllianceId = m_allianceId,
				CommandRank = m_commandRank,
			};

			UI.PlayerCardController.Create(m_activeTransform.gameObject, player, UI.PlayerCardController.AnchorPosition.Center, UI.PlayerCardController.ArrowPosition.Left);
		}

		/// <summary>
		/// All three default to null; subclasses that call addShareReplay override them.
		/// </summary>
		protected virtual string MetaData { get { return null; } }
		protected virtual string DefaultReplayText { get { return null; } }
		protected virtual string ReplayName { get { return null; } }

		/// <summary>
		/// Button03 and its share handler are set up only for players in an alliance; otherwise
		/// Button03 keeps its current state.
		/// </summary>
		protected void addShareReplay()
		{
            if(world.alliance.Alliance.PlayerAlliance != null)
            {
                m_button03.gameObject.SetActive(true);
                NGUIUtils.setClick(m_activeTransform.gameObject, "Button03", onShareReplay);      
            }
		}



		/// <summary>
		/// Alliance info is captured when the popup opens, and its insignia fills the popup badge.
		/// The default text is also the starting input. OnResult passes the popup itself as data so
		/// onReplay can read the edited text.
		/// </summary>
		private void onShareReplay()
		{
			Dictionary<string, string> subs = Localizer.sub("value", ReplayName);
			string defaultText = Localizer.lookup("notices", DefaultReplayText, subs);
			world.alliance.AllianceInfo info = world.alliance.Alliance.PlayerAlliance.Info;
			
			var popup = new PopupLayer(defaultText, PopupLayer.EType.YesNo, onReplay, null, true);
			popup.InputStartText = defaultText;
			popup.Header = Localizer.lookup("notices", "alliance_shareReplayHeader");
			popup.OnResult = (result, data) =>
			{
				onReplay(result, popup);
			};
			popup.Insert = (trans) =>
			{
				setInsignia(trans, info.Insignia);
			};
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}

		/// <summary>
		/// Only Yes shares: the metadata and the edited input go to alliance chat, and a
		/// confirmation banner is then shown.
		/// </summary>
		private void onReplay(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes)
			{
				var popup = (PopupLayer)data;
				ChatSystem.AllianceChatAdapter.OnShareReplay(MetaData, popup.getCurrentInput());
				var banner = new BannerLayer(Localizer.lookup("notices", "alliance_replay_share_conf"), null, null);
				banner.AdditionalCameras = new List<UnityEngine.Camera>() { NGUIUtils.UiCam };
				LayerManager.Current.addLayer(banner);
			}
		}

		private void setInsignia(UnityEngine.Transform trans, string allianceInsignia)
		{
			AllianceBadge.CreateForPopup(trans, allianceInsignia);
		}
	}
}
