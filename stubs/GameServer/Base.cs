// Stand-in for the game's servers: the base's handlers (world/place, upgrade, bypass, collect and
// rewards/claim_defensive). They keep the structures of the player's world blob in memory and check
// each action against the configuration that the stand-in serves (costs, build times, production,
// the upgrade chains and the cells each structure covers). A refusal answers false, as rpc/World.cs
// and rpc/Rewards.cs read it.
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        const int GRID_SIZE = 95;

        JsonObject m_config;

        partial void AddBaseHandlers()
        {
            string current = Json.Str(Json.Load(Path.Combine(m_dataDir, "manifest.json"))["current"]);
            m_config = Json.Load(Path.Combine(m_dataDir, "configuration", "config." + current + ".json")).AsObject();
            m_handlers["world/place"] = Place;
            m_handlers["world/upgrade"] = Upgrade;
            m_handlers["world/bypass"] = Bypass;
            m_handlers["world/collect"] = Collect;
            m_handlers["rewards/claim_defensive"] = ClaimDefensive;
            // The record read at a start holds the constructions that have ended meanwhile as done.
            Func<Call, JsonNode> read = m_handlers["user/read"];
            m_handlers["user/read"] = c => { Settle(); return read(c); };
        }

        JsonArray Structures
        {
            get { return Blob("world")["structures"].AsArray(); }
        }

        JsonObject Template(string id)
        {
            return id == null ? null : m_config["objects"][id] as JsonObject;
        }

        static long[] Amounts(JsonNode node)
        {
            long[] amounts = new long[3];
            for (int i = 0; node is JsonArray list && i < 3 && i < list.Count; i++)
            {
                amounts[i] = (long)Math.Floor(list[i].GetValue<double>());
            }
            return amounts;
        }

        // Takes the cost when the player holds it all.
        bool Pay(long[] cost)
        {
            for (int i = 0; i < 3; i++)
            {
                if (Json.Long(Resources[i]) < cost[i]) return false;
            }
            for (int i = 0; i < 3; i++)
            {
                Resources[i] = Json.Long(Resources[i]) - cost[i];
            }
            return true;
        }

        // "Building,END" or "Upgrading,END": the state the client's machine loads, and its end time.
        static long End(JsonObject structure, out string state)
        {
            string[] parts = (Json.Str(structure["state"]) ?? string.Empty).Split(',');
            state = parts[0];
            return (state == "Building" || state == "Upgrading") && parts.Length > 1 && long.TryParse(parts[1], out long end) ? end : 0;
        }

        string Next(string template)
        {
            return Json.Str((m_config["upgradeMatrix"][template]?["UpgradesTo"] as JsonArray)?[0]);
        }

        // Constructions and upgrades whose time has come are done: an upgrade takes its next level,
        // and the building (new or upgraded) produces from the moment it was finished.
        void Settle()
        {
            foreach (JsonObject structure in Structures.OfType<JsonObject>())
            {
                long end = End(structure, out string state);
                if (end > 0 && end <= Now) Finish(structure, state, end);
            }
        }

        void Finish(JsonObject structure, string state, long end)
        {
            structure.Remove("state");
            if (state == "Upgrading") structure["template"] = Next(Json.Str(structure["template"]));
            structure["collected"] = end;
        }

        JsonObject Find(Call c)
        {
            Settle();
            long id = Json.Long(c.Args["id"]);
            return Structures.OfType<JsonObject>().FirstOrDefault(s => Json.Long(s["id"]) == id);
        }

        // The square of cells a structure covers, centred on its cell (as WorldGrid fills it).
        IEnumerable<(int, int)> Cells(string template, long x, long z)
        {
            int size = Math.Max(1, (int)Math.Round(Template(template)?["Size"]?.GetValue<double>() ?? 1));
            for (long j = z - size / 2; j < z - size / 2 + size; j++)
                for (long i = x - size / 2; i < x - size / 2 + size; i++)
                    yield return ((int)i, (int)j);
        }

        bool Free(string template, long x, long z)
        {
            var taken = new HashSet<(int, int)>();
            foreach (JsonObject s in Structures.OfType<JsonObject>())
                taken.UnionWith(Cells(Json.Str(s["template"]), Json.Long(s["x"]), Json.Long(s["y"])));
            foreach (JsonNode w in Blob("world")["walls"]?.AsArray() ?? new JsonArray())
                taken.Add(((int)Json.Long(w["x"]), (int)Json.Long(w["y"])));
            return Cells(template, x, z).All(c => c.Item1 >= 0 && c.Item2 >= 0 && c.Item1 < GRID_SIZE && c.Item2 < GRID_SIZE && !taken.Contains(c));
        }

        bool Allowed(JsonObject template)
        {
            return Json.Long(template["RequiredCommandRank"]) <= Json.Long(Blob("player")["command_rank"]);
        }

        // world/place with create: a new structure from the build menu, paid and under construction.
        JsonNode Place(Call c)
        {
            Settle();
            string id = Json.Str(c.Args["template"]);
            JsonObject template = Template(id);
            long x = (long)Math.Round(c.Args["x"]?.GetValue<double>() ?? 0);
            long z = (long)Math.Round(c.Args["z"]?.GetValue<double>() ?? 0);
            bool root = !(m_config["upgradeMatrix"] as JsonObject).Any(m => (m.Value["UpgradesTo"] as JsonArray).Any(t => Json.Str(t) == id));
            if (!Json.Bool(c.Args["c"]) || template?["Cost"] == null || !root || !Allowed(template) || !Free(id, x, z) || !Pay(Amounts(template["Cost"])))
            {
                return false;
            }
            long next = Structures.Select(s => Json.Long(s["id"])).DefaultIfEmpty(0).Max() + 1;
            long end = Now + Json.Long(template["BuildTime"]);
            Structures.Add(new JsonObject { ["id"] = next, ["template"] = id, ["x"] = x, ["y"] = z, ["rotation"] = Json.Long(c.Args["r"]), ["state"] = "Building," + end });
            Console.WriteLine("[base] " + id + " " + next + " placed at " + x + "," + z + ", built at " + end);
            return new JsonObject { ["id"] = next, ["end"] = end, ["r"] = Resources.DeepClone() };
        }

        // A built structure goes up one level of its chain, paying the next level's cost.
        JsonNode Upgrade(Call c)
        {
            JsonObject structure = Find(c);
            string next = structure == null ? null : Next(Json.Str(structure["template"]));
            JsonObject template = Template(next);
            if (template == null || End(structure, out _) > 0 || Json.Bool(c.Args["instant"]) || !Allowed(template) || !Pay(Amounts(template["Cost"])))
            {
                return false;
            }
            long end = Now + Json.Long(template["BuildTime"]);
            structure["state"] = "Upgrading," + end;
            Console.WriteLine("[base] " + structure["id"] + " upgrading to " + next + " until " + end);
            return new JsonObject { ["end"] = end, ["r"] = Resources.DeepClone() };
        }

        // Finishes a construction or an upgrade now, for influence by the time left.
        JsonNode Bypass(Call c)
        {
            JsonObject structure = Find(c);
            string state = null;
            long end = structure == null ? 0 : End(structure, out state);
            long cost = SpeedUpCost(end - Now);
            if (end <= 0 || !Pay(new long[] { 0, 0, cost }))
            {
                return false;
            }
            Finish(structure, state, Now);
            Console.WriteLine("[base] " + structure["id"] + " finished for " + cost + " influence");
            return new JsonObject { ["r"] = Resources.DeepClone() };
        }

        long SpeedUpCost(long seconds)
        {
            long per = Math.Max(1, Json.Long(m_config["settings"]["SpeedUpSecondsPerInfluence"]));
            return Math.Max(1, (seconds + per - 1) / per);
        }

        // What a built resource building made since its last collection (up to what it holds, and
        // what the player's storage caps leave room for), counted to the time the client sent when that is not ahead of the server's.
        JsonNode Collect(Call c)
        {
            JsonObject structure = Find(c);
            JsonObject template = Template(Json.Str(structure?["template"]));
            if (template == null || End(structure, out _) > 0)
            {
                return false;
            }
            long ts = Math.Min(Json.Long(c.Args["ts"]), Now);
            long seconds = Math.Max(0, ts - Json.Long(structure["collected"]));
            JsonArray rates = template["ResourcesPerHour"] as JsonArray;
            long capacity = Json.Long(template["Capacity"]);
            long[] made = new long[3];
            for (int i = 0; rates != null && i < 3 && i < rates.Count; i++)
            {
                made[i] = Math.Min(capacity, (long)Math.Floor(rates[i].GetValue<double>() * seconds / 3600.0));
                made[i] = Math.Max(0, Math.Min(made[i], Json.Long(m_config["settings"]["ResourceCaps"][i]) - Json.Long(Resources[i])));
                Resources[i] = Json.Long(Resources[i]) + made[i];
            }
            structure["collected"] = ts;
            Console.WriteLine("[base] " + structure["id"] + " collected " + string.Join(",", made));
            return new JsonObject { ["r"] = Resources.DeepClone() };
        }

        // A defensive merit earned while the player was away: its influence, once.
        JsonNode ClaimDefensive(Call call)
        {
            string id = Json.Str(call.Args["template_id"]);
            JsonArray list = Blob("player")["rewards"]?[id] as JsonArray;
            JsonNode reward = list?.FirstOrDefault(r => Json.Long(r["s"]) == Json.Long(call.Args["source_id"]));
            JsonObject merit = m_config["merits"][id] as JsonObject;
            if (reward == null || merit == null || !Json.Bool(merit["Defense"]))
            {
                return false;
            }
            long level = Math.Max(1, Json.Long(reward["l"]));
            double each = merit["Reward"].GetValue<double>() * (1 + (merit["LevelBonus"]?.GetValue<double>() ?? 0) * (level - 1));
            JsonArray c = reward["c"] as JsonArray;
            double counts = c != null && c.Count > 0 ? c.Sum(n => n.GetValue<double>()) : 1;
            long value = (long)Math.Ceiling(each * counts);
            list.Remove(reward);
            Resources[2] = Json.Long(Resources[2]) + value;
            Console.WriteLine("[base] defensive reward " + id + "/" + Json.Long(reward["s"]) + " claimed: " + value + " influence");
            return new JsonObject { ["r"] = Resources.DeepClone() };
        }
    }
}
