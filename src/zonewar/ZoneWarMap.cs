using UnityEngine;
using settings;

namespace zonewar
{
    // The zone war's map of MapSize x MapSize hexes: the two sides' halves mirror each other
    // through the centre.
    public class ZoneWarMap
    {
        public static Vector2 getMirroredPosition(Vector2 pos)
        {
            int last = ZoneWarSettings.MapSize - 1;
            return new Vector2(last - pos.x, last - pos.y);
        }
    }
}
