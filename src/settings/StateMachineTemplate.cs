using System.Collections.Generic;

namespace settings
{
	// State machines from config["stateMachines"], keyed by name: the state entered first, and the
	// states a machine holds by name ({"Class", "Success", "Failure"}: a state class of
	// units.states.structure or units.states, and the states it moves on to).
	public class StateMachineTemplate : SettingsReader
	{
		public class StateTemplate
		{
			public string Class;
			public string Success;
			public string Failure;
		}

		public static Dictionary<string, StateMachineTemplate> Templates;

		public string Id;
		public string InitState;
		public Dictionary<string, StateTemplate> States = new Dictionary<string, StateTemplate>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "stateMachines");
			Templates = new Dictionary<string, StateMachineTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				StateMachineTemplate t = new StateMachineTemplate();
				t.Id = entry.Key;
				t.InitState = getPossibleString(data, "InitState");
				Dictionary<string, object> states = data.ContainsKey("States") ? data["States"] as Dictionary<string, object> : null;
				if (states != null)
				{
					foreach (KeyValuePair<string, object> state in states)
					{
						Dictionary<string, object> s = (Dictionary<string, object>)state.Value;
						t.States[state.Key] = new StateTemplate { Class = getPossibleString(s, "Class"), Success = getPossibleString(s, "Success"), Failure = getPossibleString(s, "Failure") };
					}
				}
				Templates[entry.Key] = t;
			}
		}
	}
}
