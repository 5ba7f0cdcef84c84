/*
 * Builds the static armor table from the config's "armor" section: one template per entry, holding
 * its multiplier and type string, keyed by the entry's key; each Init replaces Templates.
 */
using System.Collections.Generic;

namespace settings
{
	// Armor classes: the damage multiplier taken from each weapon type; config["armor"], keyed by id.
	public class ArmorTemplate : SettingsReader
	{
		public static Dictionary<string, ArmorTemplate> Templates;

		public string Id;
		public float Multiplier;
		public string Type;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "armor");
			Templates = new Dictionary<string, ArmorTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				// A value that is not a dictionary throws InvalidCastException here, leaving
				// Templates only partly filled.
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				ArmorTemplate t = new ArmorTemplate();
				t.Id = entry.Key;
				t.Multiplier = getPossibleFloat(data, "Multiplier");
				t.Type = getPossibleString(data, "Type");
				Templates[entry.Key] = t;
			}
		}
	}
}
