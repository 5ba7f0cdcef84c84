namespace units.states
{
	/// <summary>
	/// Waits until a player unit can be targeted, then succeeds with it as the AI's target.
	/// </summary>
	public class FindPlayerTargetState : AIState
	{
		public FindPlayerTargetState(string success)
			: base(success, success)
		{
		}

		public override EResult update(float time)
		{
			return findPlayerTarget(ownerAI()) ? EResult.ESuccess : EResult.EContinue;
		}
	}
}
