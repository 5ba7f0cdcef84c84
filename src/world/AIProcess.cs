using System.Collections.Generic;
using Engine;

namespace world
{
	// Runs the state machines of the combat's units, one step per battle update. Machines added
	// during a step are first run in the next one; removed ones are skipped at once.
	public class AIProcess
	{
		// The time of the step being run, for code called from the states.
		public static float TimeDelta = 0.0f;

		private List<Statemachine> m_machines = new List<Statemachine>();
		private List<Statemachine> m_running = new List<Statemachine>();

		public void init()
		{
			m_machines.Clear();
			TimeDelta = 0.0f;
		}

		public void deinit()
		{
			m_machines.Clear();
			m_running.Clear();
		}

		public void addStateMachine(Statemachine machine, string initialState)
		{
			m_machines.Add(machine);
			machine.init(initialState);
		}

		public void removeStateMachine(Statemachine machine)
		{
			m_machines.Remove(machine);
		}

		public void update(float time)
		{
			TimeDelta = time;
			m_running.Clear();
			m_running.AddRange(m_machines);
			foreach (Statemachine machine in m_running)
			{
				if (m_machines.Contains(machine))
				{
					machine.update(time);
				}
			}
			m_running.Clear();
		}
	}
}
