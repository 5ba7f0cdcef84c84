/*
 * State machine AI that takes its machine name from the template's AwayStateMachine and switches
 * to the "destroyed" state when killed.
 */
using Engine;

using UnityEngine;

namespace units
{
    public class AwayStateMachineAI : StateMachineAI
    {
        protected override string getStateMachineName(settings.ObjectTemplate template)
        {
            return template.AwayStateMachine;
        }

        public virtual void Killed()
        {
            StateMachine.setState("destroyed");
        }
    }
}
