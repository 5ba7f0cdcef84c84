namespace zonewar
{
    // What a zone war battle leaves for the base: OpenScreen asks the base to open the zone war
    // screen once it is back (WorldInstance clears it when it does).
    public class ZoneWarCombatState
    {
        public static bool OpenScreen = false;
    }
}
