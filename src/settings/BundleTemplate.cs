/*
 * Init copies each bundles entry's prefab name and item id array into a BundleTemplate and appends
 * it to the static Templates list, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace settings
{
	// Shop bundles from config["bundles"], keyed by id: the prefab shown and the template ids held.
	public class BundleTemplate : SettingsReader
	{
		public static List<BundleTemplate> Templates = new List<BundleTemplate>();

		public string Id;
		public string Prefab;
		public string[] Items;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "bundles");
			// Replaced on each call, so a reload drops old bundles instead of adding to them.
			// Finding a bundle by id means scanning the list.
			Templates = new List<BundleTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				BundleTemplate t = new BundleTemplate();
				t.Id = entry.Key;
				t.Prefab = getPossibleString(data, "Prefab");
				t.Items = getPossibleStringArray(data, "Items");
				Templates.Add(t);
			}
		}
	}
}
