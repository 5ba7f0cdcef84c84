namespace combat.phase
{
	// One stage of a battle (start, fight, end screens); CombatInstance runs the current one each
	// frame and disposes it when it sets the next.
	public class Phase
	{
		public virtual void init()
		{
		}

		public virtual void update(float time, CombatInstance combat)
		{
		}

		public virtual void dispose()
		{
		}
	}
}
