namespace combat
{
	// The resources an attack loots, as indices of the resource list (phazon is the plasma).
	public enum REWARD_TYPE
	{
		phazon = 0,
		credits = 1,
	}
}
