/*
 * Init rebuilds Templates from the rewards section, one object per key with the key as Id; it
 * throws through getSection if that section is absent.
 */
using System.Collections.Generic;

namespace settings
{
	// Reward definitions: the resources each reward gives; config["rewards"], keyed by id.
	public class Rewards : SettingsReader
	{
		public static Dictionary<string, Rewards> Templates;

		public string Id;
		public int[] Resources;
		public string Item;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "rewards");
			Templates = new Dictionary<string, Rewards>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				Rewards t = new Rewards();
				t.Id = entry.Key;
				// Always length 3; a missing Resources entry yields all zeros.
				t.Resources = getPossibleResources(data, "Resources");
				// Null when Item is absent.
				t.Item = getPossibleString(data, "Item");
				Templates[entry.Key] = t;
			}
		}
	}
}
