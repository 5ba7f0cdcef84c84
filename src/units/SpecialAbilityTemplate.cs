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
		}
	}
}
