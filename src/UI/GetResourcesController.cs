/*
 * Builds the influence purchase popup over a blurred copy of the screen behind it. BuyInfluence
 * creates the prefab, attaches this controller and stores the request. Start then collects the
 * influence templates, sorts them against the required amount and binds one to each card as an
 * IAPSlot. A finished purchase or the close button goes through close. close reports the result
 * and the caller's data to the OnEvent callback, then destroys the screen. close does nothing
 * while a transaction is active.
 */
using Engine.audio;
using Platform;
using daltezo.chat;
using net;
using rpc;
using settings;
using System;
using System.Collections.Generic;
using UnityEngine;
using utils;
using world;
using world.ui;

namespace UI
{
	public class GetResourcesController : InfluenceController
	{
		public delegate void OnEvent(bool success, object data);

		/// <summary>
		/// Position of influence inside the per-resource amount arrays, used for both the required
		/// amounts and the template amounts.
		/// </summary>
		private const int INFLUENCE_INDEX = 2;

        /// <summary>
        /// Set by the caller before Start runs. When it is non-null, the title lists these
        /// resources instead of showing the generic header.
        /// </summary>
        public int[] MissingResources;
        private List<IAPSlot> m_items;
		
		private int[] m_amountRequired;
		private GameObject m_screen;
		private GameObject m_blurredBackBuffer;
		private GameObject m_target;
		/// <summary>
		/// x is the smallest influence amount offered and y is its price. It is filled by addItems
		/// and handed to every slot.
		/// </summary>
		private Vector2 m_lowest;
		private OnEvent m_onEvent;
		private string m_body;
		private object m_data;

		/// <summary>
		/// Start runs on a later frame, so the returned controller can still be configured, for
		/// example MissingResources, before the UI is built.
		/// </summary>
		static public GetResourcesController BuyInfluence(int[] amountRequired, string body, OnEvent onEvent, object data, GameObject target)
		{
			GameObject go = NGUIUtils.Create("UI/Game/ResourcePurchase", 1);
			go.layer = NGUIUtils.LAYER_FOREGROUND;

			go.transform.localPosition = new Vector3(0, 0, -100);
			GetResourcesController controller = go.AddComponent<GetResourcesController>();
			controller.m_amountRequired = amountRequired;
			controller.m_screen = go;
			controller.m_onEvent = onEvent;
			controller.m_data = data;
			controller.m_body = body;
            controller.m_target = target;
			return controller;
		}
		private void Start()
		{
            m_blurredBackBuffer = BlurredBackBufferDeferred.Create(m_target);
			BlurredBackBufferDeferred bbbe = m_blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>();
			bbbe.Parent = gameObject.transform;
			bbbe.Depth = 0;

            TransactionActive = false;
            m_screen.convertStrings();

			m_screen.setLabel("Label Body", Localizer.lookup(m_body, Localizer.sub("value", m_amountRequired[INFLUENCE_INDEX].ToString())));
			m_screen.setClick("Button Close", onClose);
            NGUIUtils.enableItemCamera(true, true);

			List<Transform> cardList = new List<Transform>();
			m_screen.getTransforms("Card", cardList);
            List<ObjectTemplate> items = this.addItems();
            m_items = new List<IAPSlot>(items.Count);
			// Only as many templates as there are cards are shown. Extra templates are dropped and
			// extra cards stay unbound.
			for (int i = 0; i < items.Count && i < cardList.Count; ++i)
			{
                IAPSlot slot = new IAPSlot(cardList[i], items[i], m_lowest, NGUIUtils.LAYER_FOREGROUND_OBJECT, this);
                slot.onPurchaseFinished += onPurchaseFinished;
                m_items.Add(slot);
			}	

            if (MissingResources != null)
                m_screen.setLabel("Label Title", Localizer.lookup("ui", "purchaseResources_title", PurchaseResourcesController.getSubs(MissingResources)));
            else
                m_screen.setLabel("Label Title", Localizer.lookup("ui", "influencePurchase_Common_Header", null));
		}
        private void Update()
        {
            float time = Time.deltaTime;
            foreach (var slot in m_items)
                slot.update(time);
        }
        private List<ObjectTemplate> addItems()
        {
            List<ObjectTemplate> items = new List<ObjectTemplate>();
            // Starting at float.MaxValue makes the first qualifying template set both fields. Only
            // a strictly smaller amount replaces it, so on a tie the first template keeps its
            // price.
            m_lowest = Vector2.one * float.MaxValue;
            foreach (var template in ObjectTemplate.Templates)
            {
                // Only templates with a product id, the influence product type, a positive
                // influence amount and a valid store item are kept.
                if (template.Value.ProductId != null
                    && string.Compare(template.Value.ProductType, ProductType.infl.ToString()) == 0)
                {
                    int amount = template.Value.Amounts[INFLUENCE_INDEX];
                    if (amount > 0 && PurchaseManager.isValidItem(template.Value.ProductId))
                    {
                        if (amount < m_lowest.x)
                        {
                            m_lowest.x = amount;
                            m_lowest.y = (float)PurchaseManager.getPrice(template.Value.ProductId);
                        }
                        items.Add(template.Value);
                    }
                }
            }

            items.Sort(sortItems);
            return items;
        }

        /// <summary>
        /// Packs that cover the required amount come first, and each group is in ascending order.
        /// With 50 required, amounts 20, 100 and 60 sort as 60, 100, 20.
        /// </summary>
        private int sortItems(ObjectTemplate o1, ObjectTemplate o2)
        {
            int requiredAmount = m_amountRequired[INFLUENCE_INDEX];
            int o1Amount = o1.Amounts[INFLUENCE_INDEX];
            int o2Amount = o2.Amounts[INFLUENCE_INDEX];

            bool o1Sufficient = o1Amount >= requiredAmount;
            bool o2Sufficient = o2Amount >= requiredAmount;

            if (o1Sufficient != o2Sufficient)
                return o1Sufficient ? -1 : 1;
            
            return o1.Amounts[INFLUENCE_INDEX] - o2.Amounts[INFLUENCE_INDEX];
        }

		public override void SetIAPSlotStat(bool able)
		{
			foreach (var slot in m_items)
			{
                slot.setButtonStats(able);
			}
			
		}
        private void onPurchaseFinished(bool result) {
            close(result);
		}
		private void close(bool success)
		{
			// While a transaction is in progress the popup stays open, so both the close button
			// and the purchase callback are ignored.
			if (TransactionActive)
				return;

			disposeBackBuffer();
			if (m_onEvent != null) m_onEvent(success, m_data);
			GameObject.Destroy(m_screen);
		}
		private void onClose()
		{
			close(false);
		}

		private void disposeBackBuffer()
		{
			if (m_blurredBackBuffer != null)
			{
				BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
				m_blurredBackBuffer = null;
			}
		}

		/// <summary>
		/// Disposing the back buffer again is harmless after close, because disposeBackBuffer
		/// clears the reference. It also covers the case where the screen is destroyed some other
		/// way.
		/// </summary>
		private void OnDestroy()
		{		
			disposeBackBuffer();
            NGUIUtils.enableItemCamera(true, false);
			m_items.Clear();
			m_items = null;
			m_onEvent = null;
			m_screen = null;
			m_data = null;
			m_target = null;
		}
	}
}
