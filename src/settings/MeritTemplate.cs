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

		// A won battle earns every attack merit once, at the defender's command rank as level:
		// merit gets each reward under the merit's Locale; returns their sum. A loss earns none.
		public static float awardAttackMerit(world.Player attacker, int defenderCommandRank, bool win, Dictionary<string, float> merit)
		{
			float total = 0f;
			if (!win || merit == null) return total;
			foreach (MeritTemplate t in s_templates.Values)
			{
				if (DefenseTemplates.Contains(t)) continue;
				float reward = t.calcReward(defenderCommandRank);
				if (reward <= 0f) continue;
				string key = t.Locale ?? t.Id.ToString();
				float current;
				merit.TryGetValue(key, out current);
				merit[key] = current + reward;
				total += reward;
			}
			return total;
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
