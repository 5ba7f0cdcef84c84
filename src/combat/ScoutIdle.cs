namespace combat
{
    // Scouting a base before the attack: the player only looks around, so the camera keeps
    // panning and the units are left alone.
    public class ScoutIdle : Idle
    {
    }
}
