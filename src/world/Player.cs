using System;
using System.Collections.Generic;
using UnityEngine;

namespace world
{
    // The player record of one location, read from the "player" blob of a user record: command
    // rank, tier, rating, resources (plasma, credit, influence), alliance id, mechs, inventory,
    // tutorial progress and which inbox transactions are done.
    public class Player
    {
        // Indices of the resource list.
        public enum EResourceType
        {
            PhazonRes = 0,
            CreditRes = 1,
            InfluenceRes = 2,
        }

        public enum EBuyStatus
        {
            Success,
            NoCash,
        }

        // Why the resources changed: the callers name it, and it travels with the change.
        public enum EUpdateResourcesContext
        {
            Victory,
            Attack,
            Rename,
            PowerUpgrade,
            PowerRefund,
            DefenseReward,
            Purchase,
            Sync,
        }

        public class TierData
        {
            public int Level;
            public int Points;
        }

        // {"done": [step ids], "pending": [step ids]}
        public class TutorialState
        {
            private List<int> m_done = new List<int>();

            public void load(object data)
            {
                m_done = readIds(data, "done");
            }

            public bool isDone(int id)
            {
                return m_done.Contains(id);
            }
        }

        // {"done": [transaction ids], "seen": [transaction ids]}: ids of inbox messages already acted
        // on or looked at. save() is what rpc.Player.set_transactions sends back.
        public class TransactionState
        {
            private List<int> m_done = new List<int>();
            private List<int> m_seen = new List<int>();
            private bool m_dirty = false;

            public void load(object data)
            {
                m_done = readIds(data, "done");
                m_seen = readIds(data, "seen");
                m_dirty = false;
            }

            public bool isDone(int id)
            {
                return m_done.Contains(id);
            }

            public bool dirty()
            {
                return m_dirty;
            }

            // Forgets the ids of messages that are no longer in the inbox, so the record does not
            // grow without end.
            public void validateIds(List<string> ids)
            {
                HashSet<int> present = new HashSet<int>();
                foreach (string id in ids)
                {
                    int value;
                    if (int.TryParse(id, out value))
                    {
                        present.Add(value);
                    }
                }
                int removed = m_done.RemoveAll(id => !present.Contains(id)) + m_seen.RemoveAll(id => !present.Contains(id));
                if (removed > 0)
                {
                    m_dirty = true;
                }
            }

            public Dictionary<string, object> save()
            {
                m_dirty = false;
                return new Dictionary<string, object>
                {
                    { "done", m_done.ConvertAll(id => (object)id) },
                    { "seen", m_seen.ConvertAll(id => (object)id) },
                };
            }
        }

        private static Dictionary<UserSerialization.ELocation, Player> s_players = new Dictionary<UserSerialization.ELocation, Player>();

        private int m_commandRank = 1;
        private TierData m_tier = new TierData();
        private int m_rating = 0;
        private bool m_pvpActive = false;
        private int[] m_resources = new int[3];
        private string m_alliance = null;
        private int m_mapIndex = 0;
        private int m_loadoutSlots = 1;
        private MechData m_mechData = new MechData();
        private Dictionary<string, object> m_inventory = new Dictionary<string, object>();
        private TutorialState m_tutorial = new TutorialState();
        private TransactionState m_transactions = new TransactionState();

        // Returns null, and keeps what the location held, when the blob is not a dictionary.
        public static Player load(object blob, UserSerialization.ELocation location)
        {
            Dictionary<string, object> data = blob as Dictionary<string, object>;
            if (data == null)
            {
                return null;
            }
            Player player = new Player();
            player.init(data);
            s_players[location] = player;
            return player;
        }

        public static Player getPlayer(UserSerialization.ELocation location = UserSerialization.ELocation.Home)
        {
            Player player;
            s_players.TryGetValue(location, out player);
            return player;
        }

        public static bool loaded(UserSerialization.ELocation location = UserSerialization.ELocation.Home)
        {
            return s_players.ContainsKey(location);
        }

        public static void clearPlayer(UserSerialization.ELocation location)
        {
            s_players.Remove(location);
        }

        private void init(Dictionary<string, object> data)
        {
            m_commandRank = readInt(data, "command_rank", 1);
            Dictionary<string, object> tier = data.ContainsKey("tier") ? data["tier"] as Dictionary<string, object> : null;
            if (tier != null)
            {
                m_tier.Level = readInt(tier, "level", 0);
                m_tier.Points = readInt(tier, "points", 0);
            }
            m_rating = readInt(data, "rating", 0);
            m_pvpActive = data.ContainsKey("pvp_active") && data["pvp_active"] is bool && (bool)data["pvp_active"];

            List<object> resources = data.ContainsKey("resources") ? data["resources"] as List<object> : null;
            for (int i = 0; resources != null && i < m_resources.Length && i < resources.Count; i++)
            {
                m_resources[i] = Convert.ToInt32(resources[i]);
            }

            // An empty id means no alliance, as a missing one does.
            if (data.ContainsKey("alliance") && data["alliance"] != null && data["alliance"].ToString().Length > 0)
            {
                m_alliance = data["alliance"].ToString();
            }
            m_mapIndex = readInt(data, "map_index", 0);
            m_loadoutSlots = readInt(data, "loadout_slots", 1);

            m_mechData.load(data.ContainsKey("mechs") ? data["mechs"] : null);
            if (data.ContainsKey("inventory") && data["inventory"] is Dictionary<string, object>)
            {
                m_inventory = (Dictionary<string, object>)data["inventory"];
            }
            m_tutorial.load(data.ContainsKey("tutorial") ? data["tutorial"] : null);
            m_transactions.load(data.ContainsKey("transactions") ? data["transactions"] : null);
        }

        public int CommandRank
        {
            get { return m_commandRank; }
        }

        public TierData Tier
        {
            get { return m_tier; }
        }

        public int Rating
        {
            get { return m_rating; }
            set { m_rating = value; }
        }

        // The alliance id, null when the player is in none.
        public string Alliance
        {
            get { return m_alliance; }
        }

        public int MapIndex
        {
            get { return m_mapIndex; }
        }

        public MechData MechData
        {
            get { return m_mechData; }
        }

        // Item id to count, e.g. "powerCell": 3.
        public Dictionary<string, object> Inventory
        {
            get { return m_inventory; }
        }

        public TutorialState TutorialData
        {
            get { return m_tutorial; }
        }

        public TransactionState Transactions
        {
            get { return m_transactions; }
        }

        public bool isPvpActive()
        {
            return m_pvpActive;
        }

        public int numLoadoutSlots()
        {
            return m_loadoutSlots;
        }

        public int getResource(int index)
        {
            return m_resources[index];
        }

        public int getResource(EResourceType type)
        {
            return m_resources[(int)type];
        }

        public int getResource(PlayerProto.EResourceType type)
        {
            return m_resources[(int)type];
        }

        // A copy: the RPC wrappers send it as the client's view of the resources.
        public int[] resources()
        {
            return (int[])m_resources.Clone();
        }

        public EBuyStatus canBuy(int[] cost)
        {
            for (int i = 0; i < m_resources.Length && i < cost.Length; i++)
            {
                if (m_resources[i] < cost[i])
                {
                    return EBuyStatus.NoCash;
                }
            }
            return EBuyStatus.Success;
        }

        // Takes the cost off the resources, or nothing when one of them is short.
        public EBuyStatus spend(int[] cost, EUpdateResourcesContext context, string itemId = null)
        {
            EBuyStatus status = canBuy(cost);
            if (status == EBuyStatus.Success)
            {
                for (int i = 0; i < m_resources.Length && i < cost.Length; i++)
                {
                    updateResources(i, -cost[i], context, itemId);
                }
            }
            return status;
        }

        // A resource never goes below zero.
        public void updateResources(int index, int amount, EUpdateResourcesContext context, string itemId)
        {
            m_resources[index] = Math.Max(0, m_resources[index] + amount);
        }

        // The SDK payment path: the server has credited the order and sends the influence it now
        // holds; -1 (a failed or unknown order) changes nothing.
        public void onSdkU3dPurchase(string productId, bool success, int currentInfluence)
        {
            if (!success || currentInfluence < 0)
            {
                Debug.Log("[Player] purchase of " + productId + " not credited");
                return;
            }
            int index = (int)EResourceType.InfluenceRes;
            updateResources(index, currentInfluence - m_resources[index], EUpdateResourcesContext.Purchase, productId);
        }

        // The store path: the server credits a purchase, so the balance is read back from the user
        // record rather than added up here.
        public void onPurchase(string productId, int quantity, bool success, string receipt, double price, string currencyCode)
        {
            if (!success)
            {
                Debug.Log("[Player] purchase of " + productId + " failed");
                return;
            }
            net.ResponsePromise promise = rpc.User.read(net.CYTATEC.instance.getUserId());
            promise.onSuccess = delegate(object data)
            {
                Dictionary<string, object> record = data as Dictionary<string, object>;
                Dictionary<string, object> blob = record != null && record.ContainsKey("data") ? record["data"] as Dictionary<string, object> : null;
                Dictionary<string, object> player = blob != null && blob.ContainsKey("player") ? blob["player"] as Dictionary<string, object> : null;
                List<object> resources = player != null && player.ContainsKey("resources") ? player["resources"] as List<object> : null;
                for (int i = 0; resources != null && i < m_resources.Length && i < resources.Count; i++)
                {
                    updateResources(i, Convert.ToInt32(resources[i]) - m_resources[i], EUpdateResourcesContext.Purchase, productId);
                }
            };
        }

        private static int readInt(Dictionary<string, object> data, string key, int fallback)
        {
            if (data.ContainsKey(key) && data[key] != null)
            {
                return Convert.ToInt32(data[key]);
            }
            return fallback;
        }

        private static List<int> readIds(object data, string key)
        {
            List<int> ids = new List<int>();
            Dictionary<string, object> dict = data as Dictionary<string, object>;
            List<object> list = dict != null && dict.ContainsKey(key) ? dict[key] as List<object> : null;
            if (list != null)
            {
                foreach (object id in list)
                {
                    ids.Add(Convert.ToInt32(id));
                }
            }
            return ids;
        }
    }
}
