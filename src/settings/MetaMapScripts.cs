/*
 * Init reads each metaMapScripts entry, with its script name and sector number, into a
 * MetaMapScripts held in the static Templates dictionary under its config key.
 */
using System.Collections.Generic;

namespace settings
{
	// Meta map scripts: the script class and its sector; config["metaMapScripts"], keyed by id.
	public class MetaMapScripts : SettingsReader
	{
		/// <summary>
		/// Null until Init runs, so any read before then throws NullReferenceException.
		/// </summary>
		public static Dictionary<string, MetaMapScripts> Templates;

		public string Id;
		public string Script;
		public int Sector;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "metaMapScripts");
			// A fresh dictionary on each call, so a reload keeps no scripts from the earlier
			// config.
			Templates = new Dictionary<string, MetaMapScripts>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				// Each entry must be a dictionary, or the cast throws InvalidCastException.
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				MetaMapScripts t = new MetaMapScripts();
				t.Id = entry.Key;
				t.Script = getPossibleString(data, "Script");
				t.Sector = getPossibleInt(data, "Sector");
				Templates[entry.Key] = t;
			}
		}
	}
}
