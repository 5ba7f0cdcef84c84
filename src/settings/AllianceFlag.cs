/*
 * Builds the static table of alliance insignia templates from the config's "allianceFlags"
 * section, one per entry and keyed by the entry's key; Templates stays null until Init first runs,
 * and each later Init replaces it.
 */
using System.Collections.Generic;

namespace settings
{
	// Alliance insignias: sprite and unlock rank; config["allianceFlags"], keyed by id.
	public class AllianceFlag : SettingsReader
	{
		public static Dictionary<string, AllianceFlag> Templates;

		public string Id;
		public string Sprite;
		public int RequiredCommandRank;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "allianceFlags");
			Templates = new Dictionary<string, AllianceFlag>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				// An entry whose value is not a dictionary throws InvalidCastException here,
				// leaving Templates only partly filled.
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				AllianceFlag t = new AllianceFlag();
				t.Id = entry.Key;
				t.Sprite = getPossibleString(data, "Sprite");
				t.RequiredCommandRank = getPossibleInt(data, "RequiredCommandRank");
				Templates[entry.Key] = t;
			}
		}
	}
}
