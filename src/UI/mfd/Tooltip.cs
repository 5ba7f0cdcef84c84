using System.Collections.Generic;
using UnityEngine;
using utils;
using world;

namespace UI.mfd
{
	/// <summary>
	/// A tooltip of a HUD element: a tap on the element shows its "Tooltip" child with the text of
	/// the subclass, a tap elsewhere hides it (hideAll). Only one is shown at a time.
	/// </summary>
	public abstract class Tooltip
	{
		private static List<Tooltip> s_tooltips = new List<Tooltip>();

		protected Transform m_root;
		private GameObject m_tip;

		protected Tooltip(Transform root)
		{
			m_root = root;
		}

		/// <summary>
		/// Hides every shown tooltip but the one of the element tapped.
		/// </summary>
		public static void hideAll(GameObject clicked)
		{
			foreach (Tooltip tooltip in s_tooltips)
			{
				if (clicked == null || clicked != tooltip.m_root.gameObject)
				{
					tooltip.show(false);
				}
			}
		}

		public void init()
		{
			m_tip = UnityUtils.getTransform(m_root.gameObject, "Tooltip").gameObject;
			m_tip.SetActive(false);
			NGUIUtils.setClick(m_root.gameObject, onClick, false);
			s_tooltips.Add(this);
		}

		// Refreshes the text from the player.
		public void update()
		{
			if (m_tip != null && Player.loaded())
			{
				NGUIUtils.setLabel(m_tip, "Label", getText(Player.getPlayer()));
			}
		}

		public void dispose()
		{
			s_tooltips.Remove(this);
			m_tip = null;
		}

		protected abstract string getText(Player player);

		private void onClick()
		{
			bool shown = !m_tip.activeSelf;
			hideAll(null);
			update();
			show(shown);
		}

		private void show(bool shown)
		{
			if (m_tip != null)
			{
				m_tip.SetActive(shown);
			}
		}
	}
}
