/*
 * Init builds one CritTemplate per crits entry, with its tiers in config order, and keeps them in
 * a private dictionary read through getTemplate. The random method supplies the roll that callers
 * compare against each tier's Percent.
 */
using System.Collections.Generic;

namespace settings
{
	// Critical hits from config["crits"]: per id a list of tiers {Percent (0-100), Multiplier}.
	public class CritTemplate : SettingsReader
	{
		public class Crit
		{
			public float Percent;
			public float Multiplier;
		}

		public List<Crit> Crits = new List<Crit>();

		private static Dictionary<string, CritTemplate> s_templates = new Dictionary<string, CritTemplate>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "crits");
			// Reassigned on each call, so templates from an earlier config vanish.
			s_templates = new Dictionary<string, CritTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				CritTemplate t = new CritTemplate();
				// Unlike the other fields, Crits is indexed directly. An entry without it throws
				// KeyNotFoundException, and a value that is not a list throws
				// InvalidCastException.
				foreach (object o in (List<object>)((Dictionary<string, object>)entry.Value)["Crits"])
				{
					Dictionary<string, object> data = (Dictionary<string, object>)o;
					Crit c = new Crit();
					c.Percent = getPossibleFloat(data, "Percent");
					c.Multiplier = getPossibleFloat(data, "Multiplier");
					t.Crits.Add(c);
				}
				s_templates[entry.Key] = t;
			}
		}

		public static CritTemplate getTemplate(string id)
		{
			CritTemplate t;
			// The id is checked for null first because Dictionary.TryGetValue throws
			// ArgumentNullException on a null key.
			return id != null && s_templates.TryGetValue(id, out t) ? t : null;
		}

		// A roll to compare with a tier's Percent: 0 (inclusive) to 100 (exclusive).
		public static float random()
		{
			return UnityEngine.Random.Range(0f, 100f);
		}
	}
}
