// Stand-in for the game's servers: the alliances (members, ranks and their rights, invites,
// applications) and the leaderboard; the real servers are not rebuilt. Seeded from data/alliances.json
// (the alliances and the other players) and kept in memory; the players who sign in (Accounts.cs)
// take part with their own records. What concerns a player (a new alliance, a join, an application,
// a kick) reaches that player's inbox: the record's own for a player who signs in, one kept here for
// the others; each is logged as "[alliance] inbox <id> <- <type>".
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        // The ranks of world/alliance/Alliance.cs, lowest first.
        static readonly string[] s_ranks = { "none", "member", "moderator", "leader" };

        JsonObject m_allianceSeed;
        JsonObject m_alliancesOf;
        readonly Dictionary<long, JsonArray> m_otherInboxes = new Dictionary<long, JsonArray>();
        int m_nextAlliance;

        partial void AddAllianceHandlers()
        {
            m_handlers["alliance/read"] = c => Allied(c, a => AllianceReply(a, true));
            m_handlers["alliance/search"] = Search;
            m_handlers["alliance/create"] = CreateAlliance;
            m_handlers["alliance/join"] = c => Allied(c, a => Join(a, UserId, true));
            m_handlers["alliance/apply"] = c => Allied(c, a => Apply(a, c));
            m_handlers["alliance/leave"] = c => Allied(c, a => Leave(a, UserId) ? true : false);
            m_handlers["alliance/promote"] = c => Allied(c, a => Rank(a, c, +1));
            m_handlers["alliance/demote"] = c => Allied(c, a => Rank(a, c, -1));
            m_handlers["alliance/kick"] = c => Allied(c, a => Kick(a, c));
            m_handlers["alliance/accept_application"] = c => Allied(c, a => Answer(a, c, true));
            m_handlers["alliance/decline_application"] = c => Allied(c, a => Answer(a, c, false));
            m_handlers["alliance/remove_invite"] = c => Allied(c, a => RemoveInvite(a, c));
            m_handlers["alliance/modify"] = c => Allied(c, a => Modify(a, c));
            m_handlers["leaderboard/top"] = c => Leaderboard();
        }

        // The alliances of this run, seeded again after a reset of the players.
        JsonArray Alliances
        {
            get
            {
                if (m_allianceSeed != m_seeded)
                {
                    m_allianceSeed = m_seeded;
                    m_alliancesOf = Json.Load(Path.Combine(m_dataDir, "alliances.json")).AsObject();
                    m_otherInboxes.Clear();
                    m_nextAlliance = m_alliancesOf["alliances"].AsArray().Count + 1;
                }
                return m_alliancesOf["alliances"].AsArray();
            }
        }

        // The seed's rights and players, of this run.
        JsonObject Seed
        {
            get { return Alliances == null ? null : m_alliancesOf; }
        }

        JsonObject AllianceOf(string id)
        {
            return Alliances.FirstOrDefault(a => Json.Str(a["_id"]) == id) as JsonObject;
        }

        // The call's alliance ("aid"); a refusal (false) when there is none of that id.
        JsonNode Allied(Call c, Func<JsonObject, JsonNode> action)
        {
            JsonObject alliance = AllianceOf(Json.Str(c.Args["aid"]));
            if (alliance == null)
            {
                Console.WriteLine("[alliance] " + c.Name + ": no alliance " + Json.Str(c.Args["aid"]));
                return false;
            }
            return action(alliance);
        }

        // A player's card: {"name", "cr", "rt", "pay"}, from the record of a player who signs in or the seed.
        JsonObject PlayerInfo(long id)
        {
            JsonObject user = m_accounts.Values.FirstOrDefault(u => Json.Long(u["id"]) == id);
            if (user != null)
            {
                JsonNode player = user["data"]["player"];
                return new JsonObject { ["name"] = Json.Str(user["name"]), ["cr"] = Json.Long(player["command_rank"]), ["rt"] = Json.Long(player["rating"] ?? 1000), ["pay"] = Json.Bool(user["payer"]) ? 1 : 0 };
            }
            JsonNode seed = Seed["players"].AsArray().FirstOrDefault(p => Json.Long(p["id"]) == id);
            return seed == null ? new JsonObject { ["name"] = "Player " + id } : new JsonObject { ["name"] = seed["name"].DeepClone(), ["cr"] = seed["cr"].DeepClone(), ["rt"] = seed["rt"].DeepClone(), ["pay"] = seed["pay"].DeepClone() };
        }

        static JsonObject Members(JsonObject alliance)
        {
            return alliance["members"].AsObject();
        }

        static int RankOf(JsonObject alliance, long id)
        {
            return Array.IndexOf(s_ranks, Json.Str(Members(alliance)[id.ToString()]) ?? "none");
        }

        bool HasRight(JsonObject alliance, long id, string right)
        {
            JsonArray rights = Seed["rights"][s_ranks[Math.Max(0, RankOf(alliance, id))]] as JsonArray;
            return rights != null && rights.Any(r => Json.Str(r) == right);
        }

        // {"_id", "name", "tag", ... "owner", "nummembers", "rating"} as AllianceInfo reads it.
        JsonObject Info(JsonObject alliance)
        {
            var info = new JsonObject();
            foreach (string key in new[] { "_id", "name", "tag", "description", "invitational_level", "insignia", "locale", "ratingrequirement", "maxnummembers" })
            {
                info[key] = alliance[key]?.DeepClone();
            }
            info["owner"] = Members(alliance).FirstOrDefault(m => Json.Str(m.Value) == "leader").Key;
            info["nummembers"] = Members(alliance).Count;
            info["rating"] = Members(alliance).Sum(m => Json.Long(PlayerInfo(long.Parse(m.Key))["rt"]));
            return info;
        }

        // {"info", "members": {id: {"info", "rank", "time"}}, "rights"}.
        JsonObject AllianceReply(JsonObject alliance, bool rights)
        {
            var members = new JsonObject();
            foreach (var m in Members(alliance))
            {
                members[m.Key] = new JsonObject { ["info"] = PlayerInfo(long.Parse(m.Key)), ["rank"] = Json.Str(m.Value), ["time"] = Json.Long(alliance["since"]?[m.Key]) };
            }
            var reply = new JsonObject { ["info"] = Info(alliance), ["members"] = members };
            if (rights)
            {
                reply["rights"] = Seed["rights"].DeepClone();
            }
            return reply;
        }

        // The alliances whose name or tag holds the query (all without one), best rated first.
        JsonNode Search(Call c)
        {
            string query = (Json.Str(c.Args["query"]) ?? string.Empty).Trim();
            var found = Alliances.Cast<JsonObject>()
                .Where(a => query.Length == 0 || Json.Str(a["name"]).Contains(query, StringComparison.OrdinalIgnoreCase) || Json.Str(a["tag"]).Contains(query, StringComparison.OrdinalIgnoreCase))
                .Select(Info).OrderByDescending(i => Json.Long(i["rating"])).ToArray();
            Console.WriteLine("[alliance] search \"" + query + "\" -> " + string.Join(", ", found.Select(i => Json.Str(i["name"]))));
            return new JsonArray(found);
        }

        // The alliance a player is in, or null.
        JsonObject AllianceOfMember(long id)
        {
            return Alliances.Cast<JsonObject>().FirstOrDefault(a => Members(a).ContainsKey(id.ToString()));
        }

        void SetPlayerAlliance(long id, string allianceId)
        {
            JsonObject user = m_accounts.Values.FirstOrDefault(u => Json.Long(u["id"]) == id);
            if (user != null)
            {
                user["data"]["player"]["alliance"] = allianceId ?? "";
            }
        }

        // An inbox message of an alliance for a player: into the record of a player who signs in, else kept here.
        void Notify(long id, string type, JsonObject alliance, long fromId, JsonObject data)
        {
            data["allianceid"] = Json.Str(alliance["_id"]);
            data["alliancename"] = Json.Str(alliance["name"]);
            data["name"] = Json.Str(alliance["name"]);
            data["insignia"] = Json.Str(alliance["insignia"]);
            JsonObject from = PlayerInfo(fromId);
            data["cr"] = from["cr"]?.DeepClone();
            JsonObject user = m_accounts.Values.FirstOrDefault(u => Json.Long(u["id"]) == id);
            JsonArray inbox = user != null ? user["inbox"].AsArray() : m_otherInboxes.TryGetValue(id, out JsonArray kept) ? kept : m_otherInboxes[id] = new JsonArray();
            long next = m_accounts.Values.SelectMany(u => u["inbox"].AsArray()).Concat(m_otherInboxes.Values.SelectMany(i => i)).Select(m => Json.Long(m["id"])).DefaultIfEmpty(0).Max() + 1;
            inbox.Add(new JsonObject { ["id"] = next, ["type"] = type, ["stamp"] = Now, ["from_user_id"] = fromId, ["from_user_name"] = Json.Str(from["name"]), ["data"] = data });
            Console.WriteLine("[alliance] inbox " + id + " <- " + type + " " + Json.Text(data["message"]));
        }

        void NotifyMembers(JsonObject alliance, long fromId, string message)
        {
            foreach (var m in Members(alliance).ToList())
            {
                Notify(long.Parse(m.Key), "almsg", alliance, fromId, new JsonObject { ["message"] = message });
            }
        }

        JsonNode CreateAlliance(Call c)
        {
            string name = (Json.Str(c.Args["name"]) ?? string.Empty).Trim();
            string tag = (Json.Str(c.Args["tag"]) ?? string.Empty).Trim();
            JsonArray cost = Json.Load(Path.Combine(m_dataDir, "configuration", "config.964.json"))["settings"]["AllianceCreateCost"] as JsonArray ?? new JsonArray(0, 0, 0);
            string refused = AllianceOfMember(UserId) != null ? "already in an alliance"
                : name.Length < 3 || name.Length > 20 ? "the name must have 3 to 20 letters"
                : tag.Length < 2 || tag.Length > 4 ? "the tag must have 2 to 4 letters"
                : Alliances.Any(a => string.Equals(Json.Str(a["name"]), name, StringComparison.OrdinalIgnoreCase) || string.Equals(Json.Str(a["tag"]), tag, StringComparison.OrdinalIgnoreCase)) ? "the name or tag is taken"
                : Enumerable.Range(0, 3).Any(i => Json.Long(Resources[i]) < Json.Long(cost[i])) ? "not enough resources"
                : null;
            if (refused != null)
            {
                Console.WriteLine("[alliance] create \"" + name + "\" refused: " + refused);
                return new JsonObject { ["result"] = false, ["error"] = refused };
            }
            for (int i = 0; i < 3; i++)
            {
                Resources[i] = Json.Long(Resources[i]) - Json.Long(cost[i]);
            }
            var alliance = new JsonObject
            {
                ["_id"] = (m_nextAlliance++).ToString(), ["name"] = name, ["tag"] = tag, ["description"] = Json.Str(c.Args["description"]) ?? "",
                ["invitational_level"] = Json.Str(c.Args["invitational_level"]) ?? "Open", ["insignia"] = Json.Str(c.Args["insignia"]), ["locale"] = Json.Str(c.Args["locale"]),
                ["ratingrequirement"] = 0, ["maxnummembers"] = 30, ["members"] = new JsonObject { [UserId.ToString()] = "leader" }, ["invites"] = new JsonArray(), ["applications"] = new JsonArray(),
            };
            Alliances.Add(alliance);
            SetPlayerAlliance(UserId, Json.Str(alliance["_id"]));
            Console.WriteLine("[alliance] " + UserId + " founded " + name + " (" + Json.Str(alliance["_id"]) + ")");
            NotifyMembers(alliance, UserId, "You founded " + name + ".");
            JsonObject reply = AllianceReply(alliance, true);
            reply["r"] = Resources.DeepClone();
            return reply;
        }

        // Joins an open alliance, or one that invited the player (invited: a member's acceptance of an
        // application counts as one); the player leaves the alliance he is in first.
        JsonNode Join(JsonObject alliance, long id, bool self)
        {
            JsonArray invites = alliance["invites"].AsArray();
            bool invited = !self || invites.Any(i => Json.Long(i) == id);
            string refused = Members(alliance).ContainsKey(id.ToString()) ? "already a member"
                : Json.Str(alliance["invitational_level"]) != "Open" && !invited ? "the alliance takes members by " + (Json.Str(alliance["invitational_level"]) == "QueryOnly" ? "application" : "invitation")
                : Members(alliance).Count >= Json.Long(alliance["maxnummembers"]) ? "the alliance is full"
                : Json.Long(PlayerInfo(id)["rt"]) < Json.Long(alliance["ratingrequirement"]) ? "the rating is too low"
                : null;
            if (refused != null)
            {
                Console.WriteLine("[alliance] " + id + " join " + Json.Str(alliance["name"]) + " refused: " + refused);
                return false;
            }
            JsonObject old = AllianceOfMember(id);
            if (old != null)
            {
                Leave(old, id);
            }
            foreach (JsonObject a in Alliances.Cast<JsonObject>())
            {
                foreach (string list in new[] { "invites", "applications" })
                {
                    foreach (JsonNode n in a[list].AsArray().Where(n => Json.Long(n) == id).ToList())
                    {
                        a[list].AsArray().Remove(n);
                    }
                }
            }
            NotifyMembers(alliance, id, Json.Str(PlayerInfo(id)["name"]) + " joined " + Json.Str(alliance["name"]) + ".");
            Members(alliance)[id.ToString()] = "member";
            (alliance["since"] ??= new JsonObject()).AsObject()[id.ToString()] = Now;
            SetPlayerAlliance(id, Json.Str(alliance["_id"]));
            Notify(id, "almsg", alliance, id, new JsonObject { ["message"] = "Welcome to " + Json.Str(alliance["name"]) + "." });
            Console.WriteLine("[alliance] " + id + " joined " + Json.Str(alliance["name"]) + " (" + Members(alliance).Count + "/" + Json.Long(alliance["maxnummembers"]) + ")");
            return AllianceReply(alliance, true);
        }

        // An application to an alliance that asks: the members who may accept it get it in their inbox.
        JsonNode Apply(JsonObject alliance, Call c)
        {
            JsonArray applications = alliance["applications"].AsArray();
            if (Json.Str(alliance["invitational_level"]) != "QueryOnly" || Members(alliance).ContainsKey(UserId.ToString()) || applications.Any(a => Json.Long(a) == UserId))
            {
                Console.WriteLine("[alliance] " + UserId + " apply to " + Json.Str(alliance["name"]) + " refused");
                return false;
            }
            applications.Add(UserId);
            Console.WriteLine("[alliance] " + UserId + " applied to " + Json.Str(alliance["name"]));
            foreach (var m in Members(alliance).Where(m => HasRight(alliance, long.Parse(m.Key), "accept")).ToList())
            {
                Notify(long.Parse(m.Key), "alapply", alliance, UserId, new JsonObject { ["message"] = Json.Str(c.Args["message"]) ?? "", ["from_user_id"] = UserId });
            }
            return true;
        }

        // The leader who leaves hands the lead to the highest ranked member left; the last one out ends the alliance.
        bool Leave(JsonObject alliance, long id)
        {
            if (!Members(alliance).Remove(id.ToString()))
            {
                return false;
            }
            SetPlayerAlliance(id, null);
            Console.WriteLine("[alliance] " + id + " left " + Json.Str(alliance["name"]));
            if (Members(alliance).Count == 0)
            {
                Alliances.Remove(alliance);
                Console.WriteLine("[alliance] " + Json.Str(alliance["name"]) + " ended");
            }
            else if (!Members(alliance).Any(m => Json.Str(m.Value) == "leader"))
            {
                var heir = Members(alliance).OrderByDescending(m => Array.IndexOf(s_ranks, Json.Str(m.Value))).First();
                Members(alliance)[heir.Key] = "leader";
            }
            return true;
        }

        // Promote (member to moderator) and demote (moderator to member): the promote right, over a lower rank.
        JsonNode Rank(JsonObject alliance, Call c, int step)
        {
            long target = Json.Long(c.Args["uid"]);
            int rank = RankOf(alliance, target);
            int to = rank + step;
            if (!HasRight(alliance, UserId, "promote") || rank <= 0 || rank >= RankOf(alliance, UserId) || to < 1 || to >= RankOf(alliance, UserId))
            {
                Console.WriteLine("[alliance] " + UserId + " " + (step > 0 ? "promote " : "demote ") + target + " refused");
                return false;
            }
            Members(alliance)[target.ToString()] = s_ranks[to];
            Console.WriteLine("[alliance] " + target + " is now " + s_ranks[to] + " of " + Json.Str(alliance["name"]));
            return true;
        }

        // Kick: the kick right, over a lower rank; the player kicked gets the notice.
        JsonNode Kick(JsonObject alliance, Call c)
        {
            long target = Json.Long(c.Args["uid"]);
            int rank = RankOf(alliance, target);
            if (!HasRight(alliance, UserId, "kick") || rank <= 0 || rank >= RankOf(alliance, UserId))
            {
                Console.WriteLine("[alliance] " + UserId + " kick " + target + " refused");
                return false;
            }
            Leave(alliance, target);
            Notify(target, "alkick", alliance, UserId, new JsonObject());
            return true;
        }

        // An application accepted (the accept right, room in the alliance) or declined.
        JsonNode Answer(JsonObject alliance, Call c, bool accept)
        {
            long applicant = Json.Long(c.Args["uid"]);
            JsonNode application = alliance["applications"].AsArray().FirstOrDefault(a => Json.Long(a) == applicant);
            if (!HasRight(alliance, UserId, "accept") || application == null)
            {
                Console.WriteLine("[alliance] " + UserId + " answer to " + applicant + " refused");
                return false;
            }
            if (!accept)
            {
                alliance["applications"].AsArray().Remove(application);
                Console.WriteLine("[alliance] application of " + applicant + " to " + Json.Str(alliance["name"]) + " declined");
                return true;
            }
            return Join(alliance, applicant, false) is JsonObject;
        }

        // An invite withdrawn: by the player invited, or by a member who may invite.
        JsonNode RemoveInvite(JsonObject alliance, Call c)
        {
            long invited = Json.Long(c.Args["uid"]);
            JsonNode invite = alliance["invites"].AsArray().FirstOrDefault(i => Json.Long(i) == invited);
            if (invite == null || (invited != UserId && !HasRight(alliance, UserId, "invite")))
            {
                return false;
            }
            alliance["invites"].AsArray().Remove(invite);
            Console.WriteLine("[alliance] invite of " + invited + " to " + Json.Str(alliance["name"]) + " removed");
            return true;
        }

        // The alliance's own fields (the message of the day is its description): the modify right.
        JsonNode Modify(JsonObject alliance, Call c)
        {
            if (!HasRight(alliance, UserId, "modify"))
            {
                Console.WriteLine("[alliance] " + UserId + " modify " + Json.Str(alliance["name"]) + " refused");
                return false;
            }
            foreach (string key in new[] { "name", "tag", "description", "invitational_level", "insignia", "locale", "ratingrequirement" })
            {
                if (c.Args.ContainsKey(key))
                {
                    alliance[key] = c.Args[key]?.DeepClone();
                }
            }
            Console.WriteLine("[alliance] " + Json.Str(alliance["name"]) + " modified: " + Json.Text(c.Args));
            return true;
        }

        // leaderboard/top: every player known, best rating first, with the alliance each is in.
        JsonNode Leaderboard()
        {
            IEnumerable<long> ids = m_accounts.Values.Where(u => Json.Bool(u["registered"])).Select(u => Json.Long(u["id"]))
                .Concat(Seed["players"].AsArray().Select(p => Json.Long(p["id"]))).Distinct();
            var rows = ids.Select(id =>
            {
                JsonObject info = PlayerInfo(id);
                JsonObject alliance = AllianceOfMember(id);
                return new JsonObject { ["i"] = id, ["n"] = info["name"].DeepClone(), ["cr"] = info["cr"].DeepClone(), ["r"] = info["rt"].DeepClone(), ["a"] = alliance?["_id"].DeepClone(), ["an"] = alliance?["name"].DeepClone() };
            }).OrderByDescending(r => Json.Long(r["r"])).ToArray();
            Console.WriteLine("[leaderboard] " + string.Join(", ", rows.Select(r => Json.Str(r["n"]) + " " + Json.Long(r["r"]))));
            return new JsonArray(rows);
        }
    }
}
