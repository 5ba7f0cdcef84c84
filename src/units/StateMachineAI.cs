using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;

namespace units
{
	/// <summary>
	/// A structure's state machine, named by its object template (the home or away machine of the
	/// subclass) and started in the initial state of that machine's template. The machine runs in
	/// this component's Update; StateDispatcher asks it which state a structure is in.
	/// </summary>
	public class StateMachineAI : MonoBehaviour
	{
		private static Dictionary<int, Statemachine> s_machines = new Dictionary<int, Statemachine>();

		private string m_templateName;
		private Statemachine m_stateMachine;
		private int m_id;

		public static Statemachine getStateMachine(int id)
		{
			Statemachine machine;
			s_machines.TryGetValue(id, out machine);
			return machine;
		}

		protected virtual void Start()
		{
			useGUILayout = false;
			m_id = gameObject.GetInstanceID();
			ObjectTemplate template = ObjectTemplate.getTemplate(m_templateName);
			if (template == null)
			{
				Logger.Crash("StateMachineAI without object template " + m_templateName);
				return;
			}
			string name = getStateMachineName(template);
			StateMachineTemplate machineTemplate = null;
			if (name == null || StateMachineTemplate.Templates == null ||
			    !StateMachineTemplate.Templates.TryGetValue(name, out machineTemplate))
			{
				Logger.Crash("no state machine " + name + " for " + m_templateName);
				return;
			}
			m_stateMachine = new Statemachine(gameObject, name);
			m_stateMachine.Template = machineTemplate;
			m_stateMachine.addState(machineTemplate.InitState, new states.IdleState());
			if (machineTemplate.InitState != "destroyed")
			{
				m_stateMachine.addState("destroyed", new states.IdleState());
			}
			s_machines[m_id] = m_stateMachine;
			m_stateMachine.init(machineTemplate.InitState);
		}

		protected virtual void Update()
		{
			if (m_stateMachine != null)
			{
				m_stateMachine.update(Time.deltaTime);
			}
		}

		protected virtual void OnDestroy()
		{
			if (m_stateMachine != null)
			{
				s_machines.Remove(m_id);
				m_stateMachine.dispose();
				m_stateMachine = null;
			}
		}

		protected virtual string getStateMachineName(ObjectTemplate template)
		{
			return null;
		}

		// message passing
		private void SetTemplateName(string templateName)
		{
			m_templateName = templateName;
		}

		public string TemplateName
		{
			get { return m_templateName; }
		}

		public Statemachine StateMachine
		{
			get { return m_stateMachine; }
		}
	}
}
