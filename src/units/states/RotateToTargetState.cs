using Engine;

namespace units.states
{
	/// <summary>
	/// Turns the unit to its target; succeeds once facing it, fails when the target is gone.
	/// </summary>
	public class RotateToTargetState : AIState
	{
		private UnitAI m_ai;

		public RotateToTargetState(string success, string failure, UnitAI ai)
			: base(success, failure)
		{
			m_ai = ai;
		}

		public override EResult update(float time)
		{
			ObjectManager.Store store = ownerStore();
			if (store == null || targetStore(m_ai) == null)
			{
				return EResult.EFailure;
			}
			return faceTarget(store) ? EResult.ESuccess : EResult.EContinue;
		}
	}
}
