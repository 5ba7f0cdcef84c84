// The resources of a battle's rewards, as indices of the player's resource list (the order of
// Player.resources()).
public enum SimResourceType
{
	PLASMA = 0,
	CREDITS = 1,
	INFLUENCE = 2,
}
