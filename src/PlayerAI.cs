/// <summary>
/// A player's mech: targets by angle as well as distance, so it keeps to what it faces.
/// </summary>
public class PlayerAI : PlayerControlledAI
{
	// Abilities are switched on and off from the HUD rather than fired from their button.
	public static bool TOGGLE_ABILITIES = false;

	public override bool UseAngleForTargeting
	{
		get { return true; }
	}
}
