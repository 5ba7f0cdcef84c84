// Stand-in for the game's servers: command rank, mech repair, the power build queue and research,
// kept in the player's record. Costs, times and ranks come from the shipped configuration
// (m_config: data/configuration), as the client reads them. A refused call answers false,
// which the client's rpc wrappers turn into their failure code.
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        // world/PowersData.cs: the states of a queued power.
        const int POWER_BUILDING = 1;
        const int POWER_READY = 2;
        const int POWER_WAITING = 4;
        // rpc/Research.cs: the research types.
        const int RESEARCH_SLOT_UNLOCK = 1;
        const int RESEARCH_SLOT_UPGRADE = 2;
        const int RESEARCH_POWER_UPGRADE = 6;

        partial void AddRankHandlers()
        {
            m_handlers["player/upgrade_rank"] = UpgradeRank;
            m_handlers["world/repair"] = RepairMechs;
            m_handlers["player/buy_power"] = c => BuyPower(c, POWER_WAITING);
            m_handlers["player/buy_power_instant"] = c => BuyPower(c, POWER_READY);
            m_handlers["player/start_power"] = StartPower;
            m_handlers["player/stop_power"] = StopPower;
            m_handlers["player/skip_powers"] = c => SkipPowers(c, Json.Array(c.Args["ids"]));
            m_handlers["player/power_complete"] = PowerComplete;
            m_handlers["player/set_player_news"] = c => { Blob("player")["news"] = c.Args["items"]?.DeepClone(); return true; };
            m_handlers["research/start"] = StartResearch;
            m_handlers["research/complete"] = CompleteResearch;
        }

        JsonObject Reply()
        {
            return new JsonObject { ["r"] = Resources.DeepClone(), ["xp"] = Blob("player")["tier"]["points"].DeepClone() };
        }

        // player/upgrade_rank {rank}: the rank the client holds goes up by one, for the cost of that
        // rank (balance.CommandRankCost); {"r", "action"}: no command message goes with it.
        JsonNode UpgradeRank(Call c)
        {
            JsonObject player = Blob("player");
            long rank = Json.Long(player["command_rank"]);
            JsonArray costs = m_config["balance"]["CommandRankCost"].AsArray();
            if (Json.Long(c.Args["rank"]) != rank || rank < 1 || rank > costs.Count || !Pay(Amounts(costs[(int)rank - 1])))
            {
                Console.WriteLine("[rank] upgrade from rank " + rank + " refused");
                return false;
            }
            player["command_rank"] = rank + 1;
            m_user["time_at_command_rank"] = 0;
            Console.WriteLine("[rank] command rank " + (rank + 1) + ", resources " + Json.Text(Resources));
            return new JsonObject { ["r"] = Resources.DeepClone(), ["action"] = 0 };
        }

        // world/repair: the damaged mechs are repaired at once; {"repaired": [mech ids]}.
        JsonNode RepairMechs(Call c)
        {
            var repaired = new JsonArray();
            foreach (JsonNode mech in Blob("player")["mechs"].AsArray())
            {
                if (mech["health"].GetValue<double>() < 1.0)
                {
                    mech["health"] = 1.0;
                    mech["repair_end"] = 0;
                    repaired.Add(Json.Long(mech["id"]));
                }
            }
            Console.WriteLine("[repair] mechs " + Json.Text(repaired) + " repaired");
            return repaired.Count == 0 ? false : new JsonObject { ["repaired"] = repaired };
        }

        JsonArray Powers
        {
            get { return Blob("player")["powers"] as JsonArray ?? (JsonArray)(Blob("player")["powers"] = new JsonArray()); }
        }

        JsonObject Power(JsonNode id)
        {
            return Powers.FirstOrDefault(p => Json.Long(p["i"]) == Json.Long(id)) as JsonObject;
        }

        JsonObject PowerTemplate(JsonObject power)
        {
            return m_config["powers"][Json.Str(power["t"])] as JsonObject;
        }

        // player/buy_power {id, pid, time}: a new charge of the power joins the queue (waiting), or
        // is ready at once (buy_power_instant); it costs the power's PowerCost.
        JsonNode BuyPower(Call c, int state)
        {
            JsonObject template = m_config["powers"][Json.Str(c.Args["pid"]) ?? ""] as JsonObject;
            if (template == null || Power(c.Args["id"]) != null || Json.Long(template["RequiredCommandRank"]) > Json.Long(Blob("player")["command_rank"]) || !Pay(Amounts(template["PowerCost"])))
            {
                return false;
            }
            var power = new JsonObject { ["s"] = state, ["t"] = Json.Str(c.Args["pid"]), ["i"] = Json.Long(c.Args["id"]) };
            if (state == POWER_WAITING)
            {
                power["st"] = Now;
            }
            Powers.Add(power);
            Console.WriteLine("[powers] " + power["t"] + " " + power["i"] + " bought");
            return Reply();
        }

        // player/start_power {id, st}: a waiting charge builds from st (not later than now), while no
        // other builds.
        JsonNode StartPower(Call c)
        {
            JsonObject power = Power(c.Args["id"]);
            long start = Json.Long(c.Args["st"]);
            if (power == null || Json.Long(power["s"]) != POWER_WAITING || start > Now || Powers.Any(p => Json.Long(p["s"]) == POWER_BUILDING))
            {
                return false;
            }
            power["s"] = POWER_BUILDING;
            power["st"] = start;
            Console.WriteLine("[powers] " + power["t"] + " " + power["i"] + " building");
            return true;
        }

        // player/stop_power {id}: the charge leaves the queue and its PowerCost comes back, for a
        // building one in the share of its build time still to run (rounded up).
        JsonNode StopPower(Call c)
        {
            JsonObject power = Power(c.Args["id"]);
            if (power == null)
            {
                return false;
            }
            // In single precision, as the client works its refund out.
            float factor = 1;
            if (Json.Long(power["s"]) == POWER_BUILDING)
            {
                long buildTime = Json.Long(PowerTemplate(power)["BuildTime"]);
                factor = Math.Max(0, Json.Long(power["st"]) + buildTime - Now) / (float)buildTime;
            }
            JsonArray cost = PowerTemplate(power)["PowerCost"].AsArray();
            for (int i = 0; i < 3 && i < cost.Count; i++)
            {
                Resources[i] = Json.Long(Resources[i]) + (long)Math.Ceiling((int)Json.Long(cost[i]) * factor);
            }
            Powers.Remove(power);
            Console.WriteLine("[powers] " + power["t"] + " " + power["i"] + " stopped, resources " + Json.Text(Resources));
            return Reply();
        }

        // player/skip_powers {ids}: the charges are ready at once. The code names no price for it.
        JsonNode SkipPowers(Call c, JsonArray ids)
        {
            var powers = (ids ?? new JsonArray()).Select(Power).ToList();
            if (powers.Count == 0 || powers.Any(p => p == null || Json.Long(p["s"]) == POWER_READY))
            {
                return false;
            }
            foreach (JsonObject power in powers)
            {
                power["s"] = POWER_READY;
                power.Remove("st");
            }
            Console.WriteLine("[powers] " + Json.Text(ids) + " skipped");
            return Reply();
        }

        // player/power_complete {id}: a building charge whose build time has run is ready.
        JsonNode PowerComplete(Call c)
        {
            JsonObject power = Power(c.Args["id"]);
            if (power == null || Json.Long(power["s"]) != POWER_BUILDING || Json.Long(power["st"]) + Json.Long(PowerTemplate(power)["BuildTime"]) > Now + 1)
            {
                Console.WriteLine("[powers] completion of " + c.Args["id"] + " refused");
                return false;
            }
            power["s"] = POWER_READY;
            power.Remove("st");
            Console.WriteLine("[powers] " + power["t"] + " " + power["i"] + " ready");
            return true;
        }

        JsonObject Research
        {
            get { return Blob("player")["research"] as JsonObject ?? (JsonObject)(Blob("player")["research"] = new JsonObject()); }
        }

        // How long a research runs, as world/ResearchData.cs reads it: a power's UpgradeTime, or for a
        // component slot id "slot.mech.level" the slot's UpgradeTime (level < 0) or its level's time.
        long ResearchTime(string id, int type)
        {
            if (type == RESEARCH_POWER_UPGRADE)
            {
                return Json.Long(m_config["powers"][id]?["UpgradeTime"]);
            }
            string[] parts = id.Split('.');
            JsonNode slot = m_config["balance"]["LoadoutSlots"][parts[0]];
            int level = int.Parse(parts[2]);
            return level < 0 ? Json.Long(slot["UpgradeTime"]) : Json.Long(slot["LevelUpgradeTimes"][level]);
        }

        // research/start {id, type, time}: a slot unlock costs the slot's RequiredXP of tier points,
        // a power upgrade the power's Cost; one research per id.
        JsonNode StartResearch(Call c)
        {
            string id = Json.Str(c.Args["id"]) ?? "";
            int type = (int)Json.Long(c.Args["type"]);
            JsonObject tier = Blob("player")["tier"].AsObject();
            bool slot = id.Split('.').Length == 3 && m_config["balance"]["LoadoutSlots"][id.Split('.')[0]] != null;
            bool known = (type == RESEARCH_POWER_UPGRADE && m_config["powers"][id] != null) || ((type == RESEARCH_SLOT_UNLOCK || type == RESEARCH_SLOT_UPGRADE) && slot);
            if (!known || Research.ContainsKey(id))
            {
                return false;
            }
            if (type == RESEARCH_SLOT_UNLOCK)
            {
                long xp = Json.Long(m_config["balance"]["LoadoutSlots"][id.Split('.')[0]]["RequiredXP"]);
                if (Json.Long(tier["points"]) < xp)
                {
                    return false;
                }
                tier["points"] = Json.Long(tier["points"]) - xp;
            }
            else if (type == RESEARCH_POWER_UPGRADE && !Pay(Amounts(m_config["powers"][id]["Cost"])))
            {
                return false;
            }
            Research[id] = Now;
            Console.WriteLine("[research] " + id + " started, " + ResearchTime(id, type) + " s, resources " + Json.Text(Resources) + ", xp " + tier["points"]);
            return Reply();
        }

        // research/complete {id, type, bribe}: the research ends when its time has run, or at once with
        // bribe (the code names no price for it); a power upgrade gives one charge of the power.
        JsonNode CompleteResearch(Call c)
        {
            string id = Json.Str(c.Args["id"]) ?? "";
            int type = (int)Json.Long(c.Args["type"]);
            if (!Research.ContainsKey(id) || (!Json.Bool(c.Args["bribe"]) && Json.Long(Research[id]) + ResearchTime(id, type) > Now + 1))
            {
                Console.WriteLine("[research] completion of " + id + " refused");
                return false;
            }
            Research.Remove(id);
            if (type == RESEARCH_POWER_UPGRADE)
            {
                JsonObject inventory = Blob("player")["inventory"].AsObject();
                inventory[id] = Json.Long(inventory[id]) + 1;
            }
            else
            {
                string[] parts = id.Split('.');
                JsonObject mech = Blob("player")["mechs"].AsArray().FirstOrDefault(m => Json.Str(m["id"]) == parts[1]) as JsonObject;
                if (mech != null)
                {
                    JsonArray slots = mech["slots"] as JsonArray ?? (JsonArray)(mech["slots"] = new JsonArray(0, 0, 0, 0));
                    slots[Array.IndexOf(new[] { "Weapon", "Ability", "Frame", "Core" }, parts[0])] = int.Parse(parts[2]) + 2;
                }
            }
            Console.WriteLine("[research] " + id + " complete");
            return Reply();
        }
    }
}
