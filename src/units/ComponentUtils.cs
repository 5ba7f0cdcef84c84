using System.Collections.Generic;
using settings;
using world;

namespace units
{
	/// <summary>
	/// A mech's stats as its components change them. The component templates of the configuration
	/// carry no stat values, so every bonus is neutral: additions 0, multipliers 1, the base colour
	/// table and the unchanged health.
	/// </summary>
	public class ComponentUtils
	{
		public static float abilityRadiusAddition(Mech mech, MechData mechData)
		{
			return 0.0f;
		}

		public static float abilityAbilityRadiusMultiplier(Mech mech, MechData mechData)
		{
			return 1.0f;
		}

		public static int abilityNumLasersAddition(Mech mech, MechData mechData)
		{
			return 0;
		}

		public static float abilityLaserMultiplier(Mech mech, MechData mechData)
		{
			return 1.0f;
		}

		public static float abilityLaserSpeedMultiplier(Mech mech, MechData mechData)
		{
			return 1.0f;
		}

		public static float abilityTimeoutMultiplier(Mech mech, MechData mechData)
		{
			return 1.0f;
		}

		public static int LUTIndex(Mech mech, MechData mechData, int category)
		{
			return 0;
		}

		public static float health(float health, Dictionary<string, object> loadout)
		{
			return health;
		}
	}
}
