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
            Gift,
            Build,
            Collect,
            CommandRank,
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

            private List<int> m_pending = new List<int>();

            public void load(object data)
            {
                m_done = readIds(data, "done");
                m_pending = readIds(data, "pending");
            }

            public bool isDone(int id)
            {
                return m_done.Contains(id);
            }

            // What load() reads back; update_from_inbox sends it as the client's view of the tutorial.
            public Dictionary<string, object> save()
            {
                return new Dictionary<string, object>
                {
                    { "done", m_done.ConvertAll(id => (object)id) },
                    { "pending", m_pending.ConvertAll(id => (object)id) },
                };
            }

            public bool hasPending(int id)
            {
                return m_pending.Contains(id);
            }

            // Returns false when the step is already done or pending. The server keeps the
            // tutorial's progress: each change goes to it (rpc.Tutorial).
            public bool addPending(int id, bool save)
            {
                if (m_done.Contains(id) || m_pending.Contains(id))
                {
                    return false;
                }
                m_pending.Add(id);
                rpc.Tutorial.pending(id, true);
                return true;
            }

            // A step done closes the tutorial log's step that it ends (TutorialLog.TutorialDataStep).
            public void complete(int id, bool save)
            {
                m_pending.Remove(id);
                if (!m_done.Contains(id))
                {
                    m_done.Add(id);
                    rpc.Tutorial.done(id);
                    settings.TutorialLog.TutorialDataStep(id);
                }
            }
        }

        // The player's battle record: the current win streak and the totals.
        public class Stats
        {
            public int Wins;
            public int Losses;
            public int Streak;

            // Returns the win streak this win makes.
            public int win()
            {
                Wins++;
                return ++Streak;
            }

            public void loss()
            {
                Losses++;
                Streak = 0;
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

            // A message acted on counts as seen.
            public bool hasSeen(int id)
            {
                return m_seen.Contains(id) || m_done.Contains(id);
            }

            public void seen(int id)
            {
                if (!m_seen.Contains(id))
                {
                    m_seen.Add(id);
                    m_dirty = true;
                }
            }

            // The message is gone from the inbox: its id is forgotten, and so is the message in the
            // inbox the client holds.
            public void delete(int id)
            {
                if (m_done.Remove(id) | m_seen.Remove(id))
                {
                    m_dirty = true;
                }
                List<object> inbox = UserSerialization.InboxData as List<object>;
                if (inbox != null)
                {
                    inbox.RemoveAll(m => m is Dictionary<string, object> && Convert.ToString(((Dictionary<string, object>)m)["id"]) == id.ToString());
                }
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
                return toDictionary();
            }

            // What save() sends, leaving the record dirty.
            public Dictionary<string, object> toDictionary()
            {
                return new Dictionary<string, object>
                {
                    { "done", m_done.ConvertAll(id => (object)id) },
                    { "seen", m_seen.ConvertAll(id => (object)id) },
                };
            }
        }

        // [{"id": boost template id, "end": server time}]: the boosts running; updateTimers drops the
        // ones that have run out.
        public class BoostState
        {
            private List<Dictionary<string, object>> m_boosts = new List<Dictionary<string, object>>();

            public void load(object data)
            {
                m_boosts = readDicts(data);
            }

            public List<object> save()
            {
                return m_boosts.ConvertAll(boost => (object)boost);
            }

            public void updateTimers()
            {
                long now = utils.TimeUtils.getServerTime();
                m_boosts.RemoveAll(boost => readLong(boost, "end") <= now);
            }

            // Merits pay influence: the merit boost is the one of type "merit" (or "influence").
            public long getMeritRemainingTime()
            {
                return Math.Max(getRemainingTime("merit"), getRemainingTime("influence"));
            }

            public long getXPRemainingTime()
            {
                return getRemainingTime("xp");
            }

            // The longest remaining time among the running boosts of the type; 0 when none runs.
            private long getRemainingTime(string type)
            {
                long now = utils.TimeUtils.getServerTime();
                long remaining = 0;
                foreach (Dictionary<string, object> boost in m_boosts)
                {
                    settings.BoostTemplate template;
                    string id = boost.ContainsKey("id") && boost["id"] != null ? boost["id"].ToString() : null;
                    if (id != null && settings.BoostTemplate.Templates != null && settings.BoostTemplate.Templates.TryGetValue(id, out template) && template.Type == type)
                    {
                        remaining = Math.Max(remaining, readLong(boost, "end") - now);
                    }
                }
                return remaining;
            }
        }

        // Defensive merit rewards not claimed yet: {merit template id: [{"s": source id, "l": level,
        // "c": [counts], "x", "y": cell}]}.
        public class RewardState
        {
            private Dictionary<string, object> m_rewards = new Dictionary<string, object>();

            public void load(object data)
            {
                m_rewards = data as Dictionary<string, object> ?? new Dictionary<string, object>();
            }

            public Dictionary<string, object> save()
            {
                return m_rewards;
            }

            public int count(string templateId)
            {
                List<object> list = m_rewards.ContainsKey(templateId) ? m_rewards[templateId] as List<object> : null;
                return list != null ? list.Count : 0;
            }

            public void removeReward(int templateId, int sourceId)
            {
                string key = templateId.ToString();
                List<object> list = m_rewards.ContainsKey(key) ? m_rewards[key] as List<object> : null;
                if (list == null)
                {
                    return;
                }
                list.RemoveAll(item => item is Dictionary<string, object> && readInt((Dictionary<string, object>)item, "s", -1) == sourceId);
                if (list.Count == 0)
                {
                    m_rewards.Remove(key);
                }
            }

            // One marker in the base per reward, at the cell it was earned.
            public void createUI()
            {
                foreach (KeyValuePair<string, object> entry in m_rewards)
                {
                    List<object> list = entry.Value as List<object>;
                    if (list == null)
                    {
                        continue;
                    }
                    foreach (object item in list)
                    {
                        Dictionary<string, object> reward = item as Dictionary<string, object>;
                        if (reward == null)
                        {
                            continue;
                        }
                        Dictionary<string, object> data = new Dictionary<string, object>();
                        data["t"] = entry.Key;
                        data["s"] = readInt(reward, "s", 0);
                        data["l"] = readInt(reward, "l", 1);
                        List<float> counts = new List<float>();
                        List<object> c = reward.ContainsKey("c") ? reward["c"] as List<object> : null;
                        if (c != null)
                        {
                            foreach (object value in c)
                            {
                                counts.Add(Convert.ToSingle(value));
                            }
                        }
                        if (counts.Count == 0)
                        {
                            counts.Add(1.0f);
                        }
                        GameObject marker = new GameObject("DefensiveReward " + entry.Key + "_" + data["s"]);
                        marker.transform.position = new Vector3(readInt(reward, "x", 0), 0.0f, readInt(reward, "y", 0));
                        units.DefensiveRewardMarker module = marker.AddComponent<units.DefensiveRewardMarker>();
                        module.Data = data;
                        module.Counts = counts;
                    }
                }
            }
        }

        // [{"id", "msg", "plasma", "credit", "influence", "powerCell"}]: gifts waiting to be claimed.
        public class GiftState
        {
            private static readonly string[] RESOURCES = { "plasma", "credit", "influence" };
            private const string POWER_CELL = "powerCell";

            private Player m_player;
            private List<Dictionary<string, object>> m_gifts = new List<Dictionary<string, object>>();

            public GiftState(Player player)
            {
                m_player = player;
            }

            public void load(object data)
            {
                m_gifts = readDicts(data);
            }

            public List<object> save()
            {
                return m_gifts.ConvertAll(gift => (object)gift);
            }

            public List<Dictionary<string, object>> getPending()
            {
                return new List<Dictionary<string, object>>(m_gifts);
            }

            // withContents: only gifts that hold something count.
            public bool anyPending(bool withContents)
            {
                return withContents ? m_gifts.Exists(gift => hasContents(gift)) : m_gifts.Count > 0;
            }

            // The server has granted the gift: the player gets what it holds.
            public void claim(int id)
            {
                Dictionary<string, object> gift = m_gifts.Find(g => readInt(g, "id", -1) == id);
                if (gift == null)
                {
                    return;
                }
                m_gifts.Remove(gift);
                for (int i = 0; i < RESOURCES.Length; i++)
                {
                    int amount = readInt(gift, RESOURCES[i], 0);
                    if (amount > 0)
                    {
                        m_player.updateResources(i, amount, EUpdateResourcesContext.Gift, "gift");
                    }
                }
                int cells = readInt(gift, POWER_CELL, 0);
                if (cells > 0)
                {
                    m_player.addToInventory(POWER_CELL, cells);
                }
            }

            private static bool hasContents(Dictionary<string, object> gift)
            {
                foreach (string key in RESOURCES)
                {
                    if (readInt(gift, key, 0) > 0) return true;
                }
                return readInt(gift, POWER_CELL, 0) > 0;
            }
        }

        // {transaction id: [plasma, credit, influence]}: the resources each invasion took, as the
        // inbox showed them first.
        public class InvasionState
        {
            private Dictionary<string, object> m_data = new Dictionary<string, object>();

            public void load(object data)
            {
                m_data = data as Dictionary<string, object> ?? new Dictionary<string, object>();
            }

            public Dictionary<string, object> save()
            {
                return m_data;
            }

            public bool Has(string id)
            {
                return m_data.ContainsKey(id) && m_data[id] is List<object>;
            }

            public int[] Get(string id)
            {
                List<object> list = Has(id) ? (List<object>)m_data[id] : new List<object>();
                int[] resources = new int[3];
                for (int i = 0; i < resources.Length && i < list.Count; i++)
                {
                    resources[i] = Convert.ToInt32(list[i]);
                }
                return resources;
            }
        }

        // The objectives done ({"done": [objective ids]}) and the time the HUD has run with the
        // current one.
        public class ObjectiveState
        {
            private List<string> m_done = new List<string>();
            private float m_elapsed = 0.0f;

            public void load(object data)
            {
                m_done = new List<string>();
                Dictionary<string, object> dict = data as Dictionary<string, object>;
                List<object> list = dict != null && dict.ContainsKey("done") ? dict["done"] as List<object> : null;
                if (list != null)
                {
                    foreach (object id in list)
                    {
                        m_done.Add(id.ToString());
                    }
                }
            }

            public Dictionary<string, object> save()
            {
                return new Dictionary<string, object> { { "done", m_done.ConvertAll(id => (object)id) } };
            }

            public float Elapsed
            {
                get { return m_elapsed; }
            }

            public void update(float time)
            {
                m_elapsed += time;
            }
        }

        // {category name: [item ids]}: what is new to the player, per store news category.
        public class NewsState
        {
            private Dictionary<string, object> m_news = new Dictionary<string, object>();

            public void load(object data)
            {
                m_news = data as Dictionary<string, object> ?? new Dictionary<string, object>();
            }

            public Dictionary<string, object> save()
            {
                return m_news;
            }

            public int getCount(NewsCategory category)
            {
                List<object> list = m_news.ContainsKey(category.ToString()) ? m_news[category.ToString()] as List<object> : null;
                return list != null ? list.Count : 0;
            }

            // Returns false when the item was already news.
            public bool add(NewsCategory category, string id)
            {
                List<object> list = m_news.ContainsKey(category.ToString()) ? m_news[category.ToString()] as List<object> : null;
                if (list == null)
                {
                    list = new List<object>();
                    m_news[category.ToString()] = list;
                }
                if (list.Contains(id))
                {
                    return false;
                }
                list.Add(id);
                return true;
            }
        }

        // Turns what the player unlocks into news, sends it (player/set_player_news) and tells the
        // world so the notifications update.
        public class NewItems
        {
            private NewsState m_news;

            public NewItems(NewsState news)
            {
                m_news = news;
            }

            public void UnlockMechComponent(string mechId, settings.BalanceSettings.LoadoutSlot slot, int level)
            {
                if (slot == null || !m_news.add(NewsCategory.NewRigComponent, mechId + ":" + slot.Name + ":" + level))
                {
                    return;
                }
                rpc.Player.set_player_news(m_news.save());
                if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnNewItemsUpdated != null)
                {
                    WorldDispatcher.instance.OnNewItemsUpdated();
                }
            }
        }

        // The order of the component types of a mech's loadout slots.
        private static readonly string[] COMPONENT_TYPES = { "Weapon", "Ability", "Frame", "Core" };

        private static Dictionary<UserSerialization.ELocation, Player> s_players = new Dictionary<UserSerialization.ELocation, Player>();

        private int m_commandRank = 1;
        private TierData m_tier = new TierData();
        private int m_rating = 0;
        private bool m_pvpActive = false;
        private int[] m_resources = new int[3];
        private string m_alliance = null;
        private int m_mapIndex = 0;
        private int m_loadoutSlots = 1;
        private int m_initialTargets = 0;
        private MechData m_mechData = new MechData();
        private Dictionary<string, object> m_inventory = new Dictionary<string, object>();
        private TutorialState m_tutorial = new TutorialState();
        private TransactionState m_transactions = new TransactionState();
        private int m_points = 0;
        private Stats m_stats = new Stats();
        private RateGameData m_rateGame = new RateGameData();
        private PowersData m_powers = new PowersData();
        private bool m_blinkRigUnlocked = false;
        private Dictionary<string, object> m_pendingInventory = null;
        private BoostState m_boosts = new BoostState();
        private RewardState m_rewards = new RewardState();
        private GiftState m_gifts;
        private InvasionState m_invasionData = new InvasionState();
        private ObjectiveState m_objectives = new ObjectiveState();
        private NewsState m_news = new NewsState();
        private NewItems m_newItems;
        // The blob the player was read from; save() writes the current state back into it.
        private Dictionary<string, object> m_data = new Dictionary<string, object>();

        public Player()
        {
            m_gifts = new GiftState(this);
            m_newItems = new NewItems(m_news);
        }

        // Returns null, and keeps what the location held, when the blob is not a dictionary.
        public static Player load(object blob, UserSerialization.ELocation location)
        {
            Dictionary<string, object> data = blob as Dictionary<string, object>;
            if (data == null)
            {
                return null;
            }
            Player player = location == UserSerialization.ELocation.Home ? new HomePlayer() : new Player();
            player.init(data);
            s_players[location] = player;
            return player;
        }

        // Before the scene that loads it has run (the loading screen reads the home player), the
        // player is built from the blob the user record holds for the location.
        public static Player getPlayer(UserSerialization.ELocation location = UserSerialization.ELocation.Home)
        {
            Player player;
            if (!s_players.TryGetValue(location, out player))
            {
                player = load(UserSerialization.GetPlayerBlob(location), location);
            }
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
            m_points = readInt(data, "points", 0);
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
            m_initialTargets = readInt(data, "initial_targets", 0);

            m_mechData.load(data.ContainsKey("mechs") ? data["mechs"] : null);
            if (data.ContainsKey("inventory") && data["inventory"] is Dictionary<string, object>)
            {
                m_inventory = (Dictionary<string, object>)data["inventory"];
            }
            m_tutorial.load(data.ContainsKey("tutorial") ? data["tutorial"] : null);
            m_powers.load(data.ContainsKey("powers") ? data["powers"] : null);
            m_transactions.load(data.ContainsKey("transactions") ? data["transactions"] : null);
            m_blinkRigUnlocked = data.ContainsKey("blink_rig_unlocked") && data["blink_rig_unlocked"] is bool && (bool)data["blink_rig_unlocked"];
            m_pendingInventory = data.ContainsKey("pending_inventory") ? data["pending_inventory"] as Dictionary<string, object> : null;
            m_boosts.load(data.ContainsKey("boosts") ? data["boosts"] : null);
            m_rewards.load(data.ContainsKey("rewards") ? data["rewards"] : null);
            m_gifts.load(data.ContainsKey("gifts") ? data["gifts"] : null);
            m_invasionData.load(data.ContainsKey("invasion_data") ? data["invasion_data"] : null);
            m_objectives.load(data.ContainsKey("objectives") ? data["objectives"] : null);
            m_news.load(data.ContainsKey("news") ? data["news"] : null);
            m_data = data;
        }

        // The player blob as init() reads it, with the state the client holds now; the keys it does
        // not know stay as they came.
        public Dictionary<string, object> save()
        {
            Dictionary<string, object> data = new Dictionary<string, object>(m_data);
            data["command_rank"] = m_commandRank;
            data["tier"] = new Dictionary<string, object> { { "level", m_tier.Level }, { "points", m_tier.Points } };
            data["rating"] = m_rating;
            data["points"] = m_points;
            data["pvp_active"] = m_pvpActive;
            data["resources"] = new List<object>(Array.ConvertAll(m_resources, r => (object)r));
            data["alliance"] = m_alliance;
            data["map_index"] = m_mapIndex;
            data["loadout_slots"] = m_loadoutSlots;
            data["initial_targets"] = m_initialTargets;
            data["mechs"] = m_mechData.save(true);
            data["inventory"] = m_inventory;
            data["tutorial"] = m_tutorial.save();
            data["powers"] = m_powers.save();
            data["transactions"] = m_transactions.toDictionary();
            data["blink_rig_unlocked"] = m_blinkRigUnlocked;
            data["pending_inventory"] = m_pendingInventory;
            data["boosts"] = m_boosts.save();
            data["rewards"] = m_rewards.save();
            data["gifts"] = m_gifts.save();
            data["invasion_data"] = m_invasionData.save();
            data["objectives"] = m_objectives.save();
            data["news"] = m_news.save();
            return data;
        }

        public int CommandRank
        {
            get { return m_commandRank; }
            set { m_commandRank = value; }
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

        // The alliance id, null when the player is in none; set when he joins, founds or leaves one.
        public string Alliance
        {
            get { return m_alliance; }
            set { m_alliance = string.IsNullOrEmpty(value) ? null : value; }
        }

        public int MapIndex
        {
            get { return m_mapIndex; }
        }

        // The number of tutorial initial targets beaten (settings.Tutorial).
        public int InitialTargets
        {
            get { return m_initialTargets; }
            set { m_initialTargets = value; }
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

        // Battle points earned over all battles.
        public int Points
        {
            get { return m_points; }
            set { m_points = value; }
        }

        public Stats StatsData
        {
            get { return m_stats; }
        }

        public RateGameData RateGame
        {
            get { return m_rateGame; }
        }

        public PowersData PowersData
        {
            get { return m_powers; }
        }

        public bool BlinkRigUnlocked
        {
            get { return m_blinkRigUnlocked; }
            set { m_blinkRigUnlocked = value; }
        }

        // Items granted that the player has not taken yet (item id to count); null when none.
        public Dictionary<string, object> PendingInventory
        {
            get { return m_pendingInventory; }
            set { m_pendingInventory = value; }
        }

        public BoostState Boosts
        {
            get { return m_boosts; }
        }

        public RewardState Rewards
        {
            get { return m_rewards; }
        }

        public GiftState Gifts
        {
            get { return m_gifts; }
        }

        public InvasionState InvasionData
        {
            get { return m_invasionData; }
        }

        public ObjectiveState Objectives
        {
            get { return m_objectives; }
        }

        public NewsState NewsData
        {
            get { return m_news; }
        }

        public NewItems NewItemsHelper
        {
            get { return m_newItems; }
        }

        // The index of a loadout slot's component type (Weapon, Ability, Frame, Core); -1 for
        // another name.
        public static int getComponentTypeIndex(string type)
        {
            return Array.IndexOf(COMPONENT_TYPES, type);
        }

        // The HUD shows the new count (power cells), as for the resources.
        public void addToInventory(string item, int count)
        {
            m_inventory[item] = inventoryCount(item) + count;
            UI.UIDispatcher.Instance.OnUpdatePlayerUI();
        }

        // A hit on the mech in battle: the damage, in hit points, counts against its base health.
        public void mechDamaged(Mech mech, int baseHealth, float damage)
        {
            if (mech != null && baseHealth > 0)
            {
                m_mechData.addDamage(mech.Id, damage / baseHealth);
            }
        }

        // Completes the repairs whose time has run out.
        public void updateRepairs()
        {
            m_mechData.completeEndedRepairs();
        }

        // The mechs' health from 0 to 1, repairs under way counted as far as they have come.
        public float getOverallMechHealthPercent()
        {
            return m_mechData.getTotalHealthPercent();
        }

        // Seconds left of the longest repair under way (0 when none); timeRequired gets its whole
        // length.
        public int getLongestRemainingRepairTime(ref float timeRequired)
        {
            return m_mechData.getLongestRemainingRepairTime(ref timeRequired);
        }

        public int inventoryCount(string item)
        {
            return m_inventory.ContainsKey(item) ? Convert.ToInt32(m_inventory[item]) : 0;
        }

        // Never takes the count below zero.
        public void removeFromInventory(string item, int count)
        {
            m_inventory[item] = Math.Max(0, inventoryCount(item) - count);
            UI.UIDispatcher.Instance.OnUpdatePlayerUI();
        }

        // The battle is over: the mechs' repairs start from now.
        public void combatEnded()
        {
            m_mechData.updateAutoRepairs(false);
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

        // upgrade: the power's research cost, else the cost of building one charge.
        public EBuyStatus canBuy(settings.PowerTemplate template, bool upgrade)
        {
            return canBuy(upgrade ? template.Cost() : template.PowerCost());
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

        // A resource never goes below zero; the HUD shows the new amount.
        public void updateResources(int index, int amount, EUpdateResourcesContext context, string itemId)
        {
            m_resources[index] = Math.Max(0, m_resources[index] + amount);
            UI.UIDispatcher.Instance.OnUpdatePlayerUI();
        }

        // The SDK payment path: the server has credited the order and sends the influence it now
        // holds; -1 (a failed or unknown order) changes nothing, and the player is told.
        public void onSdkU3dPurchase(string productId, bool success, int currentInfluence)
        {
            if (!success || currentInfluence < 0)
            {
                Debug.Log("[Player] purchase of " + productId + " not credited");
                if (Engine.LayerManager.Current != null)
                {
                    Engine.LayerManager.Current.addLayer(new Engine.BannerLayer(Localizer.lookup("notices", "purchaseNotCompleted"), null));
                }
                return;
            }
            Debug.Log("[Player] purchase of " + productId + " credited: influence " + currentInfluence);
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

        private static long readLong(Dictionary<string, object> data, string key)
        {
            return data.ContainsKey(key) && data[key] != null ? Convert.ToInt64(data[key]) : 0;
        }

        private static List<Dictionary<string, object>> readDicts(object data)
        {
            List<Dictionary<string, object>> dicts = new List<Dictionary<string, object>>();
            List<object> list = data as List<object>;
            if (list != null)
            {
                foreach (object item in list)
                {
                    if (item is Dictionary<string, object>) dicts.Add((Dictionary<string, object>)item);
                }
            }
            return dicts;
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
