using System;
using System.Collections.Generic;
using settings;

namespace units
{
	// Mech special abilities from config["specialAbilities"], keyed by id. "Class" names the
	// template class in this namespace (e.g. BlinkSpecialAbilityTemplate, which reads its own
	// "Blink" section); without it the entry is a plain SpecialAbilityTemplate.
	public class SpecialAbilityTemplate : SettingsReader
	{
		public string Id;
		public float AOERadius;
		public int LUTIndex;
		public float Damage;
		public int NumLasers;
		public float LaserSpeed;
		public float Timeout;
		public string Bone;
		public bool BlockedByWalls;

		// Damage against particular object templates ("TargetDamage", keyed by template id).
		private Dictionary<string, float> m_targetDamage = new Dictionary<string, float>();

		private static Dictionary<string, SpecialAbilityTemplate> s_templates = new Dictionary<string, SpecialAbilityTemplate>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "specialAbilities");
			s_templates = new Dictionary<string, SpecialAbilityTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				string cls = getPossibleString(data, "Class");
				Type type = cls == null ? typeof(SpecialAbilityTemplate) : Type.GetType("units." + cls);
				if (type == null || !typeof(SpecialAbilityTemplate).IsAssignableFrom(type))
				{
					throw new ArgumentException("unknown special ability class " + cls + " for " + entry.Key);
				}
				SpecialAbilityTemplate t = (SpecialAbilityTemplate)Activator.CreateInstance(type);
				t.Id = entry.Key;
				t.init(data);
				s_templates[entry.Key] = t;
			}
		}

		public static SpecialAbilityTemplate getTemplate(string id)
		{
			SpecialAbilityTemplate t;
			return id != null && s_templates.TryGetValue(id, out t) ? t : null;
		}

		protected virtual void init(Dictionary<string, object> specialAbility)
		{
			AOERadius = getPossibleFloat(specialAbility, "AOERadius");
			LUTIndex = getPossibleInt(specialAbility, "LUTIndex");
			Damage = getPossibleFloat(specialAbility, "Damage");
			NumLasers = getPossibleInt(specialAbility, "NumLasers");
			LaserSpeed = getPossibleFloat(specialAbility, "LaserSpeed");
			Timeout = getPossibleFloat(specialAbility, "Timeout");
			Bone = getPossibleString(specialAbility, "Bone");
			BlockedByWalls = getPossibleBool(specialAbility, "BlockedByWalls");
			m_targetDamage = new Dictionary<string, float>();
			Dictionary<string, object> targets = getDict(specialAbility, "TargetDamage");
			if (targets != null)
			{
				foreach (KeyValuePair<string, object> target in targets)
				{
					m_targetDamage[target.Key] = toFloat(target.Value);
				}
			}
		}

		// The damage of the ability against a target of the given object template; Damage when the
		// template has no damage of its own or no template is given.
		public float getDamage(string id = null)
		{
			float damage;
			return id != null && m_targetDamage.TryGetValue(id, out damage) ? damage : Damage;
		}
	}
}
