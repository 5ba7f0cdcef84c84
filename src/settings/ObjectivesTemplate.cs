/*
 * Init builds a new Templates dictionary from the objectives section, with one entry per key and
 * the key stored as Id; getSection throws if the section is missing or is not a dictionary.
 */
using System.Collections.Generic;

namespace settings
{
	// Objectives: the localized text and the reward; config["objectives"], keyed by id.
	public class ObjectivesTemplate : SettingsReader
	{
		/// <summary>
		/// Null until Init runs; each Init call replaces the whole dictionary.
		/// </summary>
		public static Dictionary<string, ObjectivesTemplate> Templates;

		public string Id;
		public string Locale;
		public int[] Reward;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "objectives");
			Templates = new Dictionary<string, ObjectivesTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				ObjectivesTemplate t = new ObjectivesTemplate();
				t.Id = entry.Key;
				t.Locale = getPossibleString(data, "Locale");
				// Always three ints; a missing Reward gives zeros, never null.
				t.Reward = getPossibleResources(data, "Reward");
				Templates[entry.Key] = t;
			}
		}
	}
}
