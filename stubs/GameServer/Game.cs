// Stand-in for the game's servers: the players' state and the RPC handlers; the real servers are not rebuilt.
// The state is seeded from data/player.json (and data/newplayer.json for each new SDK account, Accounts.cs),
// data/session.json and data/shop.json and kept in memory,
// so a change (a rename, a deleted message, a redeemed gift) shows on the next read.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        // net/CYTATEC.cs: the codes that handleError knows (1 and 4 it treats as a plain failure).
        public const int ERROR_MALFORMED_REQUEST = 1;
        public const int ERROR_INVALID_SESSION = 2;
        public const int ERROR_UPGRADE_REQUIRED = 3;
        public const int ERROR_CHECKSUM_FAILED = 6;
        public const int ERROR_MAINTENANCE_MODE = 7;
        public const int ERROR_USER_BANNED = 8;
        public const int ERROR_OLD_SESSION = 9;

        // rpc/User.cs
        const int ERROR_NO_SUCH_USER = 202;
        const int ERROR_INVALID_ARGUMENT = 205;
        const int ERROR_NAME_IN_USE = 207;
        const int ERROR_ALREADY_REGISTERED = 208;
        const int ERROR_NAME_TOO_LONG = 210;

        // Calls that come before a session exists.
        static readonly string[] s_open = { "user/sdkauth", "user/authenticate", "user/create", "user/binding_account_anony" };

        class Call
        {
            public string Name;
            public JsonObject Args;
            public string Token;
            public int Error;
        }

        readonly string m_dataDir;
        readonly object m_lock = new object();
        readonly Dictionary<string, Func<Call, JsonNode>> m_handlers;
        readonly List<JsonObject> m_seen = new List<JsonObject>();
        readonly Dictionary<string, long> m_sessions = new Dictionary<string, long>();
        readonly HashSet<string> m_oldSessions = new HashSet<string>();
        readonly Dictionary<string, JsonObject> m_orders = new Dictionary<string, JsonObject>();
        JsonObject m_user;
        JsonObject m_settings;
        JsonArray m_shop;
        string m_session;
        int m_nextOrder = 1;

        public bool Maintenance { get; set; }

        public Game(string dataDir)
        {
            m_dataDir = dataDir;
            Reset();
            m_handlers = new Dictionary<string, Func<Call, JsonNode>>
            {
                ["user/sdkauth"] = SdkAuth,
                ["user/binding_account"] = BindAccount,
                ["user/binding_account_anony"] = BindAccount,
                ["user/authenticate"] = Authenticate,
                ["user/create"] = c => new JsonObject { ["id"] = UserId, ["name"] = m_user["name"].DeepClone() },
                ["session/refresh"] = Refresh,
                ["session/heartbeat"] = c => new JsonObject { ["time"] = Now },
                ["shop/items"] = c => m_shop.DeepClone(),
                ["transaction/inbox"] = Inbox,
                ["transaction/destroy"] = Destroy,
                ["user/read"] = Read,
                ["user/rename"] = c => Name(c, false),
                ["user/register"] = c => Name(c, true),
                ["user/push"] = c => { m_user["push_token"] = Json.Str(c.Args["token"]); return true; },
                ["user/redeemGift"] = RedeemGift,
                ["user/surveyreward"] = SurveyReward,
                ["user/csball_switch"] = c => new JsonObject { ["result"] = m_user["cs_ball"]?.DeepClone() ?? false },
                ["user/get_cssdk_token"] = c => new JsonObject { ["result"] = true, ["token"] = new JsonObject { ["uid"] = UserId, ["token"] = "cs-" + m_session } },
                ["pay/get_order"] = GetOrder,
                ["pay/verify_order"] = VerifyOrder,
                ["gm/grant_resources"] = c => Grant(Capped(Json.Array(c.Args["resources"])), 0, 0),
                ["gm/grant_xp"] = c => Grant(null, (int)Json.Long(c.Args["points"]), 0),
                ["gm/grant_powercells"] = c => Grant(null, 0, (int)Json.Long(c.Args["powercells"])),
                ["player/set_transactions"] = c => { Blob("player")["transactions"] = c.Args["transactions"]?.DeepClone(); return true; },
            };
            AddBaseHandlers();
            AddRankHandlers();
            AddAccountHandlers();
            AddHudHandlers();
            AddScreenHandlers();
            AddCombatHandlers();
            AddAllianceHandlers();
            AddReplayHandlers();
            AddZoneWarHandlers();
        }

        // The handlers of each area of the game, in a file of their own (a partial of this class).
        partial void AddBaseHandlers();
        partial void AddRankHandlers();
        partial void AddAccountHandlers();
        partial void AddHudHandlers();
        partial void AddScreenHandlers();
        partial void AddCombatHandlers();
        partial void AddAllianceHandlers();
        partial void AddReplayHandlers();
        partial void AddZoneWarHandlers();

        public void Reset()
        {
            lock (m_lock)
            {
                m_user = Json.Load(Path.Combine(m_dataDir, "player.json")).AsObject();
                ResetAccounts();
                m_settings = Json.Load(Path.Combine(m_dataDir, "session.json")).AsObject();
                m_shop = Json.Load(Path.Combine(m_dataDir, "shop.json")).AsArray();
                m_sessions.Clear();
                m_oldSessions.Clear();
                m_orders.Clear();
                m_seen.Clear();
            }
        }

        static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        long UserId
        {
            get { return Json.Long(m_user["id"]); }
        }

        JsonObject Blob(string name)
        {
            return m_user["data"][name].AsObject();
        }

        JsonArray Resources
        {
            get { return Blob("player")["resources"].AsArray(); }
        }

        static JsonNode Fail(Call call, int code)
        {
            call.Error = code;
            return null;
        }

        // Analytics and log reports: one console line each, kept for GET /standin/seen.
        public void Record(string kind, JsonNode data)
        {
            var entry = new JsonObject { ["kind"] = kind, ["time"] = Now, ["data"] = data?.DeepClone() };
            lock (m_lock)
            {
                m_seen.Add(entry);
            }
            Console.WriteLine("[seen] " + kind + " " + Json.Text(data));
        }

        public string SeenJson()
        {
            lock (m_lock)
            {
                return Json.Text(new JsonArray(m_seen.Select(e => e.DeepClone()).ToArray()));
            }
        }

        public bool MarkPaid(string order)
        {
            lock (m_lock)
            {
                if (order == null || !m_orders.ContainsKey(order))
                {
                    return false;
                }
                m_orders[order]["paid"] = true;
                return true;
            }
        }

        public JsonArray Batch(JsonArray batch, string token, bool checksumOk)
        {
            var replies = new JsonArray();
            lock (m_lock)
            {
                foreach (JsonNode entry in batch)
                {
                    var call = new Call { Name = Json.Str(entry?["c"]) ?? string.Empty, Args = entry?["a"] as JsonObject ?? new JsonObject() };
                    JsonNode result = checksumOk ? Dispatch(call, ref token) : Fail(call, ERROR_CHECKSUM_FAILED);
                    replies.Add(call.Error != 0 ? new JsonObject { ["e"] = call.Error } : new JsonObject { ["r"] = result });
                    Console.WriteLine("[rpc] " + call.Name + (call.Error != 0 ? " -> error " + call.Error : Summary(call.Name, result)));
                }
            }
            return replies;
        }

        // What a log line tells of a reply: the counts and the rank that the start reads.
        static string Summary(string name, JsonNode result)
        {
            switch (name)
            {
                case "shop/items": return " -> " + ((result as JsonArray)?.Count ?? (result as JsonObject)?.Count ?? 0) + " products";
                case "transaction/inbox": return " -> " + ((result as JsonArray)?.Count ?? (result?["inbox"] as JsonArray)?.Count ?? 0) + " messages";
                case "user/read": return " -> rank " + result?["data"]?["player"]?["command_rank"];
                default: return "";
            }
        }

        JsonNode Dispatch(Call call, ref string token)
        {
            m_user = UserOf(call, token);
            if (Json.Bool(m_user["banned"]))
            {
                return Fail(call, ERROR_USER_BANNED);
            }

            if (!s_open.Contains(call.Name))
            {
                if (token == null || !m_sessions.TryGetValue(token, out long expiry) || expiry < Now)
                {
                    return Fail(call, token != null && m_oldSessions.Contains(token) ? ERROR_OLD_SESSION : ERROR_INVALID_SESSION);
                }
            }

            call.Token = token;
            if (call.Name.StartsWith("log/"))
            {
                Record(call.Name, call.Args);
                return true;
            }

            if (!m_handlers.TryGetValue(call.Name, out var handler))
            {
                return Fail(call, ERROR_MALFORMED_REQUEST);
            }

            JsonNode result = handler(call);
            // A session opened in this batch serves the calls after it in the same batch.
            if (call.Name == "user/authenticate" && call.Error == 0)
            {
                token = m_session;
            }
            return result;
        }

        JsonNode SdkAuth(Call c)
        {
            string udid = Json.Str(c.Args["udid"]);
            if (string.IsNullOrEmpty(udid))
            {
                udid = Json.Str(m_user["sdk_uid"]);
            }
            string username = Json.Str(c.Args["username"]);
            if (string.IsNullOrEmpty(username))
            {
                username = udid + "@ad." + Json.Str(c.Args["login_channel"]) + ".win.sdk.example";
            }
            m_user["sdk_username"] = username;
            return new JsonObject
            {
                ["sdkUid"] = udid,
                ["access_token"] = "sdk-" + Guid.NewGuid().ToString("N"),
                ["aid"] = UserId,
                ["username"] = username,
            };
        }

        JsonNode BindAccount(Call c)
        {
            m_user["sdk_username"] = Json.Str(c.Args["username"]);
            return new JsonObject { ["result"] = true, ["username"] = Json.Str(c.Args["username"]) };
        }

        JsonNode Authenticate(Call c)
        {
            string version = Json.Str(c.Args["version"]);
            JsonArray accepted = m_settings["accepted_versions"] as JsonArray;
            if (version != null && accepted != null && !accepted.Any(v => Json.Str(v) == version))
            {
                return Fail(c, ERROR_UPGRADE_REQUIRED);
            }

            // One login at a time: a newer login of the player turns its earlier sessions into old sessions.
            foreach (string old in m_sessions.Keys.Where(t => m_sessionUsers[t] == m_user).ToList())
            {
                m_oldSessions.Add(old);
                m_sessions.Remove(old);
            }
            m_session = Guid.NewGuid().ToString("N");
            long ttl = Json.Long(m_settings["ttl"]);
            m_sessions[m_session] = Now + ttl;
            m_sessionUsers[m_session] = m_user;

            JsonObject payload = m_settings["payload"].DeepClone().AsObject();
            payload["token"] = m_session;
            payload["ttl"] = ttl;
            payload["id"] = UserId;
            payload["name"] = m_user["name"].DeepClone();
            payload["date_created"] = m_user["date_created"].DeepClone();
            payload["date_modified"] = m_user["date_modified"].DeepClone();
            payload["time"] = Now;
            payload["vip"] = m_user["vip"].DeepClone();
            payload["payer"] = m_user["payer"].DeepClone();
            payload["chat_banned"] = m_user["chat_banned"].DeepClone();
            payload["surveypapaerstatus"] = Json.Bool(m_user["survey_done"]) ? 1 : 0;
            payload["suid"] = UserId.ToString();
            payload["ssid"] = m_session.Substring(0, 12);
            foreach (string key in new[] { "time_in_game", "time_at_command_rank", "time_at_tier" })
            {
                payload[key] = m_user[key].DeepClone();
            }
            if (!Json.Bool(m_user["registered"]))
            {
                payload["new"] = true;
            }
            return payload;
        }

        JsonNode Refresh(Call c)
        {
            long ttl = Json.Long(m_settings["ttl"]);
            m_sessions[c.Token] = Now + ttl;
            return new JsonObject { ["ttl"] = ttl };
        }

        JsonNode Read(Call c)
        {
            long id = Json.Long(c.Args["id"]);
            if (id != UserId)
            {
                return Fail(c, ERROR_NO_SUCH_USER);
            }
            return new JsonObject
            {
                ["id"] = UserId,
                ["name"] = m_user["name"].DeepClone(),
                ["data"] = m_user["data"].DeepClone(),
            };
        }

        JsonNode Inbox(Call c)
        {
            var types = new List<string>();
            if (c.Args["type"] != null)
            {
                types.Add(Json.Str(c.Args["type"]));
            }
            if (c.Args["types"] is JsonArray list)
            {
                types.AddRange(list.Select(Json.Str));
            }
            var inbox = m_user["inbox"].AsArray().Where(m => types.Count == 0 || types.Contains(Json.Str(m["type"])));
            return new JsonArray(inbox.Select(m => m.DeepClone()).ToArray());
        }

        JsonNode Destroy(Call c)
        {
            var ids = (Json.Array(c.Args["ids"]) ?? new JsonArray()).Select(Json.Long).ToHashSet();
            JsonArray inbox = m_user["inbox"].AsArray();
            foreach (JsonNode message in inbox.Where(m => ids.Contains(Json.Long(m["id"]))).ToList())
            {
                inbox.Remove(message);
            }
            return true;
        }

        // user/rename and user/register: the name comes back as the server keeps it.
        JsonNode Name(Call c, bool register)
        {
            string name = (Json.Str(c.Args["name"]) ?? string.Empty).Trim();
            if (register && Json.Bool(m_user["registered"]))
            {
                return Fail(c, ERROR_ALREADY_REGISTERED);
            }
            if (name.Length == 0)
            {
                return Fail(c, ERROR_INVALID_ARGUMENT);
            }
            if (name.Length > Json.Long(m_settings["max_name_length"]))
            {
                return Fail(c, ERROR_NAME_TOO_LONG);
            }
            if (NameInUse(name))
            {
                return Fail(c, ERROR_NAME_IN_USE);
            }

            if (!register)
            {
                long cost = Json.Long(m_settings["rename_cost"]);
                Resources[2] = Json.Long(Resources[2]) - cost;
            }
            m_user["name"] = name;
            m_user["registered"] = true;
            m_user["date_modified"] = Now;
            Blob("player")["name"] = name;
            return new JsonObject { ["name"] = name, ["r"] = Resources.DeepClone() };
        }

        JsonObject AddInbox(string type, string from, JsonNode data)
        {
            JsonArray inbox = m_user["inbox"].AsArray();
            long id = inbox.Select(m => Json.Long(m["id"])).DefaultIfEmpty(0).Max() + 1;
            var message = new JsonObject { ["id"] = id, ["type"] = type, ["stamp"] = Now, ["from_user_id"] = 0, ["from_user_name"] = from, ["data"] = data };
            inbox.Add(message);
            return message;
        }

        // A reward arrives as an add_resource message whose data is a JSON string.
        void AddReward(JsonObject reward)
        {
            AddInbox("add_resource", "Command", Json.Text(reward));
        }

        JsonNode RedeemGift(Call c)
        {
            string code = (Json.Str(c.Args["code"]) ?? string.Empty).Trim().ToUpperInvariant();
            JsonArray redeemed = m_user["redeemed_gifts"].AsArray();
            JsonObject reward = m_user["gift_codes"][code] as JsonObject;
            if (reward == null || redeemed.Any(r => Json.Str(r) == code))
            {
                return new JsonObject { ["result"] = false };
            }
            redeemed.Add(code);
            AddReward(reward.DeepClone().AsObject());
            return new JsonObject { ["result"] = true };
        }

        JsonNode SurveyReward(Call c)
        {
            if (Json.Bool(m_user["survey_done"]))
            {
                return new JsonObject { ["result"] = false };
            }
            m_user["survey_done"] = true;
            AddReward(m_settings["survey_reward"].DeepClone().AsObject());
            return new JsonObject { ["result"] = true };
        }

        JsonNode Grant(JsonArray resources, int points, int powercells)
        {
            for (int i = 0; resources != null && i < 3 && i < resources.Count; i++)
            {
                Resources[i] = Json.Long(Resources[i]) + Json.Long(resources[i]);
            }
            JsonObject tier = Blob("player")["tier"].AsObject();
            tier["points"] = Json.Long(tier["points"]) + points;
            JsonObject inventory = Blob("player")["inventory"].AsObject();
            inventory["powerCell"] = Json.Long(inventory["powerCell"]) + powercells;
            return new JsonObject { ["r"] = Resources.DeepClone() };
        }

        // A mail reward: what is over the configuration's storage caps (settings.ResourceCaps, 0: no
        // cap) is lost, as the game's claim popup tells.
        JsonArray Capped(JsonArray resources)
        {
            JsonArray caps = m_config["settings"]["ResourceCaps"].AsArray();
            JsonArray capped = new JsonArray();
            for (int i = 0; resources != null && i < 3 && i < resources.Count; i++)
            {
                long grant = Json.Long(resources[i]), cap = Json.Long(caps[i]);
                capped.Add(cap > 0 ? Math.Min(grant, Math.Max(0, cap - Json.Long(Resources[i]))) : grant);
            }
            return capped;
        }

        // Billing answers unpaid: an order is paid only through POST /standin/paid?order=..., which a test makes.
        JsonNode GetOrder(Call c)
        {
            string pid = Json.Str(c.Args["pid"]);
            string order = "SO" + Now + "-" + m_nextOrder++;
            m_orders[order] = new JsonObject { ["pid"] = pid, ["paid"] = false, ["credited"] = false };
            return new JsonObject { ["orderID"] = order, ["pid"] = pid, ["result"] = true, ["orderNumber"] = order, ["accessKey"] = "standin" };
        }

        JsonNode VerifyOrder(Call c)
        {
            string order = Json.Str(c.Args["orderID"]) ?? string.Empty;
            string pid = Json.Str(c.Args["pid"]);
            var reply = new JsonObject { ["result"] = false, ["orderID"] = order, ["pid"] = pid };
            if (m_orders.TryGetValue(order, out JsonObject known) && Json.Bool(known["paid"]) && Json.Str(known["pid"]) == pid)
            {
                if (!Json.Bool(known["credited"]))
                {
                    known["credited"] = true;
                    JsonNode item = m_shop.FirstOrDefault(i => Json.Str(i["pid"]) == pid || Json.Str(i["pid_lenovo"]) == pid || Json.Str(i["pid_coolpad"]) == pid);
                    Grant(Json.Array(item?["amounts"]), 0, 0);
                    m_user["payer"] = true;
                }
                reply["result"] = true;
                reply["r"] = Resources.DeepClone();
            }
            return reply;
        }
    }

    static class Json
    {
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static JsonNode Load(string path)
        {
            return JsonNode.Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// Unlike JsonNode.Parse, which throws JsonException on text that is not JSON, this returns
        /// null for an empty body and wraps any other unparsable bytes as a JSON string holding
        /// their UTF-8 text, so a caller cannot tell that text from a body that was a quoted
        /// string.
        /// </summary>
        public static JsonNode Parse(byte[] text)
        {
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return text.Length == 0 ? null : JsonValue.Create(Encoding.UTF8.GetString(text));
            }
        }

        public static string Text(JsonNode node)
        {
            return node == null ? "null" : node.ToJsonString(s_options);
        }

        /// <summary>
        /// Only a JsonValue yields text: a number gives its digits and a string gives its
        /// characters without quotes. An object, an array or null gives null here, where
        /// JsonNode.ToString would return the object's or array's JSON text.
        /// </summary>
        public static string Str(JsonNode node)
        {
            return node is JsonValue ? node.ToString() : null;
        }

        /// <summary>
        /// Unlike GetValue&lt;long&gt;, which throws, this never throws. A missing node, an object,
        /// a fraction or non-numeric text gives 0, and a JSON string "42" gives 42. For example,
        /// 2.5 fails long.TryParse, so a resource amount or build time sent as 2.5 counts as 0.
        /// </summary>
        public static long Long(JsonNode node)
        {
            long.TryParse(Str(node), out long value);
            return value;
        }

        /// <summary>
        /// Only a JSON boolean true gives true; a missing node or any other kind of value gives
        /// false instead of throwing as GetValue&lt;bool&gt; does on a non-boolean.
        /// </summary>
        public static bool Bool(JsonNode node)
        {
            return node is JsonValue v && v.TryGetValue(out bool b) && b;
        }

        public static JsonArray Array(JsonNode node)
        {
            return node as JsonArray;
        }
    }
}
