/*
 * Implements a named-state machine in which each State reports, after enter or update, whether to
 * stay, move to its Success or Failure state, or stop. Statemachine holds the states by name,
 * exits the current one before entering the next, and keeps following results until a state
 * returns EContinue, so one call can pass through several states. Data from a state's UpdateData
 * is handed to the next state's enter. The current state's name and its own data can be saved as a
 * comma-separated string and restored, with the static EnterState telling states whether they are
 * being entered from a load.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Engine
{


    public class State
    {
        private GameObject m_owner;
        /// <summary>
        /// These are the names of the states to enter on ESuccess and EFailure, looked up in the
        /// machine's dictionary.
        /// </summary>
        private string m_success;
        private string m_failure;

        public State(string success, string failure)
        {
            m_success = success;
            m_failure = failure;
        }

        /// <summary>
        /// The default EContinue keeps the machine in this state; override it to move straight on
        /// after entry.
        /// </summary>
        public virtual EResult enter(object data)
        {
            return EResult.EContinue;
        }

        public virtual EResult update(float time)
        {
            return EResult.EContinue;
        }

        public virtual void exit(Statemachine.EExitState exitState)
        {
        }

        /// <summary>
        /// The returned text is appended after a comma by Statemachine.serialize, and null leaves
        /// that field empty.
        /// </summary>
        public virtual string serialize()
        {
            return null;
        }

        public virtual void deserialize(string[] data)
        {
        }

        public virtual void click()
        {
        }

        public virtual string Success { get { return m_success; } }
        public virtual string Failure { get { return m_failure; } }
        /// <summary>
        /// This data is passed to the next state's enter when update returns anything other than
        /// EContinue.
        /// </summary>
        public virtual object UpdateData { get { return null; } }

        public GameObject Owner { get { return m_owner; } set { m_owner = value; } }

        //! Allowable state enumeration.
        public enum EResult
        {
            ESuccess,
            EFailure,
            EContinue,
            EExit
        }
    }

    public class Statemachine
    {
        public settings.StateMachineTemplate Template;
        private Dictionary<string, State> m_states;

        private GameObject m_owner;
        private string m_currentState;
        private string m_tag;
        private long m_time;

        public Statemachine(GameObject owner, string tag)
        {
            m_owner = owner;
            m_states = new Dictionary<string, State>(32);
            m_tag = tag;
            m_time = 0;
        }

        /// <summary>
        /// This is static, so all machines share it; deserialize sets it to EFromLoad while the
        /// loaded state is entered.
        /// </summary>
        public static EEnterState EnterState = EEnterState.EFromState;

        public void addState(string name, State state)
        {
            if (m_states.ContainsKey(name)) {
                Logger.Crash("duplicate name " + name + " in " + m_tag);
            }
            // Owner is set here, so a state sees its owner only after being added.
            state.Owner = m_owner;
            m_states[name] = state;
        }
        //! Initialize to a state without data.
        public State.EResult init(string name)
        {
            return setState(name);
        }
        //! Initialize to a state with data.
        public State.EResult init(string name, object data)
        {
            return setState(name, data);
        }

        public GameObject Owner { get { return m_owner; } }
        public string CurrentState { get { return m_currentState; } }

        public long Time { get { return m_time; } }

        public string serialize()
        {
            // The format is the state name, a comma and the state's own data, such as "Idle,5";
            // with no current state the result is null.
            string ret = m_currentState;
            if (m_currentState != null) {
                ret += ",";
                ret += m_states[m_currentState].serialize();
            }
            return ret;
        }

        public void deserialize(string str)
        {
            if (str != null)
            {
                EnterState = EEnterState.EFromLoad;
                // For example, "Idle,5,a" yields state "Idle" with data ["5", "a"], and "Idle"
                // alone passes null data. A name not in the dictionary is replaced by
                // Template.InitState, which must then be set.
                var data = str.Split(',');
                int size = data.Length;
                var state = data[0];
                if (!m_states.ContainsKey(state)) {
                    state = Template.InitState;
                }
                string[] ary = null;
                if (size > 1) {
                    ary = new string[size - 1];
                    for (int i = 0; i < size - 1; i++) {
                        ary[i] = data[i + 1];
                    }
                }
                // Data is restored before init enters the state, so enter can already use it.
                m_states[state].deserialize(ary);
                init(state);
            }
            // This is reset whether or not anything was loaded.
            EnterState = EEnterState.EFromState;
        }
        //! Allowable states to enter on Statemachine entry.
        public enum EEnterState
        {
            //! Entering from the state of a loaded game world.
            EFromLoad,
            //! Entering from another state.
            EFromState
        }

        public enum EExitState
        {
            EFromDispose,
            EFromState
        }
        public void updateWithResult(State.EResult result, object data)
        {
            handleResult(result, data);
        }

        public void dispose()
        {
            if (m_currentState != null) {
                // Exiting with EFromDispose lets the state tell disposal apart from a normal
                // transition; afterwards update only logs.
                m_states[m_currentState].exit(global::Engine.Statemachine.EExitState.EFromDispose);
                m_currentState = null;
            }
            m_states.Clear();
            m_states = null;
            m_owner = null;
        }

        public virtual State.EResult update(float time)
        {
            if (m_states == null) {
                Logger.Crash("setting state " + m_currentState + " on disposed statemachine " + m_tag);
                return State.EResult.EContinue;
            }
            if (m_currentState == null || !m_states.ContainsKey(m_currentState)) {
                Logger.Crash("no state called " + m_currentState + " in statemachine " + m_tag);
                return State.EResult.EContinue;
            }
            // Exceptions from state code are logged and reported as EContinue, so the caller keeps
            // running.
            try {
                var state = m_states[m_currentState];
                if (state == null) {
                    Logger.Crash("null state " + m_currentState + " in statemachine " + m_tag);
                    return State.EResult.EContinue;
                }
                var result = state.update(time);
                return handleResult(result, state.UpdateData);
            } catch (Exception e) {
                Logger.Crash("exception in statemachine update tag=" + m_tag + " current=" + m_currentState + " states:" + m_states);
                Logger.Exception(e);
                return Engine.State.EResult.EContinue;
            }
        }

        public void click() {
            if (m_currentState != null) {
                m_states[m_currentState].click();
            }
        }
        //! Enter a state without data.
        public State.EResult setState(string name)
        {
            return setState(name, null);
        }
        //! Enter a state and pass data.
        public State.EResult setState(string name, object data)
        {
            // The old state exits before the new one is entered, and the enter result is then
            // followed with null data.
            if (m_currentState != null) {
                m_states[m_currentState].exit(EExitState.EFromState);
            }
            setCurrentState(name);
            var result = m_states[m_currentState].enter(data);
            var ret = handleResult(result, null);
            return ret;
        }

        private State.EResult handleResult(State.EResult result, object data)
        {
            // The loop follows chained results: if A succeeds into B and B's enter returns
            // ESuccess, the machine goes on to B's Success state in the same call. EExit returns
            // right after the current state exits, leaving CurrentState naming that exited state.
            while (result != State.EResult.EContinue) {
                if (m_currentState != null) {
                    m_states[m_currentState].exit(Statemachine.EExitState.EFromState);
                }
                switch (result) {
                    case State.EResult.ESuccess:
                        m_currentState = m_states[m_currentState].Success;
                        break;
                    case State.EResult.EFailure:
                        m_currentState = m_states[m_currentState].Failure;
                        break;
                    case State.EResult.EExit:
                        return State.EResult.EExit;
                }
                if (m_currentState == null || !m_states.ContainsKey(m_currentState)) {
                    Logger.Crash("state " + m_currentState + " not found in " + m_tag);
                }
                result = m_states[m_currentState].enter(data);
                // After the first chained enter, later enters are reported as coming from a state
                // even during a load.
                EnterState = global::Engine.Statemachine.EEnterState.EFromState;
            }
            return result;
        }


        //! Update the machine's view of the current state variable.
        private void setCurrentState(string name)
        {
            if (m_states == null) {
                Logger.Crash("setting state " + name + " on disposed statemachine " + m_tag);
            } else if (name == null || !m_states.ContainsKey(name)) {
                Logger.Crash("state " + name + " not found in " + m_tag);
            }

            m_currentState = name;
        }
    }
}
