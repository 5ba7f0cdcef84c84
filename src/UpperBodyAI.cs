/*
 * A second state machine per unit, run by CombatInstance.AIProcess, loops between findTarget and
 * attackTarget; AimState sends both its success and its failure back to findTarget, so a lost
 * target starts the search again. AimState reads the shared UnitAI for the owner id, target id and
 * weapon, turns the source transform through aim, and fires only once it is aligned. Activate
 * registers or removes the machine only on a real change, and dispose deactivates before it
 * disposes the machine.
 */
using UnityEngine;
using combat;
using Engine;

/// <summary>
/// The gun half of a unit that moves with its lower half: a second state machine that finds a
/// player target for the unit's weapon, turns the turret bone to it and fires, running only while
/// activated.
/// </summary>
public class UpperBodyAI
{
	protected GameObject m_owner;
	protected UnitAI m_ai;
	protected Statemachine m_stateMachine;
	private bool m_active;

	public UpperBodyAI(GameObject owner, UnitAI ai)
	{
		m_owner = owner;
		m_ai = ai;
		m_stateMachine = new Statemachine(owner, GetType().ToString());
		m_stateMachine.addState("findTarget", new units.states.FindPlayerTargetState("attackTarget"));
		m_stateMachine.addState("attackTarget", new AimState("findTarget", "findTarget", this));
		// With no AIProcess this does nothing and m_active stays false, so a later Activate(true)
		// can still register the machine.
		Activate(true);
	}

	public virtual void Activate(bool active)
	{
		if (active == m_active || CombatInstance.AIProcess == null)
		{
			return;
		}
		m_active = active;
		if (active)
		{
			CombatInstance.AIProcess.addStateMachine(m_stateMachine, "findTarget");
		}
		else
		{
			if (m_ai.Weapon != null)
			{
				m_ai.Weapon.stop();
			}
			CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
		}
	}

	public virtual void dispose()
	{
		// This runs first, while m_ai is still set, so the weapon stops and the machine leaves
		// AIProcess before it is disposed.
		Activate(false);
		m_stateMachine.dispose();
		m_owner = null;
		m_ai = null;
	}

	protected virtual void onAim(bool aiming)
	{
	}

	// Turns the turret bone toward the target; true once it points at it.
	private bool aim(ObjectManager.Store target, float time)
	{
		Transform bone = m_ai.SourceTransform;
		if (bone == null)
		{
			return true;
		}
		Vector3 delta = target.position - bone.position;
		delta.y = 0.0f;
		// A target straight above or below gives no direction to turn to, so it counts as aimed.
		if (delta.sqrMagnitude < 0.0001f)
		{
			return true;
		}
		Quaternion look = Quaternion.LookRotation(delta);
		ObjectManager.Store store = ObjectManager.instance.getStore(m_ai.OwnerId);
		// At the fallback 180 degrees a second and a 0.02 s step, the bone turns 3.6 degrees, so a
		// 90 degree turn takes 25 steps.
		float speed = store != null ? store.locomotor.RotateSpeed : 180.0f;
		bone.rotation = Quaternion.RotateTowards(bone.rotation, look, speed * time);
		return Quaternion.Angle(bone.rotation, look) < 5.0f;
	}

	private class AimState : State
	{
		private UpperBodyAI m_body;
		private bool m_aiming;

		public AimState(string success, string failure, UpperBodyAI body)
			: base(success, failure)
		{
			m_body = body;
		}

		public override EResult update(float time)
		{
			UnitAI ai = m_body.m_ai;
			ObjectManager.Store store = ObjectManager.instance.getStore(ai.OwnerId);
			ObjectManager.Store target = ObjectManager.instance.getStore(ai.Target);
			if (store == null || target == null || ai.Weapon == null)
			{
				return done(ai);
			}
			Vector3 delta = target.position - store.position;
			delta.y = 0.0f;
			// This is the edge-to-edge gap: a distance of 30 with radii 2 and 3 gives 25.
			if (delta.magnitude - store.radius - target.radius > ai.TargetAquireRange)
			{
				return done(ai);
			}
			if (m_body.aim(target, time))
			{
				if (!m_aiming)
				{
					m_aiming = true;
					m_body.onAim(true);
				}
				ai.Weapon.shoot(ai.Target);
			}
			// The weapon is updated on every step, even while the bone is still turning.
			ai.Weapon.update(time);
			return EResult.EContinue;
		}

		public override void exit(Statemachine.EExitState exitState)
		{
			if (m_aiming)
			{
				m_aiming = false;
				// After dispose, m_ai is null, so the onAim(false) notice is skipped.
				if (m_body.m_ai != null)
				{
					m_body.onAim(false);
				}
			}
		}

		private EResult done(UnitAI ai)
		{
			if (ai.Weapon != null)
			{
				ai.Weapon.stop();
			}
			return EResult.EFailure;
		}
	}
}
