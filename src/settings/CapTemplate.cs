/*
 * Init reads each caps entry into a CapTemplate held in the static Templates dictionary under its
 * config key.
 */
using System.Collections.Generic;

namespace settings
{
	// Resource caps by command rank; config["caps"], keyed by id.
	public class CapTemplate : SettingsReader
	{
		public static Dictionary<string, CapTemplate> Templates;

		public string Id;
		public int[] Caps;
		public int BattleXP;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "caps");
			// Templates is null until the first call, and each later call swaps in a fresh
			// dictionary.
			Templates = new Dictionary<string, CapTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				CapTemplate t = new CapTemplate();
				t.Id = entry.Key;
				// The array's length comes from the config alone, and nothing here checks it.
				t.Caps = getPossibleIntArray(data, "Caps");
				t.BattleXP = getPossibleInt(data, "BattleXP");
				Templates[entry.Key] = t;
			}
		}
	}
}
