
/// <summary>
/// Variant of HomePadComponent with no multiplier updates, whose private Killed calls killShip with
/// zero.
/// </summary>
public class AwayPadComponent : HomePadComponent
{
    public static bool CHILD_LINK = false;

    private void Killed() { killShip (0.000000F); }

    protected override void updateMultiplier() { }
}
