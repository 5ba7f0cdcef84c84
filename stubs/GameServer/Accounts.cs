// Stand-in for the game's servers: one user record per SDK account, and the tutorial's progress;
// the real servers are not rebuilt. The account that data/player.json names (sdk_uid) is the seeded
// player; any other account that signs in gets a new player's record, seeded from data/newplayer.json.
// Each session serves the record of the account that opened it (m_user, for the calls it makes).
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        readonly Dictionary<string, JsonObject> m_accounts = new Dictionary<string, JsonObject>();
        readonly Dictionary<string, JsonObject> m_sessionUsers = new Dictionary<string, JsonObject>();
        JsonObject m_seeded;

        partial void AddAccountHandlers()
        {
            // rpc/Tutorial.cs: a step done, a step pending (add) or no longer pending.
            m_handlers["tutorial/done"] = c => Step(c, true);
            m_handlers["tutorial/pending"] = c => Step(c, false);
        }

        void ResetAccounts()
        {
            m_accounts.Clear();
            m_sessionUsers.Clear();
            m_seeded = m_user;
            m_accounts[Json.Str(m_user["sdk_uid"])] = m_user;
        }

        // The record of the call's player: the SDK account that a sign-in call names, else the session's.
        JsonObject UserOf(Call call, string token)
        {
            string account = Json.Str(call.Args["udid"]);
            if (s_open.Contains(call.Name) && !string.IsNullOrEmpty(account))
            {
                return Account(account);
            }
            return token != null && m_sessionUsers.TryGetValue(token, out JsonObject user) ? user : m_seeded;
        }

        JsonObject Account(string uid)
        {
            if (!m_accounts.TryGetValue(uid, out JsonObject user))
            {
                user = Json.Load(Path.Combine(m_dataDir, "newplayer.json")).AsObject();
                // The next id that no player holds: neither an account nor one of the other players' bases.
                long id = m_accounts.Values.Max(u => Json.Long(u["id"])) + 1;
                while (m_targets.ContainsKey(id.ToString())) id++;
                user["id"] = id;
                user["sdk_uid"] = uid;
                user["date_created"] = Now;
                user["date_modified"] = Now;
                m_accounts[uid] = user;
                Console.WriteLine("[account] " + uid + " -> new player " + user["id"]);
            }
            return user;
        }

        // A name is in use when another player holds it, or it is among the names the players know.
        bool NameInUse(string name)
        {
            return m_accounts.Values.Any(u => u != m_user && string.Equals(Json.Str(u["name"]), name, StringComparison.OrdinalIgnoreCase)
                || (u["other_names"] as JsonArray ?? new JsonArray()).Any(n => string.Equals(Json.Str(n), name, StringComparison.OrdinalIgnoreCase)));
        }

        // tutorial/done: the step is done; tutorial/pending: the step is pending (add) or no longer pending.
        JsonNode Step(Call c, bool done)
        {
            long id = Json.Long(c.Args["id"]);
            JsonObject tutorial = Blob("player")["tutorial"].AsObject();
            JsonArray doneIds = tutorial["done"].AsArray();
            JsonArray pending = tutorial["pending"].AsArray();
            bool add = !done && Json.Bool(c.Args["add"]);
            if (!add)
            {
                foreach (JsonNode n in pending.Where(n => Json.Long(n) == id).ToList())
                {
                    pending.Remove(n);
                }
            }
            JsonArray list = done ? doneIds : add ? pending : null;
            if (list != null && !doneIds.Concat(pending).Any(n => Json.Long(n) == id))
            {
                list.Add(id);
            }
            Console.WriteLine("[tutorial] " + UserId + " done " + Json.Text(doneIds) + " pending " + Json.Text(pending));
            return true;
        }
    }
}
