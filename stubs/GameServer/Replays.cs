// Stand-in for the game's replay and revenge servers; the real servers are not rebuilt. The replay of
// each battle fought (combat/attack) is kept in memory with the attacker's inbox row that reports it
// (seeded from data/replays.json: the defence that the seeded inbox reports), and handed out by its
// key (replay/get) with the base it was fought on; a revenge's permission tells the attacker's
// alliance and the cooldown left (user/readRevengePermission), and a revenge fought marks its row.
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        // combat/CombatState.cs RevengeState: FROM_REVENGE, HAVE_REVENGE.
        const int FROM_REVENGE = 1;
        const int HAVE_REVENGE = 2;

        JsonObject m_replays;
        JsonObject m_replaySeed;

        partial void AddReplayHandlers()
        {
            Func<Call, JsonNode> attack = m_handlers["combat/attack"];
            m_handlers["combat/attack"] = c => Recorded(c, attack);
            m_handlers["replay/get"] = GetReplay;
            m_handlers["user/readRevengePermission"] = RevengePermission;
        }

        // The replays of this run, seeded again after a reset of the players.
        JsonObject Replays
        {
            get
            {
                if (m_replaySeed != m_seeded)
                {
                    m_replaySeed = m_seeded;
                    m_replays = Json.Load(Path.Combine(m_dataDir, "replays.json")).AsObject();
                }
                return m_replays;
            }
        }

        // A battle reported: its replay is kept under the battle's id, which the attacker's new
        // inbox row names; a revenge marks the defence row it answered.
        JsonNode Recorded(Call c, Func<Call, JsonNode> attack)
        {
            long[] before = Enumerable.Range(0, 3).Select(i => Json.Long(Resources[i])).ToArray();
            JsonNode result = attack(c);
            if (c.Error != 0 || Json.Bool(c.Args["hidden"]) || c.Args["replay"] is not JsonObject replay)
            {
                return result;
            }
            long target = Json.Long(c.Args["target"]);
            string key = Json.Str(result["battle_id"]);
            Replays[key] = new JsonObject { ["user"] = target, ["replay"] = replay.DeepClone() };
            JsonNode card = m_targets[target.ToString()];
            JsonObject alliance = AllianceOfMember(target);
            int irs = (int)Json.Long(c.Args["irs"]);
            JsonObject row = AddInbox("atk", Json.Str(card?["name"]), new JsonObject
            {
                ["s"] = new JsonArray(Enumerable.Range(0, 3).Select(i => (JsonNode)(Json.Long(Resources[i]) - before[i])).ToArray()),
                ["rs"] = Json.Bool(c.Args["win"]),
                ["t"] = replay["length"]?.DeepClone(),
                ["rta"] = Json.Long(c.Args["rating"]),
                ["tai"] = alliance?["_id"]?.DeepClone(),
                ["tan"] = alliance?["name"]?.DeepClone(),
                ["taf"] = alliance?["insignia"]?.DeepClone(),
                ["irs"] = irs,
                ["i"] = target,
                ["n"] = card?["name"]?.DeepClone(),
                ["cr"] = card?["player"]?["command_rank"]?.DeepClone(),
                ["rt"] = card?["player"]?["rating"]?.DeepClone(),
            });
            row["from_user_id"] = target;
            row["metadata"] = key;
            if (irs == FROM_REVENGE && m_user["inbox"].AsArray().FirstOrDefault(m => Json.Long(m["id"]) == Json.Long(c.Args["trans"]))?["data"] is JsonObject answered)
            {
                answered["irs"] = HAVE_REVENGE;
                Console.WriteLine("[revenge] " + UserId + " took revenge on " + target + " for inbox row " + Json.Long(c.Args["trans"]));
            }
            Console.WriteLine("[replay] " + key + ": " + replay["events"]?.AsArray().Count + " events, " + Json.Str(replay["length"]) + " s, inbox row " + row["id"]);
            return result;
        }

        // A replay by its key: the events and the user record of the base it was fought on (the
        // seeded reports of the player's attacks name replays that are not held).
        JsonNode GetReplay(Call c)
        {
            string key = Json.Str(c.Args["key"]) ?? "";
            if (Replays[key] is not JsonObject kept)
            {
                // The reply holds no user: Replay.play leaves it there.
                Console.WriteLine("[replay] no replay " + key);
                return new JsonObject();
            }
            long user = Json.Long(kept["user"]);
            JsonNode record = user == UserId ? new JsonObject { ["id"] = UserId, ["name"] = m_user["name"].DeepClone(), ["data"] = m_user["data"].DeepClone() }
                : m_targets[user.ToString()] is JsonObject t ? Target(user, t) : null;
            if (record == null)
            {
                return Fail(c, ERROR_NO_SUCH_USER);
            }
            Console.WriteLine("[replay] " + key + " played (" + Json.Str(c.Args["tag"]) + "): the base of " + user + ", " + kept["replay"]["events"].AsArray().Count + " events");
            return new JsonObject { ["user"] = record, ["replay"] = kept["replay"].DeepClone() };
        }

        // The attacker's alliance ("" when in none) and the seconds until the player may answer
        // the attacker's last revenge (session.json's revenge_cooldown from that row's time).
        JsonNode RevengePermission(Call c)
        {
            long attacker = Json.Long(c.Args["atkid"]);
            long last = m_user["inbox"].AsArray().Where(m => Json.Long(m["from_user_id"]) == attacker && m["data"] is JsonObject d && Json.Long(d["irs"]) == FROM_REVENGE)
                .Select(m => Json.Long(m["stamp"])).DefaultIfEmpty(0).Max();
            long cooldown = Math.Max(0, last + Json.Long(m_settings["revenge_cooldown"]) - Now);
            string alliance = Json.Str(AllianceOfMember(attacker)?["_id"]) ?? "";
            Console.WriteLine("[revenge] " + attacker + ": alliance '" + alliance + "', cooldown " + cooldown + " s");
            return new JsonObject { ["sali"] = alliance, ["cds"] = cooldown };
        }
    }
}
