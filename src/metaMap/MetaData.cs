using System.Collections.Generic;
using world;

namespace metaMap
{
    // The meta map state of one location, read from the "meta" blob of a user record:
    // {"sectors": [{"id", "unlocked", "owned"}]}.
    public class MetaData
    {
        private class Sector
        {
            public int Id;
            // The player who holds the sector: the target of an attack on it.
            public long TargetId;
            public string TargetName;
            public bool Unlocked;
            public bool Owned;
        }

        private static Dictionary<UserSerialization.ELocation, MetaData> s_data = new Dictionary<UserSerialization.ELocation, MetaData>();

        private List<Sector> m_sectors = new List<Sector>();
        // Sector ids won or lost in battle whose result the meta map has not shown yet.
        private List<int> m_pendingWins = new List<int>();
        private List<int> m_pendingLosses = new List<int>();
        private float m_battlePointsMultiplier = 1.0f;
        private UserSerialization.ELocation m_location = UserSerialization.ELocation.Home;
        // While the tutorial limits them, ZoneUnlockCount zones at most may be unlocked.
        private bool m_limitZoneUnlocks = false;
        private int m_zoneUnlockCount = 0;

        // Returns null, and keeps what the location held, when the blob is not a dictionary.
        public static MetaData load(object blob, UserSerialization.ELocation location)
        {
            Dictionary<string, object> data = blob as Dictionary<string, object>;
            if (data == null)
            {
                return null;
            }
            MetaData metaData = new MetaData();
            metaData.m_location = location;
            List<object> sectors = data.ContainsKey("sectors") ? data["sectors"] as List<object> : null;
            if (sectors != null)
            {
                foreach (object item in sectors)
                {
                    Dictionary<string, object> dict = item as Dictionary<string, object>;
                    if (dict == null)
                    {
                        continue;
                    }
                    Sector sector = new Sector();
                    sector.Id = dict.ContainsKey("id") ? System.Convert.ToInt32(dict["id"]) : metaData.m_sectors.Count;
                    sector.TargetId = dict.ContainsKey("target") ? System.Convert.ToInt64(dict["target"]) : 0;
                    sector.TargetName = dict.ContainsKey("name") ? dict["name"] as string : null;
                    sector.Unlocked = dict.ContainsKey("unlocked") && dict["unlocked"] is bool && (bool)dict["unlocked"];
                    sector.Owned = dict.ContainsKey("owned") && dict["owned"] is bool && (bool)dict["owned"];
                    metaData.m_sectors.Add(sector);
                }
            }
            if (data.ContainsKey("bp_multiplier") && data["bp_multiplier"] != null)
            {
                metaData.m_battlePointsMultiplier = System.Convert.ToSingle(data["bp_multiplier"]);
            }
            s_data[location] = metaData;
            return metaData;
        }

        // Before the scene that loads it has run (the loading screen reads the home meta map), the
        // meta data is built from the blob the user record holds for the location.
        public static MetaData getMetaData(UserSerialization.ELocation location)
        {
            MetaData metaData;
            if (!s_data.TryGetValue(location, out metaData))
            {
                metaData = load(UserSerialization.GetMetaBlob(location), location);
            }
            return metaData;
        }

        public static bool loaded(UserSerialization.ELocation location)
        {
            return s_data.ContainsKey(location);
        }

        public bool LimitZoneUnlocks
        {
            get { return m_limitZoneUnlocks; }
            set { m_limitZoneUnlocks = value; }
        }

        public int ZoneUnlockCount
        {
            get { return m_zoneUnlockCount; }
            set { m_zoneUnlockCount = value; }
        }

        // A meta map pop-up of the tutorial is being shown: its pending step is completed, so it is
        // not picked again.
        public void reset(int step)
        {
            Player player = Player.getPlayer(m_location);
            if (player != null)
            {
                player.TutorialData.complete(step, true);
            }
        }

        // The battle results on the meta map that it has not shown yet.
        public int getNotifs()
        {
            return m_pendingWins.Count + m_pendingLosses.Count;
        }

        public bool isUnlocked(int id)
        {
            return m_sectors.Exists(sector => sector.Id == id && sector.Unlocked);
        }

        public bool isOwned(int id)
        {
            return m_sectors.Exists(sector => sector.Id == id && sector.Owned);
        }

        public int targetId(int id)
        {
            Sector sector = m_sectors.Find(s => s.Id == id);
            return sector != null ? (int)sector.TargetId : 0;
        }

        public string targetName(int id)
        {
            Sector sector = m_sectors.Find(s => s.Id == id);
            return sector != null ? sector.TargetName : null;
        }

        // The first sector held: where the player's fleet sets out from.
        public int homeSector()
        {
            Sector sector = m_sectors.Find(s => s.Owned);
            return sector != null ? sector.Id : 0;
        }

        public int numUnlockedSectors()
        {
            return m_sectors.FindAll(sector => sector.Unlocked).Count;
        }

        public int numOwnedSectors()
        {
            return m_sectors.FindAll(sector => sector.Owned).Count;
        }

        // The blob records only who holds each sector now, so the total owned is the sectors held.
        public int totalSectorsOwned()
        {
            return numOwnedSectors();
        }
    
        // The battle points of a battle are multiplied by this (the meta map's bonus).
        public float getBattlePointsMultiplier()
        {
            return m_battlePointsMultiplier;
        }

        // Each changes the notifications, which the world's attack button shows.
        public void pendingWin(int sectorId)
        {
            m_pendingLosses.Remove(sectorId);
            if (!m_pendingWins.Contains(sectorId)) m_pendingWins.Add(sectorId);
            notifsUpdated();
        }

        public void pendingLoss(int sectorId)
        {
            m_pendingWins.Remove(sectorId);
            if (!m_pendingLosses.Contains(sectorId)) m_pendingLosses.Add(sectorId);
            notifsUpdated();
        }

        private static void notifsUpdated()
        {
            if (UI.UIDispatcher.Instance.OnUpdateNotif != null) UI.UIDispatcher.Instance.OnUpdateNotif();
        }
    }
}
