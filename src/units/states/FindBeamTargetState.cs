namespace units.states
{
	/// <summary>
	/// A beam reflector's search: the nearest player unit its own weapon can reach.
	/// </summary>
	public class FindBeamTargetState : AIState
	{
		public FindBeamTargetState(string success)
			: base(success, success)
		{
		}

		public override EResult update(float time)
		{
			return findPlayerTarget(ownerAI()) ? EResult.ESuccess : EResult.EContinue;
		}
	}
}
