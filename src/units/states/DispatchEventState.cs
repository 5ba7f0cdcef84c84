using UnityEngine;

namespace units.states
{
	/// <summary>
	/// Announces a state event for the owner (e.g. a finished formation move) and moves on.
	/// </summary>
	public class DispatchEventState : AIState
	{
		private string m_event;

		public DispatchEventState(string success, string evnt)
			: base(success, success)
		{
			m_event = evnt;
		}

		public override EResult enter(object data)
		{
			StateDispatcher.stateEvent(OwnerId, m_event);
			return EResult.ESuccess;
		}
	}
}
