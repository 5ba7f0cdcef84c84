using UnityEngine;
using utils;

namespace world.ui
{
	/// <summary>
	/// The HUD's command rank button: shows the rank, and a badge once the rank may be upgraded.
	/// </summary>
	public class CommandRankButton
	{
		private GameObject m_button;

		public CommandRankButton()
		{
			m_button = UnityUtils.getTransform(NGUIUtils.HUD, "CommandRank Button").gameObject;
			WorldDispatcher.instance.OnCommandRankUpdated += refresh;
			refresh();
		}

		public void dispose()
		{
			if (WorldDispatcher.instance != null)
			{
				WorldDispatcher.instance.OnCommandRankUpdated -= refresh;
			}
			m_button = null;
		}

		private void refresh()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			NGUIUtils.setLabel(m_button, "Label", player.CommandRank.ToString());
			NGUIUtils.setEnabled(m_button, "Badge", LevelChooseController.allowPlayerToUpgradeCommandRank());
		}
	}
}
