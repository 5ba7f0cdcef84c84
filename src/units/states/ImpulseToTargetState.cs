using UnityEngine;
using Engine;

namespace units.states
{
	/// <summary>
	/// Drives straight at the target until it is in weapon range (success); losing the target or
	/// the line to it fails back to turning.
	/// </summary>
	public class ImpulseToTargetState : AIState
	{
		public ImpulseToTargetState(string success, string failure)
			: base(success, failure)
		{
		}

		public override EResult update(float time)
		{
			UnitAI ai = ownerAI();
			ObjectManager.Store store = ownerStore();
			ObjectManager.Store target = targetStore(ai);
			if (store == null || target == null || !hasLOS(store, target, ai.Target))
			{
				return EResult.EFailure;
			}
			Vector3 dest = store.position;
			if (inRange(ai, store, target, ref dest))
			{
				return EResult.ESuccess;
			}
			moveTo(store, ai, dest);
			return EResult.EContinue;
		}
	}
}
