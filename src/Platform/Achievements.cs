/*
 * Checks the home player's progress against a fixed set of achievement conditions and reports each
 * one that is met and not already held. report is the only entry point. It stops early while the
 * active gate is off, while a combat is running, or when no home player exists. Otherwise it runs
 * every check in turn, so one call can report several achievements. The conditions read player
 * rank, owned rigs, loadout slots, objects counted by the object manager, the command ship level,
 * the wall count and the inventory.
 */
using UnityEngine;
using System.Collections.Generic;

using world;
using settings;
using meta;
using combat;

namespace Platform {

    // None of this shows because it is encapsulated behind if (active) checks, and
    // active is always false.
    public class Achievements {
        #region Achievement_Ids
        private static List<string> s_completedAchievements = null;

        /// <summary>
        /// The string values are the ids given to hasAchievement and reportAchievement, so changing
        /// a value changes which achievement is checked and reported.
        /// </summary>
        public const string ACHIEVEMENT_COMPLETE_PLASMA_OPERATION = "complete_plasma_operation";
        public const string ACHIEVEMENT_COMPLETE_CREDITS_OPERATION = "complete_credits_operation";
        public const string ACHIEVEMENT_COMPLETE_BP_OPERATION = "complete_bp_operation";
        public const string ACHIEVEMENT_COMPLETE_INLUENCE_OPERATION = "complete_inluence_operation";

        public const string ACHIEVEMENT_ARENA_VICTORY = "arena_victory";
		public const string ACHIEVEMENT_SECOND_RIG = "second_rig";
		public const string ACHIEVEMENT_BUILD_ROBOTICS_LAB = "build_robotics_lab";
		public const string ACHIEVEMENT_BUILD_MUNITIONS_TOWER = "build_munitions_tower";
		public const string ACHIEVEMENT_BUILD_PLASMATECH_CONVERTOR = "build_plasmatech_convertor";
		public const string ACHIEVEMENT_BUILD_BALLISTICS_SILO = "build_ballistics_silo";
		public const string ACHIEVEMENT_BUILD_10_WALLS = "build_10_walls";
		public const string ACHIEVEMENT_BUILD_COMBAT_SUPPORT_CENTER = "build_combat_support_center";
		public const string ACHIEVEMENT_PURCHASE_MISSILE_RIG = "purchase_missile_rig";
		public const string ACHIEVEMENT_PURCHASE_LASER_RIG = "purchase_laser_rig";
		public const string ACHIEVEMENT_PURCHASE_DRONE_RIG = "purchase_drone_rig";
		public const string ACHIEVEMENT_PURCHASE_DASH_RIG = "purchase_dash_rig";
		public const string ACHIEVEMENT_PURCHASE_SHIELD_RIG = "purchase_shield_rig";
		public const string ACHIEVEMENT_CONTROL_ZONE = "control_zone";
		public const string ACHIEVEMENT_PURCHASE_BP_COMPONENT = "purchase_bp_component";
		public const string ACHIEVEMENT_CR_5 = "cr_5";
		public const string ACHIEVEMENT_NYSSA_SMUGGLER = "nyssa_smuggler";
		public const string ACHIEVEMENT_OWN_5_RIGS = "own_5_rigs";
		public const string ACHIEVEMENT_CR_10 = "cr_10";
		public const string ACHIEVEMENT_THIRD_RIG = "third_rig";
		public const string ACHIEVEMENT_LEVEL_10_RIG = "level_10_rig";
		public const string ACHIEVEMENT_UPGRADE_COMMAND_SHIP = "upgrade_command_ship";
		public const string ACHIEVEMENT_CR_15 = "cr_15";
		public const string ACHIEVEMENT_OWN_10_RIGS = "own_10_rigs";
		public const string ACHIEVEMENT_FULL_HEALTH = "full_health";
		public const string ACHIEVEMENT_MINUTE_COMBAT = "minute_combat";
        #endregion

        /// <summary>
        /// Each check puts hasAchievement first with &amp;&amp;, so for an achievement already held
        /// the condition is never evaluated.
        /// </summary>
        public static void report() {
            if (!active)
                return;

            // No achievements are evaluated while a combat state instance exists, so the checks
            // run only outside combat.
            if (CombatState.instance != null)
                return;

            Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
            if (player == null)
                return;

            // The rank thresholds are checked separately, so a rank of 12 with none held reports
            // CR_5 and CR_10 in the same call but not CR_15.
            if (!hasAchievement(ACHIEVEMENT_CR_5)
                && player.CommandRank >= 5)
                reportAchievement(ACHIEVEMENT_CR_5);

            if (!hasAchievement(ACHIEVEMENT_CR_10)
                && player.CommandRank >= 10)
                reportAchievement(ACHIEVEMENT_CR_10);

            if (!hasAchievement(ACHIEVEMENT_CR_15)
                && player.CommandRank >= 15)
                reportAchievement(ACHIEVEMENT_CR_15);

            // Each rig purchase is detected by owning a mech built from one specific template id,
            // not by counting purchases.
            if (!hasAchievement(ACHIEVEMENT_PURCHASE_MISSILE_RIG)
                && player.MechData.hasMech(MechTemplate.getTemplate("mech01_01"))) 
                reportAchievement(ACHIEVEMENT_PURCHASE_MISSILE_RIG);

            if (!hasAchievement(ACHIEVEMENT_PURCHASE_DASH_RIG)
                && player.MechData.hasMech(MechTemplate.getTemplate("mech02_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_DASH_RIG);

            if (!hasAchievement(ACHIEVEMENT_PURCHASE_LASER_RIG)
                && player.MechData.hasMech(MechTemplate.getTemplate("mech03_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_LASER_RIG);

            if (!hasAchievement(ACHIEVEMENT_PURCHASE_SHIELD_RIG)
                && player.MechData.hasMech(MechTemplate.getTemplate("mech04_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_SHIELD_RIG);

            if (!hasAchievement(ACHIEVEMENT_PURCHASE_DRONE_RIG)
                && player.MechData.hasMech(MechTemplate.getTemplate("mech05_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_DRONE_RIG);

            // Both ownership checks use the total mech count; going from 4 to 11 mechs between
            // calls reports OWN_5_RIGS and OWN_10_RIGS together.
            if (!hasAchievement(ACHIEVEMENT_OWN_5_RIGS)
                && player.MechData.totalMechs() >= 5)
                reportAchievement(ACHIEVEMENT_OWN_5_RIGS);

            if (!hasAchievement(ACHIEVEMENT_OWN_10_RIGS)
                && player.MechData.totalMechs() >= 10)
                reportAchievement(ACHIEVEMENT_OWN_10_RIGS);

            if (!hasAchievement(ACHIEVEMENT_LEVEL_10_RIG)
                && player.MechData.getHighestLevel(null) >= 10)
                reportAchievement(ACHIEVEMENT_LEVEL_10_RIG);

            // The loadout slot count drives both rig-slot achievements; with 3 slots and neither
            // held, SECOND_RIG and THIRD_RIG are both reported.
            if (!hasAchievement(ACHIEVEMENT_SECOND_RIG)
                && player.numLoadoutSlots() >= 2)
                reportAchievement(ACHIEVEMENT_SECOND_RIG);

            if (!hasAchievement(ACHIEVEMENT_THIRD_RIG)
                && player.numLoadoutSlots() >= 3)
                reportAchievement(ACHIEVEMENT_THIRD_RIG);

            // owns returns false when no object manager exists, so in that case these building
            // checks report nothing until a later call.
            if (!hasAchievement(ACHIEVEMENT_BUILD_MUNITIONS_TOWER)
                && owns("buildCapA_01"))
                reportAchievement(ACHIEVEMENT_BUILD_MUNITIONS_TOWER);

            if (!hasAchievement(ACHIEVEMENT_BUILD_PLASMATECH_CONVERTOR)
                && owns("buildCapB_01"))
                reportAchievement(ACHIEVEMENT_BUILD_PLASMATECH_CONVERTOR);

            if (!hasAchievement(ACHIEVEMENT_BUILD_BALLISTICS_SILO)
                && owns("buildCapC_01"))
                reportAchievement(ACHIEVEMENT_BUILD_BALLISTICS_SILO);

            if (!hasAchievement(ACHIEVEMENT_BUILD_ROBOTICS_LAB)
                && owns("buildCapD_01"))
                reportAchievement(ACHIEVEMENT_BUILD_ROBOTICS_LAB);

            if (!hasAchievement(ACHIEVEMENT_BUILD_COMBAT_SUPPORT_CENTER)
                && owns("support01"))
                reportAchievement(ACHIEVEMENT_BUILD_COMBAT_SUPPORT_CENTER);

            if (!hasAchievement(ACHIEVEMENT_UPGRADE_COMMAND_SHIP)
                && SessionStatus.CommandShipLevel >= 2)
                reportAchievement(ACHIEVEMENT_UPGRADE_COMMAND_SHIP);

            // countWalls yields 0 when no wall manager exists, which keeps this check from firing
            // until one is present.
            if (!hasAchievement(ACHIEVEMENT_BUILD_10_WALLS)
                && countWalls() >= 10)
                reportAchievement(ACHIEVEMENT_BUILD_10_WALLS);

            // Reported as soon as the inventory holds any key naming a component template of type
            // "Weapon" with a RequiredXP above zero. The break stops the scan after the first
            // match, so the report is made at most once per call.
            if (!hasAchievement(ACHIEVEMENT_PURCHASE_BP_COMPONENT)) {
                foreach (KeyValuePair<string,object> pair in player.Inventory) {
                    // The key is checked against the template table before the lookup, and the
                    // template is still null-checked; inventory keys that are not component ids
                    // are skipped.
                    if (ComponentTemplate.ComponentTemplates.ContainsKey(pair.Key)) {
                        ComponentTemplate template = ComponentTemplate.getComponentTemplate(pair.Key);
                        if (template != null
                            && template.RequiredXP > 0
                            && template.Type == "Weapon") {
                            reportAchievement(ACHIEVEMENT_PURCHASE_BP_COMPONENT);
                            break;
                        }
                    }
                }
            }
        }

        public static bool active
        {
            get { return false; }
        }

        public static void reportAchievement(string achievement_id) {
        }

        public static bool hasAchievement(string achievement_id) {
            return false;
        }

        public static void show() {
        }

        /// <summary>
        /// Counts objects with the given id through the object manager; any count above zero means
        /// owned, and a missing manager counts as not owned.
        /// </summary>
        private static bool owns(string id) {
            if (Engine.ObjectManager.instance != null) {
                return Engine.ObjectManager.instance.count(id, true, false, true, true) > 0;
            }
            return false;
        }

        /// <summary>
        /// Passes null to the wall manager's count and returns 0 when there is no manager.
        /// </summary>
        private static int countWalls() {
            if (WallManager.Instance != null) {
                return WallManager.Instance.countWalls(null);
            }
            return 0;
        }
    }
}
