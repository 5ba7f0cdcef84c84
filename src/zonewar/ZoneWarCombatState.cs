namespace zonewar
{
    // What the zone war leaves for the base: OpenScreen asks the base to open the zone war screen at
    // its next starting layer (WorldInstance clears it when it does); ZoneWarManager sets it the first
    // time in a session that the player's alliance is found in a zone war.
    public class ZoneWarCombatState
    {
        public static bool OpenScreen = false;
    }
}
