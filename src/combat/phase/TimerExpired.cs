namespace combat.phase
{
	// Time ran out before the base fell: the out-of-time sequence of the tutorial shows while the
	// field is frozen, then the battle ends as a Complete.
	public class TimerExpired : Phase
	{
		private bool m_success;
		private bool m_victory100;
		private bool m_tutorialLoss;
		private float m_elapsed = 0.0f;

		public const float SECONDS = 3.0f;

		public TimerExpired(bool success, bool victory100, bool tutorialLoss)
		{
			m_success = success;
			m_victory100 = victory100;
			m_tutorialLoss = tutorialLoss;
		}

		public override void init()
		{
			CombatState.PhaseState = CombatState.EPhaseState.Frozen;
		}

		public override void update(float time, CombatInstance combat)
		{
			m_elapsed += time;
			if (m_elapsed >= SECONDS && settings.Tutorial.CurrentTutorialExecuter == null)
			{
				combat.setPhase(m_tutorialLoss ? (Phase)new Victory(null) : new Complete(m_success, m_victory100));
			}
		}
	}
}
