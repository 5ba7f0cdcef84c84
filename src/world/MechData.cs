using System.Collections.Generic;

namespace world
{
    // The player's mechs, read from the "mechs" list of the player blob.
    public class MechData
    {
        // ClientOnly completes a repair on the client alone, with nothing sent to the server.
        public enum ECompleteType
        {
            Server,
            ClientOnly,
        }

        // Seconds a power cell takes to recharge after a battle, and a full repair takes.
        public const long POWER_CELL_RECHARGE_SECONDS = 3600;
        public const long REPAIR_SECONDS = 1800;

        private List<Mech> m_mechs = new List<Mech>();
        // Per mech id: the damage taken (0 to 1) and the server time its repair ends.
        private Dictionary<string, float> m_damage = new Dictionary<string, float>();
        private Dictionary<string, long> m_repairEnd = new Dictionary<string, long>();

        // Takes the "mechs" list of a player blob, or what save() wrote.
        public void load(object data)
        {
            m_mechs = new List<Mech>();
            m_damage = new Dictionary<string, float>();
            m_repairEnd = new Dictionary<string, long>();
            IEnumerable<object> list = data as List<object>;
            if (data is Dictionary<string, object>)
            {
                list = ((Dictionary<string, object>)data).Values;
            }
            if (list != null)
            {
                foreach (object item in list)
                {
                    Mech mech = Mech.load(item);
                    m_mechs.Add(mech);
                    Dictionary<string, object> dict = (Dictionary<string, object>)item;
                    if (dict.ContainsKey("health") && dict["health"] != null)
                    {
                        m_damage[mech.Id] = 1.0f - System.Convert.ToSingle(dict["health"]);
                    }
                    // 0: no repair under way.
                    if (dict.ContainsKey("repair_end") && dict["repair_end"] != null && System.Convert.ToInt64(dict["repair_end"]) > 0)
                    {
                        m_repairEnd[mech.Id] = System.Convert.ToInt64(dict["repair_end"]);
                    }
                }
            }
        }

        // Mech id to its record, as load() reads it back; withTemplates adds the template ids.
        public Dictionary<string, object> save(bool withTemplates)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            foreach (Mech mech in m_mechs)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["id"] = mech.Id;
                if (withTemplates && mech.Template != null) dict["template"] = mech.Template.Id;
                dict["level"] = mech.Level;
                dict["health"] = 1.0f - getDamagePercent(mech.Id);
                dict["power_cell_end"] = mech.PowerCellEnd;
                dict["slots"] = new List<object>(System.Array.ConvertAll(mech.ComponentSlotLevels, level => (object)level));
                if (m_repairEnd.ContainsKey(mech.Id)) dict["repair_end"] = m_repairEnd[mech.Id];
                ret[mech.Id] = dict;
            }
            return ret;
        }

        public float getDamagePercent(string id)
        {
            float damage;
            return m_damage.TryGetValue(id, out damage) ? damage : 0.0f;
        }

        // The gold charges that drive the mech for a battle when its power cell is spent.
        public int numGoldCharges(string id)
        {
            Mech mech = m_mechs.Find(m => m.Id == id);
            return mech != null ? System.Math.Max(1, mech.Level) : 0;
        }

        public void startPowerCellRecharge(string id, long endSeconds)
        {
            Mech mech = m_mechs.Find(m => m.Id == id);
            if (mech != null)
            {
                mech.PowerCellEnd = endSeconds + POWER_CELL_RECHARGE_SECONDS;
            }
        }

        public void restoreHealth()
        {
            m_damage.Clear();
            m_repairEnd.Clear();
        }

        public void repairComplete(string id, ECompleteType type, string context)
        {
            m_damage.Remove(id);
            m_repairEnd.Remove(id);
            if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnMechRepaired != null)
            {
                WorldDispatcher.instance.OnMechRepaired(id);
            }
        }

        // A hit in battle: percent (of the base health) adds to the damage, up to 1.
        public void addDamage(string id, float percent)
        {
            m_damage[id] = System.Math.Min(1.0f, getDamagePercent(id) + System.Math.Max(0.0f, percent));
        }

        public void completeEndedRepairs()
        {
            long now = utils.TimeUtils.getServerTime();
            List<string> ended = new List<string>();
            foreach (KeyValuePair<string, long> repair in m_repairEnd)
            {
                if (repair.Value <= now) ended.Add(repair.Key);
            }
            foreach (string id in ended)
            {
                repairComplete(id, ECompleteType.ClientOnly, "timer");
            }
        }

        public bool isBeingRepaired(string id)
        {
            long end;
            return m_repairEnd.TryGetValue(id, out end) && end > utils.TimeUtils.getServerTime();
        }

        public bool anyBeingRepaired()
        {
            return m_mechs.Exists(mech => isBeingRepaired(mech.Id));
        }

        // The damage left now: a repair takes it off at the rate of a full repair in REPAIR_SECONDS.
        public float getCurrentDamagePercent(string id)
        {
            float damage = getDamagePercent(id);
            long end;
            if (damage > 0.0f && m_repairEnd.TryGetValue(id, out end))
            {
                long remaining = System.Math.Max(0, end - utils.TimeUtils.getServerTime());
                damage = System.Math.Min(damage, (float)remaining / REPAIR_SECONDS);
            }
            return damage;
        }

        // The mechs' mean health from 0 to 1; 1 without a mech.
        public float getTotalHealthPercent()
        {
            if (m_mechs.Count == 0)
            {
                return 1.0f;
            }
            float health = 0.0f;
            foreach (Mech mech in m_mechs)
            {
                health += 1.0f - getCurrentDamagePercent(mech.Id);
            }
            return health / m_mechs.Count;
        }

        public int getLongestRemainingRepairTime(ref float timeRequired)
        {
            long now = utils.TimeUtils.getServerTime();
            long longest = 0;
            foreach (Mech mech in m_mechs)
            {
                long end;
                if (m_repairEnd.TryGetValue(mech.Id, out end) && end - now > longest)
                {
                    longest = end - now;
                    timeRequired = REPAIR_SECONDS * getDamagePercent(mech.Id);
                }
            }
            return (int)longest;
        }

        // The mechs that can go to battle: not under repair unless includeRepairing, not wrecked
        // (damage 1) unless includeDestroyed.
        public List<Mech> getAvailableMechs(bool includeRepairing, bool includeDestroyed = false)
        {
            return m_mechs.FindAll(mech => (includeRepairing || !isBeingRepaired(mech.Id)) && (includeDestroyed || getCurrentDamagePercent(mech.Id) < 1.0f));
        }

        public int numMechsWithActivePowerCells()
        {
            long now = utils.TimeUtils.getServerTime();
            return m_mechs.FindAll(mech => mech.PowerCellEnd > now).Count;
        }

        // typeIndex is Player.getComponentTypeIndex of the slot.
        public void setComponentSlotLevel(string mechId, int typeIndex, int level)
        {
            Mech mech = m_mechs.Find(m => m.Id == mechId);
            if (mech != null && typeIndex >= 0 && typeIndex < mech.ComponentSlotLevels.Length)
            {
                mech.ComponentSlotLevels[typeIndex] = level;
            }
        }

        // Damaged mechs without a repair under way start one, as long as their damage; repairs
        // that have ended (or all of them, when completeAll) are completed.
        public void updateAutoRepairs(bool completeAll = false)
        {
            long now = utils.TimeUtils.getServerTime();
            foreach (Mech mech in m_mechs)
            {
                float damage = getDamagePercent(mech.Id);
                long end;
                bool repairing = m_repairEnd.TryGetValue(mech.Id, out end);
                if (repairing && (completeAll || end <= now))
                {
                    repairComplete(mech.Id, ECompleteType.ClientOnly, "auto");
                }
                else if (!repairing && damage > 0.0f)
                {
                    m_repairEnd[mech.Id] = now + (long)(REPAIR_SECONDS * damage);
                }
            }
        }

        public int totalMechs()
        {
            return m_mechs.Count;
        }

        public bool hasMech(settings.MechTemplate template)
        {
            return template != null && m_mechs.Exists(mech => mech.Template == template);
        }

        // The highest level among the mechs of the template, or among all of them for null; 0
        // without a mech.
        public int getHighestLevel(settings.MechTemplate template)
        {
            int highest = 0;
            foreach (Mech mech in m_mechs)
            {
                if ((template == null || mech.Template == template) && mech.Level > highest)
                {
                    highest = mech.Level;
                }
            }
            return highest;
        }

        // Writes the power cell keys of an analytics payload.
        public void getPowerCellTracking(Dictionary<string, object> payload)
        {
            payload["mechs_with_power_cells"] = numMechsWithActivePowerCells();
        }
    }
}
