// Stand-in for the game's servers: the calls of the inbox, the settings, the purchases, the promotions and
// the survey; the real servers are not rebuilt. Promotion timings in data/ are seconds from the moment the
// server answers (a sale that started an hour ago and runs a week: start -3600, end 604800).
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Game
    {
        partial void AddScreenHandlers()
        {
            m_handlers["transaction/plog_mail"] = c => { Record("transaction/plog_mail", c.Args); return true; };
            m_handlers["promo/fetch"] = c => Timed(Json.Load(Path.Combine(m_dataDir, "promo.json")).AsObject());
            m_handlers["player/buy_promo"] = BuyPromo;
            m_handlers["player/buy_resources"] = BuyResources;
            m_handlers["player/claim"] = Claim;

            var authenticate = m_handlers["user/authenticate"];
            m_handlers["user/authenticate"] = c =>
            {
                JsonNode payload = authenticate(c);
                foreach (JsonNode promo in payload?["promo"] as JsonArray ?? new JsonArray())
                {
                    Timed(promo["timing"] as JsonObject);
                }
                return payload;
            };

            // Items given, and the mechs' level-ups and new mechs to show, go out with one read of the
            // player's own record; the items are in the inventory from then on.
            var read = m_handlers["user/read"];
            m_handlers["user/read"] = c =>
            {
                JsonNode user = read(c);
                if (user == null || Json.Long(c.Args["id"]) != UserId)
                {
                    return user;
                }
                JsonObject inventory = Blob("player")["inventory"].AsObject();
                foreach (var item in Blob("player")["pending_inventory"] as JsonObject ?? new JsonObject())
                {
                    inventory[item.Key] = Json.Long(inventory[item.Key]) + Json.Long(item.Value);
                }
                foreach (string once in new[] { "pending_inventory", "pending_levelups", "pending_mechs" })
                {
                    Blob("player").Remove(once);
                }
                return user;
            };

            // The survey is done either way; only a finished one (paperstatus 2) earns its reward, not a "no thanks" (1).
            var survey = m_handlers["user/surveyreward"];
            m_handlers["user/surveyreward"] = c =>
            {
                Console.WriteLine("[survey] " + UserId + " paperstatus " + Json.Long(c.Args["paperstatus"]));
                if (Json.Long(c.Args["paperstatus"]) == 2)
                {
                    return survey(c);
                }
                m_user["survey_done"] = true;
                return new JsonObject { ["result"] = false };
            };

            // The Blink rig's product unlocks the rig once its order is paid.
            var verify = m_handlers["pay/verify_order"];
            m_handlers["pay/verify_order"] = c =>
            {
                JsonNode reply = verify(c);
                JsonNode item = m_shop.FirstOrDefault(i => Json.Str(i["pid"]) == Json.Str(c.Args["pid"]));
                if (Json.Bool(reply["result"]) && Json.Str(item?["type"]) == "mech" && !Json.Bool(Blob("player")["blink_rig_unlocked"]))
                {
                    Blob("player")["blink_rig_unlocked"] = true;
                    JsonArray mechs = Blob("player")["mechs"].AsArray();
                    mechs.Add(new JsonObject { ["id"] = mechs.Select(m => Json.Long(m["id"])).Max() + 1, ["template"] = Json.Str(item["mech"]), ["level"] = 1, ["health"] = 1.0 });
                }
                return reply;
            };
        }

        // The SDK stand-in asks whether an order has been paid (GET /standin/paid?order=...).
        public bool IsPaid(string order)
        {
            lock (m_lock)
            {
                return order != null && m_orders.TryGetValue(order, out JsonObject known) && Json.Bool(known["paid"]);
            }
        }

        JsonObject Timed(JsonObject timed)
        {
            foreach (var entry in timed?.ToList() ?? new List<KeyValuePair<string, JsonNode>>())
            {
                if (entry.Value is JsonObject inner)
                {
                    Timed(inner);
                }
                else if (entry.Value is JsonValue && (entry.Key == "start" || entry.Key == "end"))
                {
                    timed[entry.Key] = Now + Json.Long(entry.Value);
                }
            }
            return timed;
        }

        // player/buy_promo: an item of the configuration's objects bought for its price in influence.
        JsonNode BuyPromo(Call c)
        {
            string id = Json.Str(c.Args["id"]);
            long price = Json.Long(Template(id)?["Price"]);
            if (price <= 0 || !Pay(new long[] { 0, 0, price }))
            {
                return false;
            }
            JsonObject inventory = Blob("player")["inventory"].AsObject();
            inventory[id] = Json.Long(inventory[id]) + 1;
            return new JsonObject { ["r"] = Resources.DeepClone() };
        }

        // player/buy_resources: plasma and credits bought for influence, at the configuration's
        // ResourcesPerInfluence (how much of each one influence buys).
        JsonNode BuyResources(Call c)
        {
            long[] wanted = Amounts(c.Args["resources"]);
            long[] per = Amounts(m_config["settings"]["ResourcesPerInfluence"]);
            long price = 0;
            for (int i = 0; i < 2; i++)
            {
                price += (wanted[i] + Math.Max(1, per[i]) - 1) / Math.Max(1, per[i]);
            }
            if (wanted[0] < 0 || wanted[1] < 0 || !Pay(new long[] { 0, 0, price }))
            {
                return false;
            }
            Resources[0] = Json.Long(Resources[0]) + wanted[0];
            Resources[1] = Json.Long(Resources[1]) + wanted[1];
            Console.WriteLine("[purchase] " + wanted[0] + " plasma and " + wanted[1] + " credits for " + price + " influence");
            return new JsonObject { ["r"] = Resources.DeepClone() };
        }

        // player/claim: a pending gift (cid) goes into the resources and the inventory.
        JsonNode Claim(Call c)
        {
            JsonArray gifts = Blob("player")["gifts"].AsArray();
            JsonNode gift = gifts.FirstOrDefault(g => Json.Long(g["id"]) == Json.Long(c.Args["cid"]));
            if (gift == null)
            {
                return false;
            }
            gifts.Remove(gift);
            Grant(new JsonArray(gift["plasma"]?.DeepClone(), gift["credit"]?.DeepClone(), gift["influence"]?.DeepClone()), 0, (int)Json.Long(gift["powerCell"]));
            return new JsonObject { ["r"] = Resources.DeepClone() };
        }
    }
}
