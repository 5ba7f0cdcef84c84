// The player's resource panel of the scene that shows one; cleared when the scene goes.
class PlayerStats
{
    public static UI.PlayerResources ResourceUI = null;
}
