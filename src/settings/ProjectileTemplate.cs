using System.Collections.Generic;

namespace settings
{
	// Projectiles from config["projectiles"], keyed by name: the prefab (a global ProjectileTemplate
	// component) and overrides of its size and speed; 0 keeps the prefab's value.
	public class ProjectileTemplate : SettingsReader
	{
		public static Dictionary<string, ProjectileTemplate> Templates = new Dictionary<string, ProjectileTemplate>();

		public string Template;
		public float Width;
		public float Length;
		public float Speed;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "projectiles");
			Templates = new Dictionary<string, ProjectileTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				ProjectileTemplate t = new ProjectileTemplate();
				t.Template = getPossibleString(data, "Template");
				t.Width = getPossibleFloat(data, "Width");
				t.Length = getPossibleFloat(data, "Length");
				t.Speed = getPossibleFloat(data, "Speed");
				Templates[entry.Key] = t;
			}
		}
	}
}
