using System.Collections.Generic;

namespace settings
{
	// Mech components from config["components"], keyed by id. Type is the slot (Weapon, Ability,
	// Frame, Core) or Skin / Custom; an entry with ColorTemplateIDs is a SkinTemplate.
	public class ComponentTemplate : SettingsReader
	{
		public static Dictionary<string, ComponentTemplate> ComponentTemplates = new Dictionary<string, ComponentTemplate>();

		public string Id;
		public string Name;
		public string Type;
		public string Template;
		public int RequiredXP;
		// A weapon component's gun (config["weapons"]).
		public string Weapon;
		// Mech ids that may use this component; null or empty for all.
		public string[] LimitUse;
		// Its configuration entry, which holds the bonuses it gives (units.ComponentUtils).
		public Dictionary<string, object> Data;

		public static void InitComponents(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "components");
			ComponentTemplates = new Dictionary<string, ComponentTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				ComponentTemplate t;
				if (data.ContainsKey("ColorTemplateIDs"))
				{
					SkinTemplate skin = new SkinTemplate();
					skin.ColorTemplateIDs = getPossibleStringArray(data, "ColorTemplateIDs");
					t = skin;
				}
				else
				{
					t = new ComponentTemplate();
				}
				t.Id = entry.Key;
				t.Name = getPossibleString(data, "Name");
				t.Type = getPossibleString(data, "Type");
				t.Template = getPossibleString(data, "Template");
				t.RequiredXP = getPossibleInt(data, "RequiredXP");
				t.Weapon = getPossibleString(data, "Weapon");
				t.LimitUse = getPossibleStringArray(data, "LimitUse");
				t.Data = data;
				ComponentTemplates[entry.Key] = t;
			}
		}

		public static ComponentTemplate getComponentTemplate(string id)
		{
			ComponentTemplate t;
			return id != null && ComponentTemplates.TryGetValue(id, out t) ? t : null;
		}
	}
}
