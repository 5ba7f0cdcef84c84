/*
 * Init reads the regions section into a new Templates dictionary, one Regions per key with the key
 * copied into Id; a missing or non-dictionary section throws from getSection before Templates is
 * replaced.
 */
using System.Collections.Generic;

namespace settings
{
	// Regions of the world map; config["regions"], keyed by id.
	public class Regions : SettingsReader
	{
		public static Dictionary<string, Regions> Templates;

		public string Id;
		public string Name;
		public int[] Sectors;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "regions");
			Templates = new Dictionary<string, Regions>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				Regions t = new Regions();
				t.Id = entry.Key;
				t.Name = getPossibleString(data, "Name");
				// Null when Sectors is absent or not a list; string items parse as numbers, and
				// unparsable ones become 0.
				t.Sectors = getPossibleIntArray(data, "Sectors");
				Templates[entry.Key] = t;
			}
		}
	}
}
