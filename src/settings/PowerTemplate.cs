using System.Collections.Generic;

namespace settings
{
	// Support powers from config["powers"], keyed by id: build and research costs and times, and
	// the power's own section (MagneticRift, DecoyRig) when it has one.
	public class PowerTemplate : SettingsReader
	{
		public static Dictionary<string, PowerTemplate> PowerTemplates = new Dictionary<string, PowerTemplate>();

		public string Id;
		public string Name;
		public string Icon;
		public bool DevOnly;
		public int RequiredCommandRank;
		public long BuildTime;
		public long UpgradeTime;
		public float ActiveTime;
		public Dictionary<string, object> MagneticRift;
		public Dictionary<string, object> DecoyRig;

		private int[] m_cost;
		private int[] m_powerCost;

		public static void InitTemplates(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "powers");
			PowerTemplates = new Dictionary<string, PowerTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				PowerTemplate t = new PowerTemplate();
				t.Id = entry.Key;
				t.Name = getPossibleString(data, "Name");
				t.Icon = getPossibleString(data, "Icon");
				t.DevOnly = getPossibleBool(data, "DevOnly");
				t.RequiredCommandRank = getPossibleInt(data, "RequiredCommandRank");
				t.BuildTime = getPossibleInt(data, "BuildTime");
				t.UpgradeTime = getPossibleInt(data, "UpgradeTime");
				t.ActiveTime = getPossibleFloat(data, "ActiveTime");
				t.MagneticRift = getDict(data, "MagneticRift");
				t.DecoyRig = getDict(data, "DecoyRig");
				t.m_cost = getPossibleResources(data, "Cost");
				t.m_powerCost = getPossibleResources(data, "PowerCost");
				PowerTemplates[entry.Key] = t;
			}
		}

		// Research (upgrade) cost per resource; a copy.
		public int[] Cost()
		{
			return (int[])m_cost.Clone();
		}

		// Cost per resource of building one charge; a copy.
		public int[] PowerCost()
		{
			return (int[])m_powerCost.Clone();
		}
	}
}
