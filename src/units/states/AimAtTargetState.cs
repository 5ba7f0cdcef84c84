using Engine;
using combat;
using UnityEngine;

namespace units.states
{
	/// <summary>
	/// A structure's attack: fires at the target while it stays in range, and fails (back to the
	/// search) once it is gone or out of reach.
	/// </summary>
	public class AimAtTargetState : AIState
	{
		private UnitAI m_ai;

		public AimAtTargetState(string success, string failure, UnitAI ai)
			: base(success, failure)
		{
			m_ai = ai;
		}

		public override EResult update(float time)
		{
			ObjectManager.Store store = ownerStore();
			ObjectManager.Store target = targetStore(m_ai);
			Vector3 dest = Vector3.zero;
			if (store == null || target == null || m_ai.Weapon == null)
			{
				return stop();
			}
			// The held target counts as in range (StaticAI.GetRange), so the distance is checked
			// here against the weapon's reach.
			Vector3 delta = target.position - store.position;
			delta.y = 0.0f;
			if (delta.magnitude - store.radius - target.radius > m_ai.TargetAquireRange ||
			    m_ai.validateTarget(store.position, m_ai.Target, store, target, CombatUtils.ValidateType.Existing) == CombatUtils.ValidateResult.Failure)
			{
				return stop();
			}
			m_ai.Weapon.shoot(m_ai.Target);
			m_ai.Weapon.update(time);
			return EResult.EContinue;
		}

		private EResult stop()
		{
			if (m_ai.Weapon != null)
			{
				m_ai.Weapon.stop();
			}
			m_ai.Target = CombatUtils.INVALID_ID;
			return EResult.EFailure;
		}
	}
}
