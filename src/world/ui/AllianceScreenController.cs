using System.Collections.Generic;
using UnityEngine;
using world.alliance;
using utils;

namespace world.ui
{
	/// <summary>
	/// The alliance screen: the player's alliance (badge, name, tag, description, members by rank)
	/// or, outside one, the note that the player has none. A tap on a member opens the card.
	/// </summary>
	public class AllianceScreenController : AllianceRootController
	{
		private static int s_opened = 0;

		private System.Action m_onClosed;

		public static bool Opened { get { return s_opened > 0; } }

		public static AllianceScreenController Create(System.Action onClosed)
		{
			GameObject go = NGUIUtils.Create("UI/Alliance/AllianceScreen", UI_LAYOUT.STANDARD);
			AllianceScreenController controller = go.AddComponent<AllianceScreenController>();
			controller.m_onClosed = onClosed;
			return controller;
		}

		void Awake()
		{
			s_opened++;
		}

		protected override void Start()
		{
			base.Start();
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			Engine.ProcessManager.onBack = onBackButton;

			Alliance alliance = Alliance.PlayerAlliance;
			NGUIUtils.setEnabled(gameObject, "Label NoAlliance", alliance == null);
			NGUIUtils.setEnabled(gameObject, "Info", alliance != null);
			if (alliance == null)
			{
				NGUIUtils.setLabel(gameObject, "Label NoAlliance", Localizer.lookup("ui", "alliance_none"));
				return;
			}

			GameObject info = UnityUtils.getTransform(gameObject, "Info").gameObject;
			AllianceInfo data = alliance.Info;
			NGUIUtils.setLabel(info, "Label Name", data.Name);
			NGUIUtils.setLabel(info, "Label Tag", data.Tag);
			NGUIUtils.setLabel(info, "Label Description", data.Description);
			NGUIUtils.setLabel(info, "Label Members", data.NumMembers + "/" + data.MaxNumMembers);
			NGUIUtils.setLabel(info, "Label Rating", data.Rating.ToString());
			UI.AllianceBadge.CreateOnSprite(UnityUtils.getTransform(info, "Sprite Insignia").gameObject, data.Insignia, true);

			showMembers(alliance.Members);
		}

		// Leader first, then by rank, then by name.
		private void showMembers(MemberDirectory members)
		{
			GameObject rowTemplate = UnityUtils.getTransform(gameObject, "Member").gameObject;
			rowTemplate.SetActive(false);
			List<KeyValuePair<int, MemberEntry>> sorted = new List<KeyValuePair<int, MemberEntry>>(members);
			sorted.Sort((a, b) => a.Value.Rank != b.Value.Rank ? b.Value.Rank.CompareTo(a.Value.Rank) : string.Compare(a.Value.Info.Name, b.Value.Info.Name));
			foreach (KeyValuePair<int, MemberEntry> member in sorted)
			{
				UI.PlayerInfo player = new UI.PlayerInfo
				{
					PlayerId = member.Key,
					PlayerName = member.Value.Info.Name,
					CommandRank = member.Value.Info.CommandRank,
					AllianceId = Alliance.PlayerAlliance.Info.Id,
				};
				GameObject row = UnityUtils.copy(rowTemplate);
				row.SetActive(true);
				NGUIUtils.setLabel(row, "Label Name", player.PlayerName);
				NGUIUtils.setLabel(row, "Label Rank", member.Value.RankName);
				NGUIUtils.setLabel(row, "Label CommandRank", player.CommandRank.ToString());
				NGUIUtils.setClick(row, () => UI.PlayerCardController.Create(row, player, UI.PlayerCardController.AnchorPosition.Center, UI.PlayerCardController.ArrowPosition.Left), true);
			}
		}

		private void onBackButton(object data)
		{
			onClose();
		}

		private void onClose()
		{
			dispose();
			Destroy(gameObject);
		}

		protected override void OnDestroy()
		{
			s_opened--;
			Engine.ProcessManager.onBack = Engine.ProcessManager.DefaultOnBack;
			base.OnDestroy();
		}

		protected override void dispose()
		{
			base.dispose();
			if (m_onClosed != null)
			{
				System.Action onClosed = m_onClosed;
				m_onClosed = null;
				onClosed();
			}
		}
	}
}
