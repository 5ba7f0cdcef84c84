using System;
using System.Collections.Generic;

namespace world
{
    // One mech of the player's "mechs" list: {"id", "template", "level", "health", "repair_end",
    // "power_cell_end"}.
    public class Mech
    {
        public string Id;
        // Server time (seconds) until which a power cell drives the mech; 0 when none.
        public long PowerCellEnd;

        public static Mech load(object data)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)data;
            Mech mech = new Mech();
            mech.Id = dict["id"].ToString();
            if (dict.ContainsKey("power_cell_end") && dict["power_cell_end"] != null)
            {
                mech.PowerCellEnd = Convert.ToInt64(dict["power_cell_end"]);
            }
            return mech;
        }
    }
}
