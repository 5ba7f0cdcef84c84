/*
 * Tracks loot for one battle. Init takes the attacker's available loot per resource from
 * BalanceSettings.calculateLoot and sizes the bonus and looted arrays to match. Loot added to the
 * attacker is clamped between zero and the available amount plus any percentage bonus. A separate
 * three-slot defender stash, a protection fraction and a destroyed flag give what can still be
 * stolen and what the defender lost. Changes raise OnResourceLootUpdate with the affected index so
 * listeners can refresh that resource.
 */
using System;
using combat.phase;
using settings;
using UI;
using UI.RewardScreen;
using UnityEngine;
using world;

namespace combat
{
    public class CombatResources
    {
        public delegate void ResourceLootUpdate(int resourceIndex); 
        /// <summary>
        /// Several callers invoke this without a null check, so a handler must be attached before
        /// InitDefenderStash, setCommandShipProtection, addReplayPercentage or commandShipDestroyed
        /// run.
        /// </summary>
        public ResourceLootUpdate OnResourceLootUpdate;

        /// <summary>
        /// Keys read from the invasion data dictionary in getInvasionResourcesLost.
        /// </summary>
        public const string DEFENDER_RES_TO_REMOVE = "r";
        public const string DEFENDER_RES_PERCENT_TO_REMOVE = "rpr";
        public const string ATTACKER_LOOT = "s";


        public int[] AttackerLootAvailable { get; private set; }
        /// <summary>
        /// Fractions of available loot, added up by addBonusLootPercentage; each one raises the
        /// clamp ceiling for its resource.
        /// </summary>
        public float[] LootPercentageBonus { get; private set; }

        public int[]  LootedByAttacker { get; private set; }

        public int TargetCommandShipLevel { get; set; }

        public float[] ReplayPercentages { get; private set; }

            /// <summary>
            /// Fraction of the defender stash that is protected: 1.0, set by Init, means nothing
            /// can be stolen.
            /// </summary>
            private float m_commandShipProtection;
            private bool m_commandShipDestroyed;

            private int[] m_resourceStashDefender;

        /// <summary>
        /// The bonus and looted arrays follow the length that calculateLoot returns, while the
        /// stash and replay arrays are fixed at three.
        /// </summary>
        public void Init(int targetCommandRank, BalanceSettings.Seed seed, bool bot, bool isArena)
        {
            AttackerLootAvailable = BalanceSettings.calculateLoot(targetCommandRank, seed, bot, isArena);
            LootPercentageBonus = new float[AttackerLootAvailable.Length];
            LootedByAttacker = new int[AttackerLootAvailable.Length];
            m_commandShipProtection = 1.0f;
            m_commandShipDestroyed = false;
            m_resourceStashDefender = new int[3];
            ReplayPercentages = new float[3];
        }

        public void InitDefenderStash(int[] overrideResources = null)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Away);

            // The stash is reset first, so with no Away player it ends as all zeros.
            m_resourceStashDefender = new int[3];

            if (player != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Index 2 is always zero in the stash, even when override values are supplied.
                    if (i != 2)
                    {
                        if (overrideResources != null)
                        {
                            m_resourceStashDefender[i] = overrideResources[i];
                        }
                        else
                        {
                            m_resourceStashDefender[i] = player.getResource(i);
                        }
                    }
                    else
                    {
                        m_resourceStashDefender[i] = 0;
                    }

                    OnResourceLootUpdate(i);
                }
            }
        }

        /// <summary>
        /// Only resources 0 and 1 are refreshed, since index 2 of the stash is always zero.
        /// </summary>
        public void setCommandShipProtection(float commandShipProtection)
        {
            m_commandShipProtection = commandShipProtection;

            OnResourceLootUpdate(0);
            OnResourceLootUpdate(1);
        }

        public void addReplayPercentage(float percentDelta, int resourceIndex)
        {
            // Out-of-range indexes are ignored silently and raise no update.
            if (resourceIndex >= 0 && resourceIndex < ReplayPercentages.Length)
            {
                ReplayPercentages[resourceIndex] += percentDelta;
                OnResourceLootUpdate(resourceIndex);
            }
        }

        public void commandShipDestroyed()
        {
            m_commandShipDestroyed = true;
            OnResourceLootUpdate(0);
            OnResourceLootUpdate(1);
        }

        //returns the lootAdded
        public int[] addAttackerLoot(float percentage)
        {
            int[] returnLoot = new int[AttackerLootAvailable.Length];

            for (int i = 0; i < AttackerLootAvailable.Length; i++)
            {
                returnLoot[i] = addAttackerLoot(i, percentage);
            }

            return returnLoot;
        }

        //returns the lootAdded
        public int addAttackerLoot(int c1, float percentage)
        {
            // Rounds up, so 1000 available at 0.333 gives 333 and 0.3331 gives 334. The return is
            // this computed amount, not how much the clamp let through.
            int amount = Mathf.CeilToInt(AttackerLootAvailable[c1] * percentage);
            addClampedLoot(c1, amount);
            
            if (OnResourceLootUpdate != null)
            {
                OnResourceLootUpdate(c1);
            }

            return amount;
        }

        //Adds an exceact ammount of loot from array. 
        public void addAttackerLoot(int[] resources)
        {
            // Stops at the shorter of the two arrays, so extra input entries are ignored.
            for (int i = 0; i < resources.Length && i < LootedByAttacker.Length; i++)
            {
                addClampedLoot(i, resources[i]);

                if (OnResourceLootUpdate != null)
                {
                    OnResourceLootUpdate(i);
                }
            }
        }

        private void addClampedLoot(int c1, int amount)
        {
            int newLootTotal = LootedByAttacker[c1] + amount;
            // Example: 1000 available with a 0.1 bonus gives a ceiling of 1100; looted 1050 plus
            // 100 is clamped to 1100, and a negative amount can never take the total below 0.
            LootedByAttacker[c1] = Math.Max(0, Math.Min(AttackerLootAvailable[c1] + getCurrentBonusLoot(c1), newLootTotal));
        }

        //like mining + percentages.
        public int addBonusLootPercentage(int c1, float percentFromTotalLoot)
        {
            // Only the bonus fraction is recorded here; the returned amount is not added to
            // LootedByAttacker.
            int amountToAdd = Mathf.CeilToInt(AttackerLootAvailable[c1] * percentFromTotalLoot);
            LootPercentageBonus[c1] += percentFromTotalLoot;
            return amountToAdd;
        }

        public int getBonusLootForPercentage(int c1, float percent)
        {
            return Mathf.CeilToInt(AttackerLootAvailable[c1] * percent);
        }


        public int getCurrentBonusLoot(int c1)
        {
            return Mathf.CeilToInt(LootPercentageBonus[c1] * AttackerLootAvailable[c1]);
        }

        public int getTotalResourcesThatCanBeStolenFromDefender(int resource)
        {
            // Example: a stash of 1000 with protection 0.25 gives 750; it stays 0 until protection
            // is lowered from its initial 1.0.
            return Mathf.CeilToInt(m_resourceStashDefender[resource] * (1 - m_commandShipProtection));
        }

        /// <summary>
        /// By percentage of stolen from command ship.
        /// </summary>
        public float getPercentageThatDefenderLost()
        {
            // Nothing counts as lost until commandShipDestroyed has been called.
            if (!m_commandShipDestroyed)
            {
                return 0;
            }

            return (1 - m_commandShipProtection);
        }

        /// <summary>
        /// These are pre destruct  calculations. For invasion.
        /// DO NOT use this function to determine what the defender lost.. 
        /// </summary>
        public int[] getStashedResourcesThatDefenderLost()
        {
            int[] returnLoot = new int[3];

            // Before destruction every slot is 0. After destruction with protection 0.25, a stash
            // of 1000 gives ceil(1000 × 0.75) = 750.
            float percentageLost = m_commandShipDestroyed ? m_commandShipProtection : 1.0f;

            for (int i = 0; i < m_resourceStashDefender.Length; i++)
            {
                returnLoot[i] += Mathf.CeilToInt(m_resourceStashDefender[i] * (1 - percentageLost));
            }
            
            return returnLoot;
        }

        // Used by Invasion Replay Notice to see what the defender lost.
        // NOTE: that this ignores that some resources can't be stolen 
        // and always assumes all resources were stolen. Not the case for
        // tutorial.
        static public int[] getInvasionResourcesLost(Player player, System.Collections.Generic.Dictionary<string, object> data)
        {

            // A percentage entry wins over a fixed list; with neither key present, three zeros are
            // returned.
            if (data.ContainsKey(CombatResources.DEFENDER_RES_PERCENT_TO_REMOVE))
            {
                float percentLost = settings.SettingsReader.getPossibleFloat(data, CombatResources.DEFENDER_RES_PERCENT_TO_REMOVE);
                int[] resourcesLost = new int[3];

                // Only resources 0 and 1 are scaled, so index 2 stays 0. Example: 5000 × 0.2 gives
                // 1000.
                for (int i = 0; i < 2; i++)
                {
                    resourcesLost[i] = Mathf.CeilToInt(player.getResource(i) * percentLost);
                }

                return resourcesLost;
            }
            else if (data.ContainsKey(CombatResources.DEFENDER_RES_TO_REMOVE))
            {
                return settings.SettingsReader.getPossibleIntArray(data, combat.CombatResources.DEFENDER_RES_TO_REMOVE);
            }

            return new int[3];
        }


        public void setLevelLooted(int[] resources)
        {
            // Cloned so that later clamped additions do not write into the caller's array.
            LootedByAttacker = (int[])resources.Clone();
        }
    }
}
