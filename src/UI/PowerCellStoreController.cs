using UnityEngine;
using settings;
using utils;
using world;
using world.ui;

namespace UI
{
	/// <summary>
	/// The power cell store: a power cell (object template "powerCell") for its price in
	/// influence. Short of influence, the influence purchase opens; otherwise the cell is bought
	/// (spent, in the inventory) and the server sells it too (player/buy_promo).
	/// </summary>
	public class PowerCellStoreController : MonoBehaviour
	{
		private const string POWER_CELL = "powerCell";
		private const int INFLUENCE_INDEX = 2;

		private ObjectTemplate m_template;
		private bool m_busy = false;

		public static PowerCellStoreController Create()
		{
			GameObject go = NGUIUtils.Create("UI/Game/PowerCellStore", 1);
			return go.AddComponent<PowerCellStoreController>();
		}

		private void Start()
		{
			ObjectTemplate.Templates.TryGetValue(POWER_CELL, out m_template);
			gameObject.convertStrings();
			gameObject.setClick("Button Close", onClose);
			gameObject.setClick("Button Buy", onBuy);
			Engine.ProcessManager.setOnBack(onBack);
			NGUIUtils.setEnabled(gameObject, "Button Buy", m_template != null);
			if (m_template != null)
			{
				gameObject.setLabel("Label Price", TextUtils.getResourceString(INFLUENCE_INDEX, m_template.Price));
			}
			refresh();
		}

		private void refresh()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			gameObject.setLabel("Label Owned", player.inventoryCount(POWER_CELL).ToString());
		}

		private int[] cost()
		{
			int[] cost = new int[3];
			cost[INFLUENCE_INDEX] = m_template.Price;
			return cost;
		}

		private void onBuy()
		{
			if (m_busy || m_template == null)
			{
				return;
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] price = cost();
			if (player.canBuy(price) != Player.EBuyStatus.Success)
			{
				int[] missing = new int[3];
				missing[INFLUENCE_INDEX] = price[INFLUENCE_INDEX] - player.getResource(INFLUENCE_INDEX);
				GetResourcesController.BuyInfluence(missing, "ui:purchaseInfluence_Body", null, null, gameObject);
				return;
			}
			// Spent here first, as the server is told the resources the client holds after it.
			m_busy = true;
			player.spend(price, Player.EUpdateResourcesContext.Purchase, POWER_CELL);
			player.addToInventory(POWER_CELL, 1);
			refresh();
			if (UIDispatcher.Instance.OnUpdatePlayerUI != null)
			{
				UIDispatcher.Instance.OnUpdatePlayerUI();
			}
			net.ResponsePromise promise = rpc.Player.buy_promo(POWER_CELL, player.resources(), null);
			promise.onSuccess = delegate(object data) { m_busy = false; };
			promise.onFailure = delegate(int code) { m_busy = false; };
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onClose()
		{
			Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);
			Destroy(gameObject);
		}
	}
}
