using System.Collections.Generic;

namespace settings
{
	// Named loadouts from config["loadouts"], keyed by id: the component ids of each slot. The
	// resolved component templates are cached; ClearCache drops them (low memory), and they are
	// resolved again from Templates when needed.
	public class LoadoutTemplate : SettingsReader
	{
		public static Dictionary<string, LoadoutTemplate> Templates = new Dictionary<string, LoadoutTemplate>();

		public string Id;
		public string Mech;
		public string[] Components;

		private static Dictionary<string, List<ComponentTemplate>> s_cache = new Dictionary<string, List<ComponentTemplate>>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "loadouts");
			Templates = new Dictionary<string, LoadoutTemplate>(section.Count);
			ClearCache();
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				LoadoutTemplate t = new LoadoutTemplate();
				t.Id = entry.Key;
				t.Mech = getPossibleString(data, "Mech");
				t.Components = getPossibleStringArray(data, "Components") ?? new string[0];
				Templates[entry.Key] = t;
				resolve(t);
			}
		}

		public static void ClearCache()
		{
			s_cache.Clear();
		}

		private static List<ComponentTemplate> resolve(LoadoutTemplate t)
		{
			List<ComponentTemplate> list;
			if (!s_cache.TryGetValue(t.Id, out list))
			{
				list = new List<ComponentTemplate>();
				foreach (string id in t.Components)
				{
					ComponentTemplate c = ComponentTemplate.getComponentTemplate(id);
					if (c != null) list.Add(c);
				}
				s_cache[t.Id] = list;
			}
			return list;
		}
	}
}
