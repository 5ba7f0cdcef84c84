using System;
using System.Collections.Generic;

namespace world
{
    // One mech of the player's "mechs" list: {"id", "template", "level", "health", "repair_end",
    // "power_cell_end"}.
    public class Mech
    {
        public string Id;
        public settings.MechTemplate Template;
        public int Level;
        // Server time (seconds) until which a power cell drives the mech; 0 when none.
        public long PowerCellEnd;
        // Per component type (Player.getComponentTypeIndex): the slot's level, stored as level + 2
        // (1 the initial unlock); 0 while locked.
        public int[] ComponentSlotLevels = new int[4];

        public static Mech load(object data)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)data;
            Mech mech = new Mech();
            mech.Id = dict["id"].ToString();
            if (dict.ContainsKey("template") && dict["template"] != null)
            {
                mech.Template = settings.MechTemplate.getTemplate(dict["template"].ToString());
            }
            if (dict.ContainsKey("level") && dict["level"] != null)
            {
                mech.Level = Convert.ToInt32(dict["level"]);
            }
            if (dict.ContainsKey("power_cell_end") && dict["power_cell_end"] != null)
            {
                mech.PowerCellEnd = Convert.ToInt64(dict["power_cell_end"]);
            }
            List<object> slots = dict.ContainsKey("slots") ? dict["slots"] as List<object> : null;
            for (int i = 0; slots != null && i < slots.Count && i < mech.ComponentSlotLevels.Length; i++)
            {
                mech.ComponentSlotLevels[i] = Convert.ToInt32(slots[i]);
            }
            return mech;
        }
    }
}
