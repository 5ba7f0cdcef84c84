/*
 * Keeps the mech status label on the HUD up to date. The constructor finds the mech button by one
 * of two names, and the tooltip either under that button or on the HUD. updateMechHealth is polled
 * by the owner. When power cells are enabled it shows the count of powered rigs. Otherwise it
 * refreshes the repair state and shows an overall health percentage, plus a repair timer while any
 * mech is being repaired.
 */
using UnityEngine;
using world;
using settings;
using utils;

namespace UI
{
	public class MechHealthUI
	{
        private GameObject m_mechs;
        private Transform m_tooltip;		

        public MechHealthUI()
		{
            m_mechs = GameObject.Find("5 Mechs");

            if (m_mechs == null)
                m_mechs = GameObject.Find("Button Rigs");

            m_tooltip = m_mechs.gameObject.getTransform("Tooltip");

            if (m_tooltip == null)
                m_tooltip = NGUIUtils.HUD.getTransform("5 Tooltip");
        }

        public void dispose()
        {
            m_tooltip = null;
            m_mechs = null;
        }

		/// <summary>
		/// Repairs are updated before the percentage is read, so the shown value and timer reflect
		/// this tick.
		/// </summary>
		public void updateMechHealth()
		{
            Player player = Player.getPlayer();

            if (ClientSettings.POWER_CELLS)
            {
                updatePowerCells(player);
            }
            else
            {
                player.MechData.updateAutoRepairs();
                player.updateRepairs();
                updateMechHealthPercent(player);
            }
		}

        private void updateMechHealthPercent(Player player)
        {
            if (m_mechs != null)
            {
                float mechHealthPercent = player.getOverallMechHealthPercent();
                // Health below half is drawn in the invalid colour. For example, 0.45 is shown in
                // that colour while 0.5 is white.
                Color color = mechHealthPercent < 0.5f ? TextUtils.INVALID_COLOR : Color.white;

                string percentString;
                // While repairing, the percentage keeps one decimal place, for example "45.7", and
                // the tooltip shows the longest remaining repair time. When idle the value is
                // floored to a whole number, for example "45", and the timer is cleared.
                if (player.MechData.anyBeingRepaired())
                {
                    percentString = TextUtils.DecimalPlaces(mechHealthPercent * 100, 1);

                    float timerequired = 0.0f;
                    int time = player.getLongestRemainingRepairTime(ref timerequired);
                    m_tooltip.gameObject.setLabel("Label Timer", TimeUtils.format(time));
                }
                else
                {
                    percentString = Mathf.FloorToInt(mechHealthPercent * 100).ToString();
                    m_tooltip.gameObject.setLabel("Label Timer", string.Empty);
                }
                m_mechs.setLabel("Label", Localizer.lookup("ui", "genericPercent", Localizer.sub("value", percentString)), color);
            }
        }

        private void updatePowerCells(Player player)
        {
            if (m_mechs != null)
            {
                int rigsControlled = player.MechData.numMechsWithActivePowerCells();
                Color color = Color.white;
                // The count is coloured as invalid only when no rig is powered and no power cells
                // are left in the inventory to power one.
                if (rigsControlled == 0)
                {
                    int powerCellInventory = player.inventoryCount("powerCell");
                    if (powerCellInventory == 0)
                    {
                        color = TextUtils.INVALID_COLOR;
                    }
                }
                m_mechs.setLabel("Label", rigsControlled.ToString(), color);
            }
        }
	}
}
