/*
 * Picks the prefab, fills its labels and wires the buttons in Start, and reports the display to
 * the promotion. The Go button tracks the click, closes the popup, then opens the build menu or
 * the purchase screen by action type. Every way out, including the back button, goes through
 * close, which runs at most once: it clears the promotion and the callback, restores the default
 * back handler, destroys the object and then calls onClosed.
 */
using UnityEngine;
using Engine;
using Platform;
using utils;

namespace world.ui
{
	/// <summary>
	/// The popup of a promotion: its title, message and splash, and a button that leads to what it
	/// promotes (the build store for game items, the influence store for premium products).
	/// </summary>
	public class PromoIntroController : MonoBehaviour
	{
		private const string DEFAULT_PREFAB = "UI/Game/PromoIntro";

		private Promotion m_promotion;
		private System.Action m_onClosed;

		public static PromoIntroController Create(Promotion promotion, System.Action onClosed)
		{
			// A null promotion, or one without its own prefab, falls back to DEFAULT_PREFAB; a
			// null promotion still gets an object, so that Start can close it.
			string prefab = (promotion != null && promotion.getPrefab() != null) ? promotion.getPrefab() : DEFAULT_PREFAB;
			GameObject go = NGUIUtils.Create(prefab, 1);
			PromoIntroController controller = go.AddComponent<PromoIntroController>();
			controller.m_promotion = promotion;
			controller.m_onClosed = onClosed;
			return controller;
		}

		void Start()
		{
			// With nothing to show, the popup closes at once, so the caller's onClosed still runs.
			if (m_promotion == null)
			{
				close();
				return;
			}
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setLabel(gameObject, "Label Header", m_promotion.getLocalizedTitle());
			NGUIUtils.setLabel(gameObject, "Label Body", m_promotion.getLocalizedMessage("body"));
			NGUIUtils.setLabel(gameObject, "Label Splash", m_promotion.getLocalizedSplash("splash"));
			NGUIUtils.setClick(gameObject, "Button Close", close);
			NGUIUtils.setClick(gameObject, "Button Go", onGo);
			ProcessManager.setOnBack(onBack);
			m_promotion.popupWasShown();
			m_promotion.track(Promotion.EStatsAction.Displayed);
		}

		private void onBack(object data)
		{
			close();
		}

		private void onGo()
		{
			// Kept in a local, because close sets m_promotion to null and actionType is read after
			// it.
			Promotion promotion = m_promotion;
			promotion.track(Promotion.EStatsAction.Click);
			close();
			if (promotion.actionType == Promotion.EPromoActionType.InGameItem)
			{
				WorldInstance.openBuildMenu(null);
			}
			else if (promotion.actionType == Promotion.EPromoActionType.PremiumProduct)
			{
				UI.IAPController.Create(new UI.IAPConfig());
			}
		}

		private void close()
		{
			// After one close both fields are null, so a second call, from the back button and a
			// click together, returns here.
			if (m_onClosed == null && m_promotion == null)
			{
				return;
			}
			m_promotion = null;
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
			// Cleared before the call, so a close reached again from inside onClosed does not call
			// it twice.
			System.Action onClosed = m_onClosed;
			m_onClosed = null;
			if (onClosed != null)
			{
				onClosed();
			}
		}
	}
}
