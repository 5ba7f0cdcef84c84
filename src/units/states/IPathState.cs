/*
 * Contract for a path-following state: its Statemachine, current node index and point array.
 */
using UnityEngine;

namespace units.states
{
	public interface IPathState
	{
		Engine.Statemachine StateMachine {
			get; 
		}

		int CurrentNode {
			get;
			set;
		}

		Vector3[] Points {
			set;
			get;
		}
	}
}
