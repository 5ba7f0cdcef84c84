/*
 * Target panel used when the defender replays an attack on their own base. For each resource it
 * shows the amount lost out of the most that could have been stolen, and sets that resource's
 * progress bar to the loot fraction. The panel is built with whether the attacker won, which
 * selects a zero fraction on a loss.
 */
using UnityEngine;

namespace combat {
  class InvadedPlayerPanel : TargetPlayerPanel {
    readonly bool m_attackerWon;

    public InvadedPlayerPanel(bool attackerWon) {
      m_attackerWon = attackerWon;
    }

    public override void setResources(int resource) {
      CombatResources rescources = CombatState.instance.CombatResources;
      int[] stashed = rescources.getStashedResourcesThatDefenderLost();
      int maxAvailable = rescources.getTotalResourcesThatCanBeStolenFromDefender(resource);
      // The base amount is the stealable maximum after an attacker win; otherwise it is the stash
      // the defender lost.
      int totalAvailable = (CombatState.AttackerWon == CombatState.AttackerWonState.Won) ? maxAvailable : stashed[resource];
      float lootPercentage = m_attackerWon ? rescources.ReplayPercentages[resource] : 0;

      // Example: a base of 1000 with a fraction of 0.3335 gives 333.5, which rounds up to 334.
      // Each label then reads that amount over maxAvailable.
      string percentageStolen = utils.TextUtils.getResourceString(resource, Mathf.Ceil(totalAvailable * lootPercentage));
      string totalNow = percentageStolen + "/" + utils.TextUtils.getResourceString(resource, maxAvailable);
      // Only resources 0 and 1 have labels. The bar is set for any resource with an entry in
      // m_lootProgressBars.
      if (resource == 0) {
        utils.NGUIUtils.setLabel(m_availableLoot, "Label_Resource", totalNow);
      }
      else if (resource == 1) {
        utils.NGUIUtils.setLabel(m_availableLoot, "Label_Credits", totalNow);
      }
      if (m_lootProgressBars.Length > resource) {
        m_lootProgressBars[resource].value = lootPercentage;
      }
      
    }
  }
}
