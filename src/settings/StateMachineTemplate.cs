using System.Collections.Generic;

namespace settings
{
	// State machines from config["stateMachines"], keyed by name: the state entered first.
	public class StateMachineTemplate : SettingsReader
	{
		public static Dictionary<string, StateMachineTemplate> Templates;

		public string Id;
		public string InitState;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "stateMachines");
			Templates = new Dictionary<string, StateMachineTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				StateMachineTemplate t = new StateMachineTemplate();
				t.Id = entry.Key;
				t.InitState = getPossibleString((Dictionary<string, object>)entry.Value, "InitState");
				Templates[entry.Key] = t;
			}
		}
	}
}
