using Engine;

namespace units.states
{
	/// <summary>
	/// Branches on a clear line to the target: straight in on success, along a path on failure.
	/// </summary>
	public class HasLOSToTargetState : AIState
	{
		public HasLOSToTargetState(string success, string failure)
			: base(success, failure)
		{
		}

		public override EResult enter(object data)
		{
			UnitAI ai = ownerAI();
			ObjectManager.Store store = ownerStore();
			ObjectManager.Store target = targetStore(ai);
			if (store == null || target == null)
			{
				return EResult.EFailure;
			}
			return hasLOS(store, target, ai.Target) ? EResult.ESuccess : EResult.EFailure;
		}
	}
}
