using Engine;

namespace units.states
{
	/// <summary>
	/// A beam reflector with a target: tells the beams chained into it that their signal is
	/// valid while the target lasts, and invalid once it is gone (then fails back to the search).
	/// </summary>
	public class SignalSourceState : AIState
	{
		public class SignalSourceInfo
		{
			public bool Valid;
		}

		private units.BeamReflectorAI m_ai;

		public SignalSourceState(string success, string failure, units.BeamReflectorAI ai)
			: base(success, failure)
		{
			m_ai = ai;
		}

		public override EResult enter(object data)
		{
			signal(true);
			return EResult.EContinue;
		}

		public override EResult update(float time)
		{
			ObjectManager.Store store = ownerStore();
			ObjectManager.Store target = targetStore(m_ai);
			if (store == null || target == null || target.invulnerable())
			{
				m_ai.Target = combat.CombatUtils.INVALID_ID;
				return EResult.EFailure;
			}
			return EResult.EContinue;
		}

		public override void exit(Statemachine.EExitState exitState)
		{
			signal(false);
		}

		private void signal(bool valid)
		{
			if (StateDispatcher.instance.OnBeamInAngle == null || m_ai.Beams == null)
			{
				return;
			}
			SignalSourceInfo info = new SignalSourceInfo();
			info.Valid = valid;
			foreach (int id in m_ai.Beams)
			{
				StateDispatcher.instance.OnBeamInAngle(id, info);
			}
		}
	}
}
