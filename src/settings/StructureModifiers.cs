using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// Structures that boost the defences around them, from config["structureModifiers"], keyed by
	// the modifier's object template id: Radius, and the Range, WeaponSpeed (a multiplier) and
	// Health they add. A source is a live object named by its template id; the one with instance
	// id ignoreId (0 for none) is left out.
	public class StructureModifiers : SettingsReader
	{
		private class Modifier
		{
			public float Radius;
			public float Range;
			public float WeaponSpeed;
			public float Health;
		}

		private static Dictionary<string, Modifier> s_modifiers = new Dictionary<string, Modifier>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "structureModifiers");
			s_modifiers = new Dictionary<string, Modifier>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				Modifier m = new Modifier();
				m.Radius = getPossibleFloat(data, "Radius");
				m.Range = getPossibleFloat(data, "Range");
				m.WeaponSpeed = data.ContainsKey("WeaponSpeed") ? getPossibleFloat(data, "WeaponSpeed") : 1f;
				m.Health = getPossibleFloat(data, "Health");
				s_modifiers[entry.Key] = m;
			}
		}

		// The health this modifier template gives the structures around it; 0 if it is none.
		public static float getHealthAddition(ObjectTemplate template)
		{
			Modifier m;
			return template != null && s_modifiers.TryGetValue(template.Id, out m) ? m.Health : 0f;
		}

		public static float rangeAddition(ObjectTemplate template, Vector3 pos, int ignoreId)
		{
			float sum = 0f;
			foreach (Modifier m in sourcesNear(template, pos, ignoreId)) sum += m.Range;
			return sum;
		}

		public static float healthAddition(ObjectTemplate template, Vector3 pos, int ignoreId)
		{
			float sum = 0f;
			foreach (Modifier m in sourcesNear(template, pos, ignoreId)) sum += m.Health;
			return sum;
		}

		// 1 without modifiers; the product of the WeaponSpeed of each source in reach.
		public static float weaponSpeedBonus(ObjectTemplate template, Vector3 pos, int ignoreId)
		{
			float bonus = 1f;
			foreach (Modifier m in sourcesNear(template, pos, ignoreId)) bonus *= m.WeaponSpeed;
			return bonus;
		}

		// Modifiers don't boost each other.
		private static List<Modifier> sourcesNear(ObjectTemplate template, Vector3 pos, int ignoreId)
		{
			List<Modifier> result = new List<Modifier>();
			if (s_modifiers.Count == 0 || template == null || s_modifiers.ContainsKey(template.Id)) return result;
			foreach (GameObject obj in Object.FindObjectsOfType<GameObject>())
			{
				Modifier m;
				if (obj.GetInstanceID() == ignoreId || !s_modifiers.TryGetValue(obj.name, out m)) continue;
				if (Vector3.Distance(obj.transform.position, pos) <= m.Radius) result.Add(m);
			}
			return result;
		}
	}
}
