using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The command rank upgrade popup: the rank now and the next, and the upgrade button. The
	/// server checks and takes the cost (player/upgrade_rank); the player is then read back from
	/// it, so the new rank and resources are the server's.
	/// </summary>
	public class UpgradeRankController : MonoBehaviour
	{
		public LevelLayer.OnEvent OnClosed;

		private bool m_busy = false;
		private bool m_success = false;

		/// <summary>
		/// True past rank 1, once the upgrade request tutorial step is done, or while the upgrade
		/// intro should show.
		/// </summary>
		public static bool allowPlayerToUpgradeCommandRank()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return player.CommandRank > 1 ||
				player.TutorialData.isDone(Constants.eTutorial.CommRankUpgradeRequestSent) ||
				Tutorial.shouldShowCommandRankUpgradeIntro();
		}

		void Start()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setLabel(gameObject, "Label Rank", player.CommandRank.ToString());
			NGUIUtils.setLabel(gameObject, "Label NextRank", (player.CommandRank + 1).ToString());
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.setClick(gameObject, "Button Upgrade", onUpgrade);
			ProcessManager.setOnBack(onBack);
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onUpgrade()
		{
			if (m_busy)
			{
				return;
			}
			m_busy = true;
			NGUIUtils.setButtonEnable(gameObject, "Button Upgrade", false);
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			net.ResponsePromise promise = rpc.Player.upgrade_rank(player.CommandRank, player.resources());
			promise.onSuccess = onUpgraded;
			promise.onFailure = onFailed;
		}

		private void onUpgraded(object data)
		{
			net.ResponsePromise promise = rpc.User.read(net.CYTATEC.instance.getUserId());
			promise.onSuccess = onPlayerRead;
			promise.onFailure = onFailed;
		}

		// { "data": { "player": ... } }, as user/read answers.
		private void onPlayerRead(object userData)
		{
			Dictionary<string, object> data = (userData as Dictionary<string, object>)["data"] as Dictionary<string, object>;
			Player.load(data["player"], UserSerialization.ELocation.Home);
			m_success = true;
			if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnCommandRankUpdated != null)
			{
				WorldDispatcher.instance.OnCommandRankUpdated();
			}
			onClose();
		}

		private void onFailed(int code)
		{
			m_busy = false;
			NGUIUtils.setButtonEnable(gameObject, "Button Upgrade", true);
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "commandRank_upgradeFailed"), PopupLayer.EType.Ok);
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}

		private void onClose()
		{
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
			if (OnClosed != null)
			{
				OnClosed(m_success);
			}
		}
	}
}
