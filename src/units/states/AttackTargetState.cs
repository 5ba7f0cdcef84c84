using UnityEngine;
using Engine;
using combat;

namespace units.states
{
	/// <summary>
	/// A mobile unit's attack: closes in until the target is in weapon range, then stands and
	/// fires, following its movement behaviour. Fails when the target is gone or invalid.
	/// </summary>
	public class AttackTargetState : AIState
	{
		private UnitAI m_ai;

		public AttackTargetState(string success, string failure, UnitAI ai)
			: base(success, failure)
		{
			m_ai = ai;
		}

		public override EResult enter(object data)
		{
			Vector3 pos = Owner.transform.position;
			m_ai.startBehavior(pos);
			return EResult.EContinue;
		}

		public override EResult update(float time)
		{
			m_ai.updateTarget(OwnerId, time);
			ObjectManager.Store store = ownerStore();
			ObjectManager.Store target = targetStore(m_ai);
			if (store == null || target == null || m_ai.Weapon == null ||
			    m_ai.validateTarget(store.position, m_ai.Target, store, target, CombatUtils.ValidateType.Existing) == CombatUtils.ValidateResult.Failure)
			{
				if (m_ai.Weapon != null)
				{
					m_ai.Weapon.stop();
				}
				return EResult.EFailure;
			}
			Vector3 dest = store.position;
			if (inRange(m_ai, store, target, ref dest))
			{
				m_ai.Weapon.shoot(m_ai.Target);
				if (m_ai.Behavior != null)
				{
					m_ai.updateBehavior(time, store, target);
				}
				else
				{
					faceTarget(store);
				}
			}
			else
			{
				m_ai.Weapon.stop();
				moveTo(store, m_ai, dest);
			}
			m_ai.Weapon.update(time);
			return EResult.EContinue;
		}

		public override void exit(Statemachine.EExitState exitState)
		{
			m_ai.Behavior = null;
		}
	}
}
