namespace units.states
{
	/// <summary>
	/// Lets the AI retarget on its own timer until it holds a live target.
	/// </summary>
	public class WaitForTargetState : AIState
	{
		private UnitAI m_ai;

		public WaitForTargetState(string success, UnitAI ai)
			: base(success, success)
		{
			m_ai = ai;
		}

		public override EResult update(float time)
		{
			m_ai.updateTarget(OwnerId, time);
			return targetStore(m_ai) != null ? EResult.ESuccess : EResult.EContinue;
		}
	}
}
