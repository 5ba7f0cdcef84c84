using System.Collections.Generic;
using UnityEngine;

namespace units.states
{
	/// <summary>
	/// Event hub between unit state machines and the modules on their objects. Fields are public
	/// delegates that callers invoke after a null check; handlers filter on the object id.
	/// </summary>
	public class StateDispatcher
	{
		public delegate void OnEvent(int id, string data);
		public delegate void OnObjectEvent(int id, object data);
		public delegate void OnRefEvent(int id, ref object data);
		public delegate void OnSyncEvent(int id, float damage, float next);
		public delegate void OnAnimation(int id, MechAnimController.EMode mode, bool set, bool time, float seconds);
		public delegate void OnBeamEvent(int id, int source, object data);
		public delegate void OnBeamList(int id, List<int> beams);

		public static StateDispatcher instance = new StateDispatcher();

		public OnEvent OnStateEvent;
		public OnEvent OnBuilt;
		public OnObjectEvent OnUpgraded;
		public OnObjectEvent OnMatureAmount;
		public OnObjectEvent OnBeamInAngle;
		public OnRefEvent OnGetSync;
		public OnRefEvent OnCollidingWithStatic;
		public OnRefEvent OnGetSupportQueue;
		public OnSyncEvent OnSync;
		public OnAnimation OnSetAnimation;
		public OnBeamEvent OnBeamEnable;
		public OnBeamList OnGetBeams;

		public static void setAnimation(int id, MechAnimController.EMode mode, bool set, bool time = false, float seconds = -1.0f)
		{
			if (instance.OnSetAnimation != null)
			{
				instance.OnSetAnimation(id, mode, set, time, seconds);
			}
		}

		public static void stateEvent(int id, string data)
		{
			if (instance.OnStateEvent != null)
			{
				instance.OnStateEvent(id, data);
			}
		}

		/// <summary>
		/// A home structure is building while its state machine sits in a "build..." state.
		/// </summary>
		public static bool isBuilding(int id)
		{
			return inState(id, "build");
		}

		public static bool isUpgrading(int id)
		{
			return inState(id, "upgrad");
		}

		private static bool inState(int id, string prefix)
		{
			Engine.Statemachine machine = StateMachineAI.getStateMachine(id);
			return machine != null && machine.CurrentState != null &&
				machine.CurrentState.ToLowerInvariant().StartsWith(prefix);
		}
	}
}
