/*
 * Start builds the machine once the SetTemplateName message has given the template name: the
 * subclass's getStateMachineName picks the machine template, every state template becomes a state
 * object found by reflection, and a missing initial or destroyed state is filled with IdleState.
 * The machine then goes into a static map by instance id, which getStateMachine reads, and Update
 * steps it by frame time until OnDestroy removes and disposes it.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;

namespace units
{
	/// <summary>
	/// A structure's state machine, named by its object template (the home or away machine of the
	/// subclass) and started in the initial state of that machine's template. The machine runs in
	/// this component's Update; StateDispatcher asks it which state a structure is in. A machine
	/// given a SavedState (a world blob's "state", as Statemachine.serialize wrote it) starts there.
	/// </summary>
	public class StateMachineAI : MonoBehaviour
	{
		/// <summary>
		/// Live machines keyed by GameObject instance id; getStateMachine gives null for an object
		/// whose Start has not built one or that is destroyed.
		/// </summary>
		private static Dictionary<int, Statemachine> s_machines = new Dictionary<int, Statemachine>();

		private string m_templateName;
		private Statemachine m_stateMachine;
		private int m_id;

		public string SavedState;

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
			// The base version returns null, so a plain StateMachineAI crashes here and only a
			// subclass that overrides it gets a machine.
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
			foreach (KeyValuePair<string, StateMachineTemplate.StateTemplate> state in machineTemplate.States)
			{
				m_stateMachine.addState(state.Key, createState(state.Value));
			}
			// An initial state with no template entry of its own gets an IdleState under that
			// name.
			if (!machineTemplate.States.ContainsKey(machineTemplate.InitState))
			{
				m_stateMachine.addState(machineTemplate.InitState, new states.IdleState());
			}
			// The destroyed state is added the same way unless it is the initial state or already
			// defined.
			if (machineTemplate.InitState != "destroyed" && !machineTemplate.States.ContainsKey("destroyed"))
			{
				m_stateMachine.addState("destroyed", new states.IdleState());
			}
			s_machines[m_id] = m_stateMachine;
			if (SavedState != null)
			{
				m_stateMachine.deserialize(SavedState);
			}
			else
			{
				m_stateMachine.init(machineTemplate.InitState);
			}
		}

		private static State createState(StateMachineTemplate.StateTemplate template)
		{
			// The structure namespace is tried first, so Class "IdleState" resolves to
			// units.states.IdleState unless units.states.structure has a class of that name.
			System.Type type = System.Type.GetType("units.states.structure." + template.Class) ?? System.Type.GetType("units.states." + template.Class);
			if (type == null)
			{
				throw new System.ArgumentException("no state class " + template.Class);
			}
			// Classes with a (string, string) constructor receive the template's Success and
			// Failure names; any other is built with no arguments.
			if (type.GetConstructor(new System.Type[] { typeof(string), typeof(string) }) != null)
			{
				return (State)System.Activator.CreateInstance(type, template.Success, template.Failure);
			}
			return (State)System.Activator.CreateInstance(type);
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
