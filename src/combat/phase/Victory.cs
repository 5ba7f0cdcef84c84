namespace combat.phase
{
	// The closing scene of a tutorial battle: the victory cinematic runs (listeners of
	// OnVictoryScene play it), then the battle ends through the given phase or, with none, through
	// a plain Complete.
	public class Victory : Phase
	{
		public const float SECONDS = 2.0f;

		private Phase m_next;
		private float m_elapsed = 0.0f;

		public Victory(Phase next)
		{
			m_next = next;
		}

		public override void init()
		{
			CombatState.PhaseState = CombatState.EPhaseState.Frozen;
			if (CombatDispatcher.instance.OnVictoryScene != null)
			{
				CombatDispatcher.instance.OnVictoryScene();
			}
		}

		public override void update(float time, CombatInstance combat)
		{
			m_elapsed += time;
			if (m_elapsed >= SECONDS)
			{
				combat.setPhase(m_next ?? new Complete(CombatComplete.Win, false));
			}
		}
	}
}
