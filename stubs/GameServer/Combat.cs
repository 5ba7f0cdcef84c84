// Stand-in for the game's battle servers: the bases a player attacks (seeded from data/targets.json,
// kept in memory), what an attack costs, and the results of battles, applied to the player's state.
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        JsonObject m_targets;
        long m_battles;

        partial void AddCombatHandlers()
        {
            m_targets = Json.Load(Path.Combine(m_dataDir, "targets.json")).AsObject();
            Func<Call, JsonNode> read = m_handlers["user/read"];
            m_handlers["user/read"] = c => m_targets[Json.Long(c.Args["id"]).ToString()] is JsonObject t ? Target(Json.Long(c.Args["id"]), t) : read(c);
            m_handlers["combat/attack"] = Attack;
            m_handlers["combat/invasion"] = Invasion;
            m_handlers["combat/attack_self"] = c => { Mechs(c.Args["mechs"]); return new JsonObject { ["result"] = true }; };
            m_handlers["player/buy_attack"] = BuyAttack;
            m_handlers["player/rate_app_data"] = c => { Blob("player")["rate_game"] = c.Args["rg"]?.DeepClone(); return true; };
        }

        // A battle's result: unless hidden, the loot of the structures destroyed (each hands over its
        // share of what the target offers, as the client counts it), the XP, the rating's change, the
        // mechs as they came back, the powers used, a tutorial target or a sector won.
        JsonNode Attack(Call c)
        {
            long target = Json.Long(c.Args["target"]);
            bool win = Json.Bool(c.Args["win"]);
            JsonObject player = Blob("player");
            if (!Json.Bool(c.Args["hidden"]))
            {
                long[] loot = Loot(target, (Json.Str(c.Args["killed"]) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Length);
                JsonArray caps = m_config["settings"]["ResourceCaps"].AsArray();
                for (int i = 0; i < 3; i++)
                {
                    long cap = Json.Long(caps[i]);
                    Resources[i] = Json.Long(Resources[i]) + (cap > 0 ? Math.Min(loot[i], cap) : loot[i]);
                }
                long xp = Json.Long(c.Args["xp"]);
                player["tier"]["points"] = Json.Long(player["tier"]["points"]) + xp;
                player["points"] = Json.Long(player["points"]) + xp;
                player["rating"] = Json.Long(player["rating"]) + Json.Long(c.Args["rating"]);
            }
            Mechs(c.Args["mechs"]);
            // Each power that the battle used (its replay's power events) leaves the queue, as on the client (PowersData.used).
            foreach (JsonNode e in (c.Args["replay"]?["events"] as JsonArray ?? new JsonArray()).Where(e => Json.Str(e["_e"]) == "power"))
            {
                if (Powers.FirstOrDefault(p => Json.Long(p["s"]) == POWER_READY && Json.Str(p["t"]) == Json.Str(e["t"])) is JsonNode used)
                {
                    Powers.Remove(used);
                    Console.WriteLine("[powers] " + used["t"] + " " + used["i"] + " used");
                }
            }
            JsonArray tutorial = m_config["tutorial"]["InitialTargets"].AsArray();
            int beaten = (int)Json.Long(player["initial_targets"]);
            if (win && beaten < tutorial.Count && Json.Long(tutorial[beaten]["TargetUserId"]) == target)
            {
                player["initial_targets"] = beaten + 1;
            }
            long sector = Json.Long(c.Args["sector"]);
            JsonArray sectors = Blob("meta")["sectors"].AsArray();
            int index = sectors.ToList().FindIndex(s => Json.Long(s["id"]) == sector);
            if (win && index >= 0)
            {
                // A sector won is held, and opens the next.
                sectors[index]["owned"] = true;
                if (index + 1 < sectors.Count) sectors[index + 1]["unlocked"] = true;
                // A rig challenge's sector (challenge id << 16 | index) won: its intro, the tutorial's
                // hangar upgrade, opens, and the server records that step (22) done.
                JsonArray done = player["tutorial"]["done"].AsArray();
                if (sector >> 16 > 0 && !done.Any(n => Json.Long(n) == 22)) done.Add(22);
            }
            Console.WriteLine("[combat] " + UserId + (win ? " won" : " lost") + " against " + target + ": resources " + Json.Text(Resources) + ", xp " + player["tier"]["points"] + ", rating " + player["rating"]);
            return new JsonObject { ["battle_id"] = ++m_battles, ["r"] = Resources.DeepClone() };
        }

        // An attack's cost by the player's command rank (config metaMap.AttackCostByRank).
        JsonNode BuyAttack(Call c)
        {
            JsonArray costs = m_config["metaMap"]["AttackCostByRank"].AsArray();
            JsonArray cost = costs[Math.Clamp((int)Json.Long(Blob("player")["command_rank"]) - 1, 0, costs.Count - 1)].AsArray();
            if (Enumerable.Range(0, 3).Any(i => Json.Long(Resources[i]) < Json.Long(cost[i]))) return false;
            for (int i = 0; i < 3; i++) Resources[i] = Json.Long(Resources[i]) - Json.Long(cost[i]);
            return new JsonObject { ["r"] = Resources.DeepClone(), ["resourcedouble"] = false };
        }

        // The defender's record of the attack.
        JsonNode Invasion(Call c)
        {
            if (m_targets[Json.Long(c.Args["defender"]).ToString()] is JsonObject t)
            {
                if (t["invasions"] is not JsonArray invasions) t["invasions"] = invasions = new JsonArray();
                invasions.Add(new JsonObject { ["attacker"] = UserId, ["battle_id"] = c.Args["battle_id"]?.DeepClone(), ["percent"] = c.Args["percent"]?.DeepClone(), ["win"] = c.Args["win"]?.DeepClone() });
            }
            return new JsonObject { ["result"] = true };
        }

        // What the client takes (BalanceSettings.calculateLoot): a bot's by its rank, a player's a
        // share of what it holds; each of the n structures of its base hands over an equal part.
        long[] Loot(long target, int killed)
        {
            var loot = new long[3];
            if (m_targets[target.ToString()] is not JsonObject t) return loot;
            JsonObject balance = m_config["balance"].AsObject();
            bool bot = m_config["tutorial"]["InitialTargets"].AsArray().Any(i => Json.Long(i["TargetUserId"]) == target);
            JsonArray byRank = balance["LootByRank"].AsArray();
            int rank = (int)Json.Long(t["player"]["command_rank"]);
            int n = t["structures"].AsArray().Count;
            for (int i = 0; i < 3; i++)
            {
                long available = bot ? Json.Long(byRank[Math.Clamp(rank - 1, 0, byRank.Count - 1)][i])
                    : (long)Math.Floor(Json.Long(t["player"]["resources"][i]) * balance["PvpLootPercent"][i].GetValue<double>());
                loot[i] = Math.Min(available, killed * (long)Math.Ceiling((double)available / n));
            }
            return loot;
        }

        // The mechs as the battle left them: mech id to its record.
        void Mechs(JsonNode mechs)
        {
            foreach (var entry in mechs as JsonObject ?? new JsonObject())
            {
                if (Blob("player")["mechs"].AsArray().FirstOrDefault(m => Json.Str(m["id"]) == entry.Key) is JsonObject mech)
                {
                    foreach (string key in new[] { "health", "power_cell_end", "repair_end" })
                    {
                        if (entry.Value?[key] != null) mech[key] = entry.Value[key].DeepClone();
                    }
                }
            }
        }

        // A target's user record, in the form of the player's: its base from the seed's short lists.
        static JsonNode Target(long id, JsonObject t)
        {
            JsonObject player = t["player"].DeepClone().AsObject();
            player["name"] = t["name"].DeepClone();
            int n = 0;
            var structures = new JsonArray(t["structures"].AsArray().Select(s => (JsonNode)new JsonObject
            {
                ["id"] = ++n, ["template"] = s[0].DeepClone(), ["level"] = 1, ["x"] = s[1].DeepClone(), ["y"] = s[2].DeepClone(), ["rotation"] = 0,
            }).ToArray());
            var walls = new JsonArray(t["walls"].AsArray().Select(w => (JsonNode)new JsonObject
            {
                ["x"] = w[0].DeepClone(), ["y"] = w[1].DeepClone(), ["template"] = "wall", ["destroyed"] = false,
            }).ToArray());
            return new JsonObject
            {
                ["id"] = id,
                ["name"] = t["name"].DeepClone(),
                ["data"] = new JsonObject { ["player"] = player, ["world"] = new JsonObject { ["map_index"] = 0, ["structures"] = structures, ["walls"] = walls }, ["meta"] = new JsonObject() },
            };
        }
    }
}
