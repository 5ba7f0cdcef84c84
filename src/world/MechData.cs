using System.Collections.Generic;

namespace world
{
    // The player's mechs, read from the "mechs" list of the player blob.
    public class MechData
    {
        private List<Mech> m_mechs = new List<Mech>();

        public void load(object data)
        {
            m_mechs = new List<Mech>();
            List<object> list = data as List<object>;
            if (list != null)
            {
                foreach (object item in list)
                {
                    m_mechs.Add(Mech.load(item));
                }
            }
        }

        public int totalMechs()
        {
            return m_mechs.Count;
        }

        // Writes the power cell keys of an analytics payload.
        public void getPowerCellTracking(Dictionary<string, object> payload)
        {
            long now = utils.TimeUtils.getServerTime();
            int powered = 0;
            foreach (Mech mech in m_mechs)
            {
                if (mech.PowerCellEnd > now)
                {
                    powered++;
                }
            }
            payload["mechs_with_power_cells"] = powered;
        }
    }
}
