namespace units.states
{
	/// <summary>
	/// Does nothing until the machine is moved on from outside.
	/// </summary>
	public class IdleState : Engine.State
	{
		public IdleState()
			: base(null, null)
		{
		}
	}
}
