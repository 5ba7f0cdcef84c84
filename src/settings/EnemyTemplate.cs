using System.Collections.Generic;

namespace settings
{
	// Enemy units from config["enemies"], keyed by id: unit values, health, weapon and the special
	// deaths (a prefab played in place of the unit, rolled by Percent).
	public class EnemyTemplate : UnitTemplate
	{
		public class Death
		{
			public float Percent;
			public string Template;
			public string Animation;
			public string Bone;
		}

		public static Dictionary<string, EnemyTemplate> Templates = new Dictionary<string, EnemyTemplate>();

		public combat.WeaponTemplate Weapon;
		public int Health;
		// The brain of the enemy's prefab (EnemyAI, EnemyTankAI ...): "AI" names its class.
		public System.Type AI = typeof(EnemyAI);

		private List<Death> m_deaths = new List<Death>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "enemies");
			Templates = new Dictionary<string, EnemyTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				EnemyTemplate t = new EnemyTemplate();
				readUnit(t, entry.Key, data);
				t.Weapon = combat.WeaponTemplate.get(getPossibleString(data, "Weapon"));
				t.Health = getPossibleInt(data, "Health");
				string ai = getPossibleString(data, "AI");
				if (ai != null) t.AI = System.Type.GetType(ai);
				List<object> deaths = data.ContainsKey("Deaths") ? data["Deaths"] as List<object> : null;
				if (deaths != null)
				{
					foreach (object o in deaths)
					{
						Dictionary<string, object> d = (Dictionary<string, object>)o;
						Death death = new Death();
						death.Percent = getPossibleFloat(d, "Percent");
						death.Template = getPossibleString(d, "Template");
						death.Animation = getPossibleString(d, "Animation");
						death.Bone = getPossibleString(d, "Bone");
						t.m_deaths.Add(death);
					}
				}
				Templates[entry.Key] = t;
			}
		}

		// One roll (0-100) over the deaths in order: the first whose running Percent covers it, or
		// null for an ordinary death.
		public Death getSpecialDeath()
		{
			float roll = UnityEngine.Random.Range(0f, 100f);
			float sum = 0f;
			foreach (Death death in m_deaths)
			{
				sum += death.Percent;
				if (roll < sum) return death;
			}
			return null;
		}
	}
}
