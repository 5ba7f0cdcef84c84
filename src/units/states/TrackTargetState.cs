using UnityEngine;
using Engine;

namespace units.states
{
	/// <summary>
	/// Keeps facing a target in range while the upper body fires: success when the target is
	/// gone (wait for the next), failure when it has moved out of range (turn and close in again).
	/// </summary>
	public class TrackTargetState : AIState
	{
		public TrackTargetState(string success, string failure)
			: base(success, failure)
		{
		}

		public override EResult update(float time)
		{
			UnitAI ai = ownerAI();
			ObjectManager.Store store = ownerStore();
			ObjectManager.Store target = targetStore(ai);
			if (store == null || target == null)
			{
				return EResult.ESuccess;
			}
			Vector3 dest = store.position;
			if (!inRange(ai, store, target, ref dest))
			{
				return EResult.EFailure;
			}
			faceTarget(store);
			return EResult.EContinue;
		}
	}
}
