/*
 * InitBoosts reads each entry of the boosts section into a BoostTemplate and stores it in the
 * static Templates dictionary under its config key, so lookups by boost id go straight to the
 * dictionary.
 */
using System.Collections.Generic;

namespace settings
{
	// Boosts: the multiplier and how long it lasts; config["boosts"], keyed by id.
	public class BoostTemplate : SettingsReader
	{
		/// <summary>
		/// Null until InitBoosts first runs, so any read before then throws NullReferenceException.
		/// </summary>
		public static Dictionary<string, BoostTemplate> Templates;

		public string Id;
		public string Type;
		public float Multiplier;
		public int Duration;

		public static void InitBoosts(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "boosts");
			// Each call builds a new dictionary, so boosts from an earlier config do not survive a
			// reload.
			Templates = new Dictionary<string, BoostTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				BoostTemplate t = new BoostTemplate();
				t.Id = entry.Key;
				t.Type = getPossibleString(data, "Type");
				t.Multiplier = getPossibleFloat(data, "Multiplier");
				t.Duration = getPossibleInt(data, "Duration");
				Templates[entry.Key] = t;
			}
		}
	}
}
