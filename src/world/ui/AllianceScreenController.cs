using System.Collections.Generic;
using UnityEngine;
using world.alliance;
using utils;

namespace world.ui
{
	/// <summary>
	/// The alliance screen. "Info" shows an alliance (badge, name, tag, description, members by
	/// rank): the player's own, with Leave and, on each member the player outranks, Promote, Demote
	/// and Kick as his rights allow; or another one (opened by id, or tapped in the list), with Join
	/// (an open alliance) or Apply (one that asks) while the player is in none. "Browse" lists the
	/// alliances (Input Search narrows them by name or tag); "Create" founds one, at its cost.
	/// A tap on a member opens the card.
	/// </summary>
	public class AllianceScreenController : AllianceRootController
	{
		private static int s_opened = 0;

		private System.Action m_onClosed;
		private string m_allianceId;
		private Alliance m_shown;
		// The alliance shown is another than the player's own.
		private bool m_other;
		private GameObject m_memberTemplate;
		private GameObject m_allianceTemplate;
		private List<GameObject> m_rows = new List<GameObject>();
		private List<GameObject> m_allianceRows = new List<GameObject>();

		public static bool Opened { get { return s_opened > 0; } }

		// allianceId: the alliance to show first (null: the player's own).
		public static AllianceScreenController Create(System.Action onClosed, object allianceId = null)
		{
			GameObject go = NGUIUtils.Create("UI/Alliance/AllianceScreen", UI_LAYOUT.STANDARD);
			AllianceScreenController controller = go.AddComponent<AllianceScreenController>();
			controller.m_onClosed = onClosed;
			controller.m_allianceId = allianceId as string;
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

			m_memberTemplate = UnityUtils.getTransform(gameObject, "Member").gameObject;
			m_memberTemplate.SetActive(false);
			m_allianceTemplate = UnityUtils.getTransform(gameObject, "Alliance").gameObject;
			m_allianceTemplate.SetActive(false);

			GameObject info = UnityUtils.getTransform(gameObject, "Info").gameObject;
			NGUIUtils.setClick(info, "Button Leave", onLeave);
			NGUIUtils.setClick(info, "Button Join", onJoin);
			NGUIUtils.setClick(info, "Button Apply", onApply);

			UIInput search = gameObject.getWidget<UIInput>("Input Search");
			EventDelegate.Add(search.onSubmit, delegate { Alliance.search(search.value, showAlliances); });
			GameObject create = UnityUtils.getTransform(gameObject, "Create").gameObject;
			create.getWidget<UIInput>("Input Name");
			create.getWidget<UIInput>("Input Tag");
			int[] cost = settings.Settings.AllianceCreateCost ?? new int[3];
			NGUIUtils.setLabel(create, "Label Cost", cost[0] + " / " + cost[1] + " / " + cost[2]);
			NGUIUtils.setClick(create, "Button Create", onCreate);

			Alliance.onAllianceChanged += onAllianceChanged;
			Alliance.search(null, showAlliances);
			if (m_allianceId != null && (Alliance.PlayerAlliance == null || Alliance.PlayerAlliance.Info.Id != m_allianceId))
			{
				Alliance.read(m_allianceId, show);
			}
			else
			{
				show(Alliance.PlayerAlliance);
			}
		}

		private bool isOwn(Alliance alliance)
		{
			return alliance != null && Alliance.PlayerAlliance != null && alliance.Info.Id == Alliance.PlayerAlliance.Info.Id;
		}

		private void onAllianceChanged()
		{
			if (!m_other || Alliance.PlayerAlliance != null)
			{
				show(Alliance.PlayerAlliance);
			}
		}

		// The alliance in Info (null: the note that the player has none, and the way to found one).
		private void show(Alliance alliance)
		{
			m_shown = alliance;
			m_other = alliance != null && !isOwn(alliance);
			bool none = Alliance.PlayerAlliance == null;
			NGUIUtils.setEnabled(gameObject, "Label NoAlliance", none && alliance == null);
			NGUIUtils.setEnabled(gameObject, "Info", alliance != null);
			NGUIUtils.setEnabled(gameObject, "Create", none);
			foreach (GameObject row in m_rows)
			{
				Destroy(row);
			}
			m_rows.Clear();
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
			NGUIUtils.setLabel(info, "Label Level", data.InvitationalLevel.ToString());
			UI.AllianceBadge.CreateOnSprite(UnityUtils.getTransform(info, "Sprite Insignia").gameObject, data.Insignia, true);
			NGUIUtils.setEnabled(info, "Button Leave", isOwn(alliance));
			NGUIUtils.setEnabled(info, "Button Join", none && data.InvitationalLevel == InvitationalLevel.Open);
			NGUIUtils.setEnabled(info, "Button Apply", none && data.InvitationalLevel == InvitationalLevel.QueryOnly);

			showMembers(alliance);
		}

		// Leader first, then by rank, then by name.
		private void showMembers(Alliance alliance)
		{
			int self = net.CYTATEC.instance.getUserId();
			bool own = isOwn(alliance);
			MemberEntry me;
			AllianceRank myRank = own && alliance.Members.TryGetValue(self, out me) ? me.Rank : AllianceRank.none;
			List<KeyValuePair<int, MemberEntry>> sorted = new List<KeyValuePair<int, MemberEntry>>(alliance.Members);
			sorted.Sort((a, b) => a.Value.Rank != b.Value.Rank ? b.Value.Rank.CompareTo(a.Value.Rank) : string.Compare(a.Value.Info.Name, b.Value.Info.Name));
			foreach (KeyValuePair<int, MemberEntry> member in sorted)
			{
				UI.PlayerInfo player = new UI.PlayerInfo
				{
					PlayerId = member.Key,
					PlayerName = member.Value.Info.Name,
					CommandRank = member.Value.Info.CommandRank,
					AllianceId = alliance.Info.Id,
				};
				GameObject row = UnityUtils.copy(m_memberTemplate);
				row.name = "Member " + player.PlayerName;
				row.SetActive(true);
				m_rows.Add(row);
				NGUIUtils.setLabel(row, "Label Name", player.PlayerName);
				NGUIUtils.setLabel(row, "Label Rank", member.Value.RankName ?? member.Value.Rank.ToString());
				NGUIUtils.setLabel(row, "Label CommandRank", player.CommandRank.ToString());
				NGUIUtils.setClick(row, () => UI.PlayerCardController.Create(row, player, UI.PlayerCardController.AnchorPosition.Center, UI.PlayerCardController.ArrowPosition.Left), true);

				// Only over a lower rank: promote up to one below the player's own rank.
				AllianceRank rank = member.Value.Rank;
				bool below = own && member.Key != self && rank < myRank;
				bool promote = below && alliance.memberHasRight(self, AllianceRight.RIGHT_PROMOTE);
				NGUIUtils.setEnabled(row, "Button Promote", promote && rank + 1 < myRank);
				NGUIUtils.setEnabled(row, "Button Demote", promote && rank > AllianceRank.member);
				NGUIUtils.setEnabled(row, "Button Kick", below && alliance.memberHasRight(self, AllianceRight.RIGHT_KICK));
				int id = member.Key;
				NGUIUtils.setClick(row, "Button Promote", () => alliance.promote(id, onResult));
				NGUIUtils.setClick(row, "Button Demote", () => alliance.demote(id, onResult));
				NGUIUtils.setClick(row, "Button Kick", () => alliance.kick(id, onResult));
			}
		}

		// The list of alliances: a tap shows one in Info.
		private void showAlliances(List<AllianceInfo> alliances)
		{
			if (this == null) return;
			foreach (GameObject row in m_allianceRows)
			{
				Destroy(row);
			}
			m_allianceRows.Clear();
			foreach (AllianceInfo info in alliances)
			{
				GameObject row = UnityUtils.copy(m_allianceTemplate);
				row.name = "Alliance " + info.Name;
				row.SetActive(true);
				m_allianceRows.Add(row);
				NGUIUtils.setLabel(row, "Label Name", info.Name + " [" + info.Tag + "]");
				NGUIUtils.setLabel(row, "Label Members", info.NumMembers + "/" + info.MaxNumMembers);
				NGUIUtils.setLabel(row, "Label Rating", info.Rating.ToString());
				NGUIUtils.setLabel(row, "Label Level", info.InvitationalLevel.ToString());
				string id = info.Id;
				NGUIUtils.setClick(row, () => Alliance.read(id, show), true);
			}
			Debug.Log("[alliance] " + alliances.Count + " alliances listed");
		}

		// After an action: the popup of a refusal; the list shows the counts as they are now.
		private void onResult(AllianceResult result)
		{
			if (!result.isOK())
			{
				UI.JoinFlowHelper.showPopup(null, Localizer.lookup("notices", "alliance_action_failed"));
			}
			Alliance.search(null, showAlliances);
		}

		private void onLeave()
		{
			Alliance.PlayerAlliance.leave(onResult);
		}

		private void onJoin()
		{
			UI.JoinFlowHelper.startJoin(m_shown.Info.Id, delegate(bool success)
			{
				if (success)
				{
					celebration.JoinedAllianceController.Create(Alliance.PlayerAlliance.Info, new GameObject[] { gameObject });
				}
			});
		}

		private void onApply()
		{
			Alliance.apply(m_shown.Info.Id, null, delegate(AllianceResult result)
			{
				UI.JoinFlowHelper.showPopup(null, Localizer.lookup("notices", result.isOK() ? "alliance_apply_sent" : "alliance_action_failed", Localizer.sub("name", m_shown.Info.Name)));
			});
		}

		// The name and tag are checked here (filled, passing the text filter) and by the server
		// (length, not taken); the cost is checked against the player's resources first.
		private void onCreate()
		{
			GameObject create = UnityUtils.getTransform(gameObject, "Create").gameObject;
			string name = create.getWidget<UIInput>("Input Name").value;
			string tag = create.getWidget<UIInput>("Input Tag").value;
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(tag) || !TextRegexManager.nickNamePass(name) || !TextRegexManager.nickNamePass(tag))
			{
				UI.JoinFlowHelper.showPopup(null, Localizer.lookup("notices", "alliance_name_invalid"));
				return;
			}
			if (player.canBuy(settings.Settings.AllianceCreateCost) != world.Player.EBuyStatus.Success)
			{
				UI.JoinFlowHelper.showPopup(null, Localizer.lookup("notices", "alliance_create_noCash"));
				return;
			}
			Alliance.create(name, tag, null, "insignia01", InvitationalLevel.Open, delegate(AllianceResult result)
			{
				if (!result.isOK())
				{
					UI.JoinFlowHelper.showPopup(null, Localizer.lookup("notices", "alliance_create_failed"));
					return;
				}
				Alliance.search(null, showAlliances);
			});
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
			Alliance.onAllianceChanged -= onAllianceChanged;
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
