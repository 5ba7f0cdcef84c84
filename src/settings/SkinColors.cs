using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// Skin colour sets from config["skinColors"], keyed by id; an Alliance set is painted in the
	// player's alliance colours.
	public class SkinColors : SettingsReader
	{
		public class Template
		{
			public string Id;
			public Color Primary;
			public Color Secondary;
			public bool Alliance;

			public bool isAlliance()
			{
				return Alliance;
			}
		}

		public static Dictionary<string, Template> Templates = new Dictionary<string, Template>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "skinColors");
			Templates = new Dictionary<string, Template>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				Template t = new Template();
				t.Id = entry.Key;
				t.Primary = getPossibleColor(data, "Primary");
				t.Secondary = getPossibleColor(data, "Secondary");
				t.Alliance = getPossibleBool(data, "Alliance");
				Templates[entry.Key] = t;
			}
		}

		// The colour set a mech wears from a skin's choices: the first one known, passing over
		// alliance sets when the session doesn't allow alliance skins; null if none.
		public static Template Get(string[] ids, world.Mech mech)
		{
			if (ids == null) return null;
			foreach (string id in ids)
			{
				Template t;
				if (id != null && Templates.TryGetValue(id, out t) && (!t.Alliance || ClientSettings.ALLOW_ALLIANCE_SKINS)) return t;
			}
			return null;
		}
	}
}
