/*
 * Tracks running research timers: m_data maps a research id to its server start time, where the id
 * is a power template id or a component slot id of the form name.mechId.level. Start methods spend
 * XP or resources and send a request to the server; updateTimers finds entries whose time is up
 * and routes them to the matching completeUpgrade. Completion removes the entry through complete,
 * reports it, and updates the player's mech data or inventory. Remaining time and progress come
 * from the start time plus the duration of the power or slot level.
 */
using System;
using System.Collections.Generic;
using settings;
using UI;
using UnityEngine;
using world.ui;

namespace world
{
    public class ResearchData
    {
        /// <summary>
        /// Reused by updateTimers as a snapshot so completion can remove entries from m_data
        /// mid-pass; it is cleared at the end of each pass.
        /// </summary>
        private Dictionary<string, object> m_data;
        private Dictionary<string, object> m_copy = new Dictionary<string, object>();

        public ResearchData()
        {
            m_data = new Dictionary<string, object>();
        }

        /// <summary>
        /// The as cast yields null if data is not a Dictionary&lt;string, object&gt;.
        /// </summary>
        public void load(object data)
        {
            if (data == null)
            {
                m_data = new Dictionary<string, object>();
            }
            else
            {
                m_data = data as Dictionary<string, object>;
            }
        }

        public bool any()
        {
            return m_data.Count > 0;
        }
        
        public System.Object save()
        {
            return m_data;
        }

        public void updateTimers()
        {
            // copy is necessary when iterating, because some items might get removed from collection
            foreach (KeyValuePair<string, object> entry in m_data)
            {
                m_copy[entry.Key] = entry.Value;
            }

            // Only a required ref slot for getRemainingTime; its value is not used here.
            float percent = 0;

            foreach (KeyValuePair<string, object> entry in m_copy)
            {
                long duration = 0;
                string type = entry.Key;
                PowerTemplate powerTemplate = null;
                BalanceSettings.LoadoutSlot slot = null;

                // Power ids are recognised by template lookup first; anything else needs three
                // dot-separated parts to count as a slot upgrade.
                if (PowerTemplate.PowerTemplates.ContainsKey(type))
                {
                    powerTemplate = PowerTemplate.PowerTemplates[type];
                    duration = powerTemplate.UpgradeTime;
                }
                else if (isComponentSlotUpgrade(type))
                {
                    int level = componentSlotLevel(type);
                    String slotType = componentSlotType(type);
                    slot = BalanceSettings.getLoadoutSlot(slotType);
                    // Level -1 is the initial unlock and uses the slot's own time; level n uses
                    // Levels[n].
                    if (level < 0)
                    {
                        duration = slot.UpgradeTime;
                    }
                    else
                    {
                        duration = slot.Levels[level].UpgradeTime;
                    }
                }
                else
                {
                    Logger.Bomb("type " + type + " not handled");
                }

                long remaining = getRemainingTime(type, duration, ref percent);
                // remaining is 0 only once start time plus duration has passed; every id here
                // comes from the snapshot, so the -1 result for missing ids does not arise.
                if (remaining == 0)
                {
                    if (powerTemplate != null)
                    {
                        completeUpgrade(powerTemplate, false);
                    }
                    else if (slot != null)
                    {
                        String mechId = componentMechId(type);
                        int level = componentSlotLevel(type);
                        // informAboutCompUpgrade is true here, so the tier page refreshes for
                        // timer-driven completions.
                        completeUpgrade(slot, mechId, level, false, true);
                    }
                }
            }
            
            m_copy.Clear();
        }

        /// <summary>
        /// Deducts the slot's XP cost locally and sends the unlock request with id name.mechId.-1;
        /// nothing is added to m_data here.
        /// </summary>
        public bool startUnlock(BalanceSettings.LoadoutSlot slot, string mechId)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (player.Tier.Points >= slot.RequiredXP)
            {
                player.Tier.Points -= slot.RequiredXP;
                // Slot unlocks start at level -1, certificates at level 0.
                string typeId = componentSlotId(slot.Name, mechId, -1); // initial unlock
                rpc.Research.start(typeId, 1, player.resources(), player.Tier.Points, utils.TimeUtils.getServerTime());
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Certificates put level 0 in their id and take the XP cost from the certificate.
        /// </summary>
        public bool startUnlock(string mechId, BalanceSettings.Certificate certificate)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (player.Tier.Points >= certificate.RequiredXP)
            {
                player.Tier.Points -= certificate.RequiredXP;
                string id = componentSlotId(certificate.CertType, mechId, 0);
                rpc.Research.start(id, 5, player.resources(), player.Tier.Points, utils.TimeUtils.getServerTime());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mech and reinforcement slots share the m.index id form and differ only in the request
        /// code; index is -1 when the slot is not in the chosen array.
        /// </summary>
        public bool startUnlock(BalanceSettings.MechSlot slot, bool reinforcement)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (player.Tier.Points >= slot.RequiredXP)
            {
                string typeId = mechSlotId(slot, reinforcement);
                player.Tier.Points -= slot.RequiredXP;
                if (reinforcement)
                {
                    rpc.Research.start(typeId, 4, player.resources(), player.Tier.Points, utils.TimeUtils.getServerTime());
                }
                else
                {
                    rpc.Research.start(typeId, 3, player.resources(), player.Tier.Points, utils.TimeUtils.getServerTime());
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Refuses a second start for the same id. Records the current server time and sends the
        /// request; no XP or resources are checked or spent here.
        /// </summary>
        public bool startUpgrade(BalanceSettings.LoadoutSlot slot, string mechId, int level)
        {
            string id = componentSlotId(slot.Name, mechId, level);
            if (!m_data.ContainsKey(id))
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                long now = utils.TimeUtils.getServerTime();
                m_data[id] = now;
                rpc.Research.start(id, 2, player.resources(), player.Tier.Points, now);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Both canBuy and spend must succeed before the timer starts; the XP argument sent is -1.
        /// </summary>
        public bool startUpgrade(PowerTemplate template)
        {
            if (!m_data.ContainsKey(template.Id))
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                if (player.canBuy(template, true) == Player.EBuyStatus.Success)
                {
                    if (player.spend(template.Cost(), Player.EUpdateResourcesContext.PowerUpgrade, template.Id) == Player.EBuyStatus.Success)
                    {
                        long now = utils.TimeUtils.getServerTime();
                        m_data[template.Id] = now;
                        rpc.Research.start(template.Id, 6, player.resources(), -1, now);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The id and duration use the same level as startUpgrade so the same entry is found.
        /// </summary>
        public long getRemainingUpgradeTime(BalanceSettings.LoadoutSlot slot, string mechId, int level, ref float percent)
        {
            string id = componentSlotId(slot.Name, mechId, level);
            long duration = 0;
            if (level < 0) // initial
            {
                duration = slot.UpgradeTime;
            }
            else
            {
                duration = slot.Levels[level].UpgradeTime;
            }
            return getRemainingTime(id, duration, ref percent);
        }
        
        public long getRemainingUpgradeTime(PowerTemplate template)
        {
            float percent = 0;
            return getRemainingTime(template.Id, template.UpgradeTime, ref percent);
        }

        /// <summary>
        /// complete only succeeds while the entry is present, so repeated calls report once. On
        /// success the stored slot level becomes level plus 2: the initial unlock at -1 stores 1,
        /// level 0 stores 2.
        /// </summary>
        public bool completeUpgrade(BalanceSettings.LoadoutSlot slot, string mechId, int level, bool bribe, bool informAboutCompUpgrade)
        {
            string id = componentSlotId(slot.Name, mechId, level);
            if (complete(id, 2, bribe))
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                player.MechData.setComponentSlotLevel(mechId, Player.getComponentTypeIndex(slot.Name), level + 2);
                player.NewItemsHelper.UnlockMechComponent(mechId, slot, level);
                if (informAboutCompUpgrade)
                {
                    informAboutComponentSlotUpgrade(slot, level);
                }
                if (UIDispatcher.Instance.OnMechSlotUpdated != null)
                {
                    UIDispatcher.Instance.OnMechSlotUpdated(mechId);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes the slot itself for the initial unlock and the level entry otherwise.
        /// </summary>
        public void informAboutComponentSlotUpgrade(BalanceSettings.LoadoutSlot slot, int level)
        {
            if (UIDispatcher.Instance.OnRefreshTierPage != null)
            {
                if (level < 0)
                {
                    UIDispatcher.Instance.OnRefreshTierPage(slot);
                }
                else
                {
                    UIDispatcher.Instance.OnRefreshTierPage(slot.Levels[level]);
                }
            }
        }

        /// <summary>
        /// On success one copy of the power is added to the inventory.
        /// </summary>
        public bool completeUpgrade(PowerTemplate template, bool bribe)
        {
            if (complete(template.Id, 6, bribe))
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                player.addToInventory(template.Id, 1);
                if (UIDispatcher.Instance.OnRefreshTierPage != null)
                {
                    UIDispatcher.Instance.OnRefreshTierPage(template);
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Name A, mech B and level -1 give A.B.-1. The parsers below expect exactly three parts,
        /// so the name and mech id must contain no dots.
        /// </summary>
        private string componentSlotId(string componentName, string mechId, int level)
        {
            return componentName + "." + mechId + "." + level;
        }
        
        private bool isComponentSlotUpgrade(string id)
        {
            String[] tokens = id.Split('.');
            return tokens.Length == 3;
        }

        private int componentSlotLevel(string id)
        {
            String[] tokens = id.Split('.');
            return int.Parse(tokens[2]);
        }

        private string componentSlotType(string id)
        {
            String[] tokens = id.Split('.');
            return tokens[0];
        }
        
        private string componentMechId(string id)
        {
            String[] tokens = id.Split('.');
            return tokens[1];
        }
        
        private string mechSlotId(BalanceSettings.MechSlot slot, bool reinforcement)
        {
            int index = Array.IndexOf((reinforcement?BalanceSettings.ReinforcementSlots:BalanceSettings.MechSlots), slot);
            return "m." + index;
        }

        /// <summary>
        /// Starts a timer for any id with request code 1 and XP argument -1; returns false when the
        /// id is already running.
        /// </summary>
        private bool start(string id)
        {
            if (!m_data.ContainsKey(id))
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                long now = utils.TimeUtils.getServerTime();
                m_data[id] = now;
                rpc.Research.start(id, 1, player.resources(), -1, now);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removal from the map gates everything: only an id that was present is reported to the
        /// server and to achievements.
        /// </summary>
        private bool complete(string id, int type, bool bribe)
        {
            if (m_data.Remove(id))
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                long now = utils.TimeUtils.getServerTime();
                rpc.Research.complete(id, type, player.resources(), now, bribe);
                Platform.Achievements.report();
                return true;
            }
            return false;
        }

        /// <summary>
        /// For started 1000, duration 100 and now 1030, remaining is 70 and percent is 0.3
        /// progress. Overdue entries return 0 with percent 1; unknown ids return -1 with percent 0.
        /// </summary>
        private long getRemainingTime(string id, long duration, ref float percent)
        {
            if (m_data.ContainsKey(id))
            {
                long now = utils.TimeUtils.getServerTime();
                long started = Convert.ToInt64(m_data[id]);
                long complete = started + duration;
                long remaining = complete - now;
                percent = 1 - Mathf.Clamp01((float) remaining / duration);

                return Mathf.Max(0, (int) remaining);
            }
            percent = 0;
            return -1;
        }
    }
}
