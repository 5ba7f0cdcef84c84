/*
 * Shows the attacked player's HUD panel. init finds "Target" under the HUD, sets the name and
 * rank, and keeps the plasma and credits bars. initForCombat shows the panel and refreshes both
 * resources through setResources, which writes "looted/available" and the bar's fill. init must
 * run first, since the others use its fields.
 */
using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// The HUD panel of the player attacked: name, command rank, and the loot taken so far against
	/// what can be taken, per resource (plasma, credits).
	/// </summary>
	public class TargetPlayerPanel
	{
		protected GameObject m_root;
		protected GameObject m_availableLoot;
		protected UIProgressBar[] m_lootProgressBars;

		public void init()
		{
			m_root = UnityUtils.getTransform(NGUIUtils.HUD, "Target").gameObject;
			NGUIUtils.setLabel(m_root, "Label Name", CombatState.TargetUserName);
			NGUIUtils.setLabel(m_root, "Label Rank", CombatState.TargetCommandRank.ToString());
			m_availableLoot = UnityUtils.getTransform(m_root, "AvailableLoot").gameObject;
			m_lootProgressBars = new UIProgressBar[] {
				NGUIUtils.getWidget<UIProgressBar>(m_availableLoot, "Bar_Resource"),
				NGUIUtils.getWidget<UIProgressBar>(m_availableLoot, "Bar_Credits"),
			};
		}

		// The loot shows from the start of the fight on.
		public void initForCombat()
		{
			m_root.SetActive(true);
			for (int resource = 0; resource < m_lootProgressBars.Length; ++resource)
			{
				setResources(resource);
			}
		}

		public virtual void setResources(int resource)
		{
			CombatResources resources = CombatState.instance.CombatResources;
			int looted = resources.LootedByAttacker[resource];
			// An index past the available array counts as nothing available, so the label shows
			// looted/0.
			int available = resource < resources.AttackerLootAvailable.Length ? resources.AttackerLootAvailable[resource] : 0;
			string text = TextUtils.getResourceString(resource, looted) + "/" + TextUtils.getResourceString(resource, available);
			// Indices other than 0 and 1 set no label.
			if (resource == 0)
			{
				NGUIUtils.setLabel(m_availableLoot, "Label_Resource", text);
			}
			else if (resource == 1)
			{
				NGUIUtils.setLabel(m_availableLoot, "Label_Credits", text);
			}
			if (m_lootProgressBars.Length > resource)
			{
				// Clamp01 caps overlooting: 150 of 100 shows full, while 30 of 120 shows 0.25;
				// nothing available leaves the bar empty.
				m_lootProgressBars[resource].value = (available > 0) ? Mathf.Clamp01((float)looted / available) : 0f;
			}
		}

		public void dispose()
		{
			m_root = null;
			m_availableLoot = null;
			m_lootProgressBars = null;
		}
	}
}
