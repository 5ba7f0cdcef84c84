using System.Collections.Generic;
using settings;

namespace zonewar
{
    // The state of the player's alliance's zone war as the zone_war service reports it:
    // {"names": {alliance id: name}, "joined": [user ids], "hexes": [{"x", "y", ...hex state}],
    // "scores": {user id: defence}}. Each reply is the whole war: a hex it leaves out is empty.
    public class ZoneWarState
    {
        public Dictionary<string, object> Names = new Dictionary<string, object>();
        public List<object> Joined = new List<object>();

        private ZoneWarHexState[,] m_hexes;
        private Dictionary<int, int> m_scores = new Dictionary<int, int>();

        public ZoneWarState()
        {
            clear();
        }

        private void clear()
        {
            int size = ZoneWarSettings.MapSize;
            m_hexes = new ZoneWarHexState[size, size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    m_hexes[x, y] = new ZoneWarHexState();
                }
            }
        }

        public void read(Dictionary<string, object> data)
        {
            clear();
            Names = data.ContainsKey("names") ? (Dictionary<string, object>)data["names"] : Names;
            Joined = data.ContainsKey("joined") ? (List<object>)data["joined"] : Joined;
            List<object> hexes = data.ContainsKey("hexes") ? data["hexes"] as List<object> : null;
            if (hexes != null)
            {
                foreach (object entry in hexes)
                {
                    Dictionary<string, object> hex = (Dictionary<string, object>)entry;
                    HexStates(System.Convert.ToInt32(hex["x"]), System.Convert.ToInt32(hex["y"])).read(hex);
                }
            }
            Dictionary<string, object> scores = data.ContainsKey("scores") ? data["scores"] as Dictionary<string, object> : null;
            m_scores.Clear();
            if (scores != null)
            {
                foreach (KeyValuePair<string, object> entry in scores) m_scores[int.Parse(entry.Key)] = System.Convert.ToInt32(entry.Value);
            }
        }

        public ZoneWarHexState HexStates(int x, int y)
        {
            return m_hexes[x, y];
        }

        // The defence the player placed with (0 for a player who placed none).
        public int getDefensiveScore(int userId)
        {
            int score;
            return m_scores.TryGetValue(userId, out score) ? score : 0;
        }
    }
}
