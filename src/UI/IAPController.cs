/*
 * Create builds the store prefab and sets the config, which Start reads when Unity runs it later.
 * Start puts up the blurred backdrop, sets the title, close button and back handler, then picks
 * the templates of the config's product type that have a product id the PurchaseManager accepts
 * and a positive influence amount. It sorts them by that amount and fills the prefab's cards with
 * them in order. Update advances every slot each frame. Closing puts back the default back
 * handler, disposes of the backdrop, destroys the store and raises OnStoreClosed.
 */
using System.Collections.Generic;
using Platform;
using settings;
using UnityEngine;
using utils;
using world.ui;

namespace UI
{
	/// <summary>
	/// The influence store: a card per influence pack the store knows (IAPSlot), smallest first,
	/// each with its value against the smallest. A finished purchase closes the store; closing
	/// waits while a purchase runs.
	/// </summary>
	public class IAPController : InfluenceController
	{
		/// <summary>
		/// Influence's place in a template's Amounts, the same as
		/// PlayerProto.EResourceType.InfluenceId.
		/// </summary>
		private const int INFLUENCE_INDEX = 2;

		private IAPConfig m_config;
		private List<IAPSlot> m_items = new List<IAPSlot>();
		private GameObject m_blurredBackBuffer;

		public static IAPController Create(IAPConfig config)
		{
			GameObject go = NGUIUtils.Create("UI/Game/IAPStore", 1);
			go.layer = NGUIUtils.LAYER_FOREGROUND;
			IAPController controller = go.AddComponent<IAPController>();
			controller.m_config = config;
			return controller;
		}

		private void Start()
		{
			m_blurredBackBuffer = BlurredBackBufferDeferred.Create(null);
			BlurredBackBufferDeferred blur = m_blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>();
			blur.Parent = gameObject.transform;
			blur.Depth = 0;

			// The store opens with no purchase running.
			TransactionActive = false;
			gameObject.convertStrings();
			gameObject.setLabel("Label Title", Localizer.lookup("ui", m_config.Title));
			gameObject.setClick("Button Close", onClose);
			Engine.ProcessManager.setOnBack(onBack);

			List<ObjectTemplate> packs = new List<ObjectTemplate>();
			// x is the smallest influence amount and y that pack's price; float.MaxValue lets the
			// first pack replace it. Packs of 100 at 0.99 and 500 at 3.99 give (100, 0.99). On
			// equal amounts the strict test keeps the first pack's price.
			Vector2 lowest = Vector2.one * float.MaxValue;
			foreach (ObjectTemplate template in ObjectTemplate.Templates.Values)
			{
				if (template.ProductId != null && template.ProductType == m_config.ProductType
					&& template.Amounts != null && template.Amounts.Length > INFLUENCE_INDEX && template.Amounts[INFLUENCE_INDEX] > 0
					&& PurchaseManager.isValidItem(template.ProductId))
				{
					packs.Add(template);
					if (template.Amounts[INFLUENCE_INDEX] < lowest.x)
					{
						lowest.x = template.Amounts[INFLUENCE_INDEX];
						lowest.y = (float)PurchaseManager.getPrice(template.ProductId);
					}
				}
			}
			// Ascending by influence amount, so the first card holds the smallest pack.
			packs.Sort((a, b) => a.Amounts[INFLUENCE_INDEX] - b.Amounts[INFLUENCE_INDEX]);

			List<Transform> cards = new List<Transform>();
			gameObject.getTransforms("Card", cards);
			// Packs beyond the number of cards get no card, and cards beyond the number of packs
			// are left as they are.
			for (int i = 0; i < packs.Count && i < cards.Count; ++i)
			{
				IAPSlot slot = new IAPSlot(cards[i], packs[i], lowest, NGUIUtils.LAYER_FOREGROUND_OBJECT, this);
				slot.onPurchaseFinished += onPurchaseFinished;
				m_items.Add(slot);
			}
			NGUIUtils.setEnabled(gameObject, "Label Empty", m_items.Count == 0);
		}

		private void Update()
		{
			float time = Time.deltaTime;
			foreach (IAPSlot slot in m_items)
			{
				slot.update(time);
			}
		}

		public override void SetIAPSlotStat(bool able)
		{
			foreach (IAPSlot slot in m_items)
			{
				slot.setButtonStats(able);
			}
		}

		private void onPurchaseFinished(bool success)
		{
			if (success)
			{
				onClose();
			}
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onClose()
		{
			// Close and back both do nothing while a purchase runs.
			if (TransactionActive)
			{
				return;
			}
			Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);
			// The backdrop (a child of the store) gives the HUD back before it goes with the store.
			disposeBackBuffer();
			// Destroy takes effect at the end of the frame, so OnStoreClosed still runs with the
			// store in place.
			Destroy(gameObject);
			if (UIDispatcher.Instance.OnStoreClosed != null)
			{
				UIDispatcher.Instance.OnStoreClosed();
			}
		}

		private void disposeBackBuffer()
		{
			if (m_blurredBackBuffer != null)
			{
				BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
				m_blurredBackBuffer = null;
			}
		}

		private void OnDestroy()
		{
			// Covers a store destroyed without onClose; the null check makes a second dispose do
			// nothing.
			disposeBackBuffer();
			m_items.Clear();
		}
	}
}
