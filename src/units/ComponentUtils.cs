using System.Collections.Generic;
using settings;
using world;

namespace units
{
	/// <summary>
	/// A mech's stats as its components change them. Each component of the mech's loadout (its
	/// template's Loadout) may carry a value for a bonus in its configuration entry, under the
	/// bonus's name: the additions are summed, the multipliers multiplied, and a component without
	/// the value leaves the bonus as it is (additions 0, multipliers 1, the base colour table).
	/// </summary>
	public class ComponentUtils
	{
		public static float abilityRadiusAddition(Mech mech, MechData mechData)
		{
			return sum(mech, "AbilityRadiusAddition");
		}

		public static float abilityAbilityRadiusMultiplier(Mech mech, MechData mechData)
		{
			return product(mech, "AbilityRadiusMultiplier");
		}

		public static int abilityNumLasersAddition(Mech mech, MechData mechData)
		{
			return (int)sum(mech, "NumLasersAddition");
		}

		public static float abilityLaserMultiplier(Mech mech, MechData mechData)
		{
			return product(mech, "LaserMultiplier");
		}

		public static float abilityLaserSpeedMultiplier(Mech mech, MechData mechData)
		{
			return product(mech, "LaserSpeedMultiplier");
		}

		public static float abilityTimeoutMultiplier(Mech mech, MechData mechData)
		{
			return product(mech, "TimeoutMultiplier");
		}

		// The colour table that the loadout's components of the category (ComponentLists.ECategory,
		// their Type; Additions: any of them) name, the last one that names one.
		public static int LUTIndex(Mech mech, MechData mechData, int category)
		{
			int index = 0;
			foreach (ComponentTemplate component in components(mech))
			{
				if (component.Data.ContainsKey("LUTIndex") && (category == (int)ComponentLists.ECategory.Additions || component.Type == ((ComponentLists.ECategory)category).ToString()))
				{
					index = SettingsReader.getPossibleInt(component.Data, "LUTIndex");
				}
			}
			return index;
		}

		// The health with what the components of the loadout (slot to component id) add to it.
		public static float health(float health, Dictionary<string, object> loadout)
		{
			foreach (object id in loadout.Values)
			{
				ComponentTemplate component = ComponentTemplate.getComponentTemplate(id.ToString());
				health += component != null ? SettingsReader.getPossibleFloat(component.Data, "HealthAddition") : 0.0f;
			}
			return health;
		}

		private static List<ComponentTemplate> components(Mech mech)
		{
			List<ComponentTemplate> ret = new List<ComponentTemplate>();
			foreach (string id in mech.Template.Loadout)
			{
				ComponentTemplate component = ComponentTemplate.getComponentTemplate(id);
				if (component != null)
				{
					ret.Add(component);
				}
			}
			return ret;
		}

		private static float sum(Mech mech, string bonus)
		{
			float ret = 0.0f;
			foreach (ComponentTemplate component in components(mech))
			{
				ret += SettingsReader.getPossibleFloat(component.Data, bonus);
			}
			return ret;
		}

		private static float product(Mech mech, string bonus)
		{
			float ret = 1.0f;
			foreach (ComponentTemplate component in components(mech))
			{
				if (component.Data.ContainsKey(bonus))
				{
					ret *= SettingsReader.getPossibleFloat(component.Data, bonus);
				}
			}
			return ret;
		}
	}
}
