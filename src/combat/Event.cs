namespace combat
{
	// One thing that happens in a battle (damage, an impulse, an effect), queued by the AI and
	// abilities and carried out by the EventQueue at the start of the next battle step.
	public class Event
	{
		public virtual void execute()
		{
		}
	}
}
