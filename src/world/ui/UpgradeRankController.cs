/*
 * Start shows the rank and the next rank's cost. onUpgrade spends the cost on the client. When
 * that fails for lack of cash, it opens the resource purchase flow, and that flow's Success
 * retries onUpgrade. Otherwise it sends the request. On success the user record is read back and
 * the rank set from it, and then the screen closes with success. On a refusal the cost is refunded
 * and a notice shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The command rank upgrade popup: the rank now and the next, what it costs, and the upgrade
	/// button. The cost is spent here and the server checks and takes it too (player/upgrade_rank);
	/// the new rank is then read back from the user record (user/read), so it is the server's.
	/// </summary>
	public class UpgradeRankController : MonoBehaviour
	{
		/// <summary>
		/// Indexed like the cost array: label i shows cost[i].
		/// </summary>
		private static readonly string[] COST_LABELS = { "Label Cost Phazon", "Label Cost Credits", "Label Cost Merits" };

		/// <summary>
		/// Gets m_success on close, which is true only once the new rank has been read back.
		/// </summary>
		public LevelLayer.OnEvent OnClosed;

		/// <summary>
		/// Set while a request is out, so taps cannot send a second one; it is cleared only on a
		/// refusal.
		/// </summary>
		private bool m_busy = false;
		private bool m_success = false;
		private int[] m_cost;

		void Start()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setLabel(gameObject, "Label Rank", player.CommandRank.ToString());
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.setClick(gameObject, "Button Upgrade", onUpgrade);
			ProcessManager.setOnBack(onBack);
			// Past the highest rank there is nothing to buy.
			m_cost = BalanceSettings.getCommandRankCost(player.CommandRank);
			// A null cost also makes onUpgrade return at once.
			NGUIUtils.setButtonEnable(gameObject, "Button Upgrade", m_cost != null);
			if (m_cost != null)
			{
				// For example, rank 3 shows 4 here.
				NGUIUtils.setLabel(gameObject, "Label NextRank", (player.CommandRank + 1).ToString());
				for (int i = 0; i < COST_LABELS.Length; i++)
				{
					TextUtils.setResourceLabel(gameObject, m_cost, i, COST_LABELS[i]);
				}
			}
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onUpgrade()
		{
			if (m_busy || m_cost == null)
			{
				return;
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// On NoCash nothing is sent; the purchase flow reports Success only once the lacking
			// resources are held, and onPurchasedResources then runs this method again to spend.
			if (player.spend(m_cost, Player.EUpdateResourcesContext.CommandRank) == Player.EBuyStatus.NoCash)
			{
				// UiCam is handed over as an extra camera for the purchase screen's blurred
				// backdrop.
				PurchaseResourcesController.Create(m_cost, "notices:commandRank_noCash", onPurchasedResources, null, "commandRank", null, new List<Camera> { NGUIUtils.UiCam });
				return;
			}
			m_busy = true;
			NGUIUtils.setButtonEnable(gameObject, "Button Upgrade", false);
			// The resources are read after spend, so the server gets the balance with the cost
			// already taken.
			net.ResponsePromise promise = rpc.Player.upgrade_rank(player.CommandRank, player.resources());
			player.TutorialData.complete(Constants.eTutorial.CommRankUpgradeRequestSent, true);
			promise.onSuccess = onUpgraded;
			promise.onFailure = onFailed;
		}

		private void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
		{
			if (result == PurchaseResourcesController.EResult.Success)
			{
				onUpgrade();
			}
		}

		private void onUpgraded(object data)
		{
			LevelChooseController.onUpgradeRankSuccess(data);
			net.ResponsePromise promise = rpc.User.read(net.CYTATEC.instance.getUserId());
			promise.onSuccess = onPlayerRead;
		}

		// { "data": { "player": { "command_rank": ... } } }, as user/read answers.
		private void onPlayerRead(object userData)
		{
			Dictionary<string, object> data = (userData as Dictionary<string, object>)["data"] as Dictionary<string, object>;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// The server's rank overwrites the local one.
			player.CommandRank = SettingsReader.getPossibleInt((Dictionary<string, object>)data["player"], "command_rank");
			Debug.Log("[rank] command rank " + player.CommandRank);
			StatsManager.advance_command_rank(player.CommandRank);
			m_success = true;
			if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnCommandRankUpdated != null)
			{
				WorldDispatcher.instance.OnCommandRankUpdated();
			}
			onClose();
		}

		// The server refused: what was spent comes back.
		private void onFailed(int code)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			for (int i = 0; i < m_cost.Length; i++)
			{
				// Each resource of the cost is added back, undoing the spend made in onUpgrade.
				player.updateResources(i, m_cost[i], Player.EUpdateResourcesContext.CommandRank, null);
			}
			Debug.Log("[rank] upgrade refused (" + code + ")");
			m_busy = false;
			// The button comes back on, so the player can try again.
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
