using System.Collections.Generic;

namespace settings
{
	// Merits from config["merits"], keyed by numeric id: attack merits and, with Defense set,
	// defense rewards (DefenseTemplates). Reward grows by LevelBonus per level above 1.
	public class MeritTemplate : SettingsReader
	{
		public static List<MeritTemplate> DefenseTemplates = new List<MeritTemplate>();

		public int Id;
		public string Locale;
		public string Desc;
		public float Reward;

		private float m_levelBonus;
		private static Dictionary<int, MeritTemplate> s_templates = new Dictionary<int, MeritTemplate>();
		private static bool s_inCombat;
		private static int s_combats;
		private static int s_wins;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "merits");
			s_templates = new Dictionary<int, MeritTemplate>(section.Count);
			DefenseTemplates = new List<MeritTemplate>();
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				MeritTemplate t = new MeritTemplate();
				t.Id = int.Parse(entry.Key);
				t.Locale = getPossibleString(data, "Locale");
				t.Desc = getPossibleString(data, "Desc");
				t.Reward = getPossibleFloat(data, "Reward");
				t.m_levelBonus = getPossibleFloat(data, "LevelBonus");
				s_templates[t.Id] = t;
				if (getPossibleBool(data, "Defense")) DefenseTemplates.Add(t);
			}
		}

		public static MeritTemplate getDefenseTemplate(int id)
		{
			MeritTemplate t;
			return s_templates.TryGetValue(id, out t) && DefenseTemplates.Contains(t) ? t : null;
		}

		// Reward for one count at this level (1 = base): e.g. Reward 10, LevelBonus 0.5, level 3 gives 20.
		public float calcReward(int level)
		{
			return Reward * (1f + m_levelBonus * (level < 1 ? 0 : level - 1));
		}

		// A battle starts: counted once until combatComplete.
		public static void InitForCombat()
		{
			s_inCombat = true;
		}

		public static void combatComplete(bool success)
		{
			if (!s_inCombat) return;
			s_inCombat = false;
			s_combats++;
			if (success) s_wins++;
		}
	}
}
