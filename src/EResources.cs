// The resources as indices of the player's resource list (plasma, credits, influence), as the
// combat loot (CombatState.AdditionalResource.ResourceType) and the HUD name them; the combat log
// spells the first two in capitals.
public enum EResources
{
	Plasma = 0,
	Credits = 1,
	Influence = 2,
	PLASMA = Plasma,
	CREDITS = Credits,
}
