// Stand-in for the game's servers: the zone wars between alliances (zone_war/*); the real servers are
// not rebuilt. Seeded with the alliances from data/alliances.json ("zone_wars") and kept in memory.
// A war: "sides" (its two alliances), "joined" (the players taking part), "hexes" ({"x", "y", "owner",
// "members": {alliance: [ids]}, "attackers": {alliance: [ids]}}) and "scores" (the defence each
// member was placed with). A hex is held by the alliance whose members sit on it, or by the one whose
// attackers took it; a hex held by the other side takes nobody. Each call is logged as "[zonewar] ...".
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        partial void AddZoneWarHandlers()
        {
            m_handlers["zone_war/fetch"] = c => ZoneWarCall(c, (war, aid, id) => null);
            m_handlers["zone_war/join"] = c => ZoneWarCall(c, (war, aid, id) =>
            {
                if (!Members(AllianceOf(aid)).ContainsKey(id.ToString())) return "not a member of " + aid;
                if (!war["joined"].AsArray().Any(j => Json.Long(j) == id)) war["joined"].AsArray().Add(id);
                return null;
            });
            m_handlers["zone_war/leave"] = c => ZoneWarCall(c, (war, aid, id) =>
            {
                RemovePlacement(war, id);
                RemoveId(war["joined"].AsArray(), id);
                return null;
            });
            m_handlers["zone_war/add_member"] = c => ZoneWarCall(c, (war, aid, id) =>
            {
                long x = Json.Long(c.Args["x"]), y = Json.Long(c.Args["y"]);
                long size = Json.Long(Json.Load(Path.Combine(m_dataDir, "configuration", "config.964.json"))["zoneWar"]["MapSize"]);
                if (!war["joined"].AsArray().Any(j => Json.Long(j) == id)) return id + " has not joined";
                if (x < 0 || y < 0 || x >= size || y >= size) return "no hex " + x + "," + y;
                JsonObject hex = war["hexes"].AsArray().Cast<JsonObject>().FirstOrDefault(h => Json.Long(h["x"]) == x && Json.Long(h["y"]) == y);
                string owner = hex == null ? null : Json.Str(hex["owner"]);
                if (owner != null && owner != aid) return x + "," + y + " is held by " + owner;
                RemovePlacement(war, id);
                if (hex == null) war["hexes"].AsArray().Add(hex = new JsonObject { ["x"] = x, ["y"] = y, ["members"] = new JsonObject(), ["attackers"] = new JsonObject() });
                hex["owner"] = aid;
                JsonObject members = hex["members"].AsObject();
                if (members[aid] == null) members[aid] = new JsonArray();
                members[aid].AsArray().Add(id);
                war["scores"][id.ToString()] = Json.Long(c.Args["sc"]);
                return null;
            });
            m_handlers["zone_war/remove_member_placement"] = c => ZoneWarCall(c, (war, aid, id) =>
            {
                RemovePlacement(war, id);
                return null;
            });
        }

        // The war of the call's alliance ("aid") after the action on the player ("id"): the war and
        // the names of its sides; false when the alliance is in none or the action is refused.
        JsonNode ZoneWarCall(Call c, Func<JsonObject, string, long, string> action)
        {
            string aid = Json.Str(c.Args["aid"]);
            long id = Json.Long(c.Args["id"]);
            JsonObject war = Alliances == null ? null : (m_alliancesOf["zone_wars"] as JsonArray)?.Cast<JsonObject>().FirstOrDefault(w => w["sides"].AsArray().Any(s => Json.Str(s) == aid));
            string refused = war == null ? "no zone war" : action(war, aid, id);
            Console.WriteLine("[zonewar] " + c.Name + " " + aid + (id != 0 ? " " + id : "") + (c.Args["x"] != null ? " at " + Json.Long(c.Args["x"]) + "," + Json.Long(c.Args["y"]) : "") + (refused != null ? " refused: " + refused : ""));
            if (refused != null) return false;
            JsonObject reply = war.DeepClone().AsObject();
            reply["names"] = new JsonObject(war["sides"].AsArray().Select(s => KeyValuePair.Create(Json.Str(s), (JsonNode)Json.Str(AllianceOf(Json.Str(s))?["name"]))));
            return reply;
        }

        // Takes the player off the hex he sits on; a hex left with none of its holder's members or
        // attackers is held by nobody.
        static void RemovePlacement(JsonObject war, long id)
        {
            foreach (JsonObject hex in war["hexes"].AsArray().Cast<JsonObject>())
            {
                foreach (var members in hex["members"].AsObject()) RemoveId(members.Value.AsArray(), id);
                string owner = Json.Str(hex["owner"]);
                if (owner != null && (hex["members"][owner]?.AsArray().Count ?? 0) == 0 && (hex["attackers"][owner]?.AsArray().Count ?? 0) == 0) hex["owner"] = null;
            }
        }

        static void RemoveId(JsonArray ids, long id)
        {
            foreach (JsonNode found in ids.Where(j => Json.Long(j) == id).ToArray()) ids.Remove(found);
        }
    }
}
