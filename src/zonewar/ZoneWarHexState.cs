using System.Collections.Generic;

namespace zonewar
{
    // One hex of the zone war: the members each alliance placed on it (user ids by alliance id),
    // which alliance holds it, and the attackers each alliance sent against it.
    public class ZoneWarHexState
    {
        public Dictionary<string, List<int>> Members = new Dictionary<string, List<int>>();

        private string m_owner = null;
        private Dictionary<string, List<int>> m_attackers = new Dictionary<string, List<int>>();

        // {"owner", "members": {aid: [ids]}, "attackers": {aid: [ids]}}
        public void read(Dictionary<string, object> data)
        {
            m_owner = data.ContainsKey("owner") ? data["owner"] as string : null;
            Members = readIds(data, "members");
            m_attackers = readIds(data, "attackers");
        }

        // The holder's id, or null while nobody holds the hex.
        public string getOwningAlliance()
        {
            return m_owner;
        }

        // The ids of the players of allianceId attacking the hex; empty when none.
        public List<int> getAttackers(string allianceId)
        {
            List<int> ids;
            return allianceId != null && m_attackers.TryGetValue(allianceId, out ids) ? ids : new List<int>();
        }

        private static Dictionary<string, List<int>> readIds(Dictionary<string, object> data, string key)
        {
            Dictionary<string, List<int>> result = new Dictionary<string, List<int>>();
            Dictionary<string, object> byAlliance = data.ContainsKey(key) ? data[key] as Dictionary<string, object> : null;
            if (byAlliance == null) return result;
            foreach (KeyValuePair<string, object> entry in byAlliance)
            {
                List<int> ids = new List<int>();
                foreach (object id in (List<object>)entry.Value) ids.Add(System.Convert.ToInt32(id));
                result[entry.Key] = ids;
            }
            return result;
        }
    }
}
