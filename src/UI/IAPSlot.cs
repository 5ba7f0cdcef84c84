using Platform;
using settings;
using UnityEngine;
using utils;
using world.ui;

namespace UI
{
	// The card of one influence pack: its amount, price and value against the smallest pack, and
	// the buy button that runs the purchase through PurchaseManager.
	public class IAPSlot
	{
		public delegate void OnPurchaseFinished(bool success);
		public event OnPurchaseFinished onPurchaseFinished;

		private const int INFLUENCE_INDEX = 2;

		private GameObject m_card;
		private ObjectTemplate m_template;
		private InfluenceController m_controller;
		private UIButton m_button;
		private bool m_purchasing = false;

		// lowest holds the smallest pack's amount (x) and price (y); float.MaxValue when there is none.
		public IAPSlot(Transform card, ObjectTemplate template, Vector2 lowest, int layer, InfluenceController controller)
		{
			m_card = card.gameObject;
			m_template = template;
			m_controller = controller;

			int amount = template.Amounts[INFLUENCE_INDEX];
			m_card.setLabel("Label Amount", TextUtils.getResourceString(INFLUENCE_INDEX, amount));
			m_card.setLabel("Label Price", PurchaseManager.getLocalizedPrice(template.ProductId));

			// The bonus is how much more influence per unit of money than the smallest pack gives.
			float price = (float)PurchaseManager.getPrice(template.ProductId);
			int bonus = 0;
			if (price > 0 && lowest.y > 0 && lowest.x < float.MaxValue)
				bonus = Mathf.RoundToInt((amount / price) / (lowest.x / lowest.y) * 100) - 100;
			Transform bonusLabel = m_card.getTransform("Label Bonus");
			bonusLabel.gameObject.SetActive(bonus > 0);
			if (bonus > 0)
				m_card.setLabel("Label Bonus", Localizer.lookup("ui", "genericPercent", Localizer.sub("value", bonus.ToString())));

			setLayer(m_card.getTransform("Icon"), layer);

			m_button = m_card.getWidget<UIButton>("Button Buy");
			m_card.setClick("Button Buy", onBuy);
		}

		public void setButtonStats(bool able)
		{
			m_button.isEnabled = able;
		}

		// Watches the purchase started by this card: PurchaseManager clears busy when the order is
		// refused, cancelled or handed over for verification.
		public void update(float deltaTime)
		{
			if (!m_purchasing || PurchaseManager.busy)
				return;

			m_purchasing = false;
			m_controller.TransactionActive = false;
			m_controller.SetIAPSlotStat(true);

			bool success = !PurchaseManager.lastTransactionCancelled
				&& PurchaseManager.lastTransactionFailureCode == 0
				&& PurchaseManager.lastTransactionFailureMessage == null;
			Debug.Log("[IAPSlot] purchase of " + m_template.ProductId + (success ? " finished" : " failed"));
			if (onPurchaseFinished != null)
				onPurchaseFinished(success);
		}

		private void onBuy()
		{
			if (m_controller.TransactionActive || PurchaseManager.busy)
				return;

			m_controller.TransactionActive = true;
			m_controller.SetIAPSlotStat(false);
			m_purchasing = true;
			PurchaseManager.buy(m_template.ProductId);
		}

		private static void setLayer(Transform t, int layer)
		{
			t.gameObject.layer = layer;
			foreach (Transform child in t)
				setLayer(child, layer);
		}
	}
}
