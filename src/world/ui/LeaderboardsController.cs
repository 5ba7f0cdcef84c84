/*
 * Builds the screen from a hidden row template and fills it when the server answers a
 * leaderboard/top call for type "rating". Each entry becomes a copy of the template labelled with
 * its place, and a tap on it opens a player card built from the entry. Close and the back key both
 * dispose, which closes any open card and runs the callback once, and then destroy the screen;
 * OnDestroy restores the default back handler.
 */
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The leaderboards: the best players by rating (leaderboard/top), one row each with rank,
	/// name, command rank, rating and alliance. A tap on a row opens the player's card.
	/// </summary>
	public class LeaderboardsController : AllianceRootController
	{
		private System.Action m_onClosed;
		private GameObject m_rowTemplate;

		public static LeaderboardsController Create(System.Action onClosed)
		{
			GameObject go = NGUIUtils.Create("UI/Game/Leaderboards", UI_LAYOUT.STANDARD);
			LeaderboardsController controller = go.AddComponent<LeaderboardsController>();
			controller.m_onClosed = onClosed;
			return controller;
		}

		protected override void Start()
		{
			base.Start();
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "leaderboards_Title"));
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			Engine.ProcessManager.onBack = onBackButton;

			Transform table = UnityUtils.getTransform(gameObject, "Table");
			m_rowTemplate = UnityUtils.getTransform(table.gameObject, "Row").gameObject;
			m_rowTemplate.SetActive(false);

			// The answer arrives later, in onLeaderboard.
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("type", "rating");
			net.ResponsePromise promise = net.CYTATEC.instance.call("leaderboard", "top", args);
			promise.onSuccess = onLeaderboard;
		}

		// [{"i": user id, "n": name, "cr": command rank, "r": rating, "a": alliance id, "an": its name}, ...] best first.
		private void onLeaderboard(object data)
		{
			List<object> entries = data as List<object>;
			// A destroyed template compares equal to null under Unity's rules, so an answer that
			// arrives after the screen closed adds no rows.
			if (m_rowTemplate == null || entries == null)
			{
				return;
			}
			// The place shown is the index plus one, counted before entries are skipped. A
			// non-dictionary entry therefore leaves a gap: for entries [A, junk, B], A shows as 1
			// and B as 3.
			for (int i = 0; i < entries.Count; ++i)
			{
				Dictionary<string, object> entry = entries[i] as Dictionary<string, object>;
				if (entry == null)
				{
					continue;
				}
				UI.PlayerInfo info = new UI.PlayerInfo
				{
					PlayerId = SettingsReader.getPossibleInt(entry, "i"),
					PlayerName = SettingsReader.getPossibleString(entry, "n"),
					CommandRank = SettingsReader.getPossibleInt(entry, "cr"),
					AllianceId = SettingsReader.getPossibleString(entry, "a"),
				};
				GameObject row = UnityUtils.copy(m_rowTemplate);
				row.SetActive(true);
				NGUIUtils.setLabel(row, "Label Rank", (i + 1).ToString());
				NGUIUtils.setLabel(row, "Label Name", info.PlayerName);
				NGUIUtils.setLabel(row, "Label CommandRank", info.CommandRank.ToString());
				NGUIUtils.setLabel(row, "Label Rating", SettingsReader.getPossibleInt(entry, "r").ToString());
				NGUIUtils.setLabel(row, "Label Alliance", SettingsReader.getPossibleString(entry, "an"));
				// The row and info are declared inside the loop body, so each lambda captures its
				// own pair and each row opens its own player.
				NGUIUtils.setClick(row, () => UI.PlayerCardController.Create(row, info, UI.PlayerCardController.AnchorPosition.Center, UI.PlayerCardController.ArrowPosition.Left), true);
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
			Engine.ProcessManager.onBack = Engine.ProcessManager.DefaultOnBack;
			base.OnDestroy();
		}

		protected override void dispose()
		{
			base.dispose();
			if (m_onClosed != null)
			{
				// The callback is cleared before it runs, so reaching dispose again, through the
				// callback or a second close, runs nothing more.
				System.Action onClosed = m_onClosed;
				m_onClosed = null;
				onClosed();
			}
		}
	}
}
