using System.Collections.Generic;
using settings;

namespace combat
{
	// Weapons from config["weapons"], keyed by id. Combat code may change a template's values while
	// a battle runs; InitForCombat puts every template back to its config values.
	public class WeaponTemplate : SettingsReader
	{
		public string Id;
		public string Type;
		public float Damage;
		public float DamageOverTime;
		public float MaxRange;
		public float PreShotTime;
		public float ShotTime;
		public float Radius;
		public float Angle;
		public int LUTIndex;
		public bool UpdateLosOnRotate;
		public bool CanTargetWalls;
		public bool TargetStructure;
		public bool TargetUnit;
		public bool TargetSniper;
		public bool TargetLowestHealth;
		public bool TargetClosestNonWall;
		public bool TargetAbilityHistory;
		// The projectile (config "projectiles") that flies each shot to its target; none for a
		// beam or a gun whose shots are not seen.
		public string Projectile;

		private static Dictionary<string, WeaponTemplate> s_templates = new Dictionary<string, WeaponTemplate>();
		private static Dictionary<string, Dictionary<string, object>> s_data = new Dictionary<string, Dictionary<string, object>>();

		public WeaponTemplate() {}

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "weapons");
			s_templates = new Dictionary<string, WeaponTemplate>(section.Count);
			s_data = new Dictionary<string, Dictionary<string, object>>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				s_data[entry.Key] = (Dictionary<string, object>)entry.Value;
				WeaponTemplate t = new WeaponTemplate();
				t.read(entry.Key, s_data[entry.Key]);
				s_templates[entry.Key] = t;
			}
		}

		public static void InitForCombat()
		{
			foreach (KeyValuePair<string, WeaponTemplate> entry in s_templates)
			{
				entry.Value.read(entry.Key, s_data[entry.Key]);
			}
		}

		// The template with this id, or null (ObjectTemplate, EnemyTemplate resolve "Weapon" here).
		internal static WeaponTemplate get(string id)
		{
			WeaponTemplate t;
			return id != null && s_templates.TryGetValue(id, out t) ? t : null;
		}

		private void read(string id, Dictionary<string, object> data)
		{
			Id = id;
			Type = getPossibleString(data, "Type");
			Damage = getPossibleFloat(data, "Damage");
			DamageOverTime = getPossibleFloat(data, "DamageOverTime");
			MaxRange = getPossibleFloat(data, "MaxRange");
			PreShotTime = getPossibleFloat(data, "PreShotTime");
			ShotTime = getPossibleFloat(data, "ShotTime");
			Radius = getPossibleFloat(data, "Radius");
			Angle = getPossibleFloat(data, "Angle");
			LUTIndex = getPossibleInt(data, "LUTIndex");
			UpdateLosOnRotate = getPossibleBool(data, "UpdateLosOnRotate");
			CanTargetWalls = getPossibleBool(data, "CanTargetWalls");
			TargetStructure = getPossibleBool(data, "TargetStructure");
			TargetUnit = getPossibleBool(data, "TargetUnit");
			TargetSniper = getPossibleBool(data, "TargetSniper");
			TargetLowestHealth = getPossibleBool(data, "TargetLowestHealth");
			TargetClosestNonWall = getPossibleBool(data, "TargetClosestNonWall");
			TargetAbilityHistory = getPossibleBool(data, "TargetAbilityHistory");
			Projectile = getPossibleString(data, "Projectile");
		}
	}
}
