namespace units
{
	// The groups a mech's components fall in: the ones that carry its look, and the additions that
	// change its abilities.
	public class ComponentLists
	{
		public enum ECategory
		{
			Weapon,
			Ability,
			Frame,
			Core,
			Custom,
			Additions
		}
	}
}
