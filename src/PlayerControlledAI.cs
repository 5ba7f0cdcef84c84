/*
 * Start registers the unit with ObjectManager, builds its state machine and hands it to AIProcess
 * starting in findTarget, then subscribes to CombatDispatcher. OnDestroy unsubscribes, removes the
 * machine and unregisters the unit. The dispatcher's events reach every unit, so each handler acts
 * only for its own OwnerId, and only while the unit is enabled and has a machine.
 * FindEnemyTargetState and updateTarget share the static findTarget.
 */
using UnityEngine;
using combat;
using Engine;

/// <summary>
/// A unit of the attacking player: registered as a player unit, it fights the enemy units and
/// structures in range and walks to the point it is ordered to (CombatDispatcher.OnMove); it waits
/// while its special ability runs.
/// </summary>
public class PlayerControlledAI : UnitAI
{
	private Statemachine m_stateMachine;
	/// <summary>
	/// Set only after registering, so OnDestroy unregisters only a registered unit, and only once.
	/// </summary>
	private bool m_registered;

	protected override void Start()
	{
		base.Start();
		ObjectManager.instance.registerPlayerUnit(gameObject);
		m_registered = true;
		// setState calls elsewhere name these states, so their names must match the ones added
		// here.
		m_stateMachine = new Statemachine(gameObject, GetType().ToString());
		m_stateMachine.addState("findTarget", new FindEnemyTargetState("attackTarget"));
		// The attack state goes back to findTarget whichever way it ends.
		m_stateMachine.addState("attackTarget", new units.states.AttackTargetState("findTarget", "findTarget", this));
		m_stateMachine.addState("moveToPos", new units.states.AttackMoveOnImpulsePath("findTarget", "findTarget", gameObject, this));
		m_stateMachine.addState("idle", new units.states.IdleState());
		m_stateMachine.addState("disabled", new units.states.DisabledState(OwnerId));
		CombatInstance.AIProcess.addStateMachine(m_stateMachine, "findTarget");
		CombatDispatcher.instance.OnMove += onMove;
		CombatDispatcher.instance.OnIdle += onIdle;
		// When an ability starts, the unit stops and idles as it does for OnIdle;
		// OnSpecialAbilityComplete puts it back in findTarget.
		CombatDispatcher.instance.OnSpecialAbilityExecute += onIdle;
		CombatDispatcher.instance.OnSpecialAbilityComplete += onAbilityComplete;
	}

	protected override void OnDestroy()
	{
		CombatDispatcher.instance.OnMove -= onMove;
		CombatDispatcher.instance.OnIdle -= onIdle;
		CombatDispatcher.instance.OnSpecialAbilityExecute -= onIdle;
		CombatDispatcher.instance.OnSpecialAbilityComplete -= onAbilityComplete;
		// With no AIProcess left, nothing is removed and the reference is kept.
		if (m_stateMachine != null && CombatInstance.AIProcess != null)
		{
			CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
			m_stateMachine = null;
		}
		if (m_registered)
		{
			m_registered = false;
			ObjectManager.instance.unregisterPlayerUnit(gameObject);
		}
		base.OnDestroy();
	}

	public override void Killed()
	{
		base.Killed();
		// Null before Start and after OnDestroy.
		if (m_stateMachine != null)
		{
			m_stateMachine.setState("idle");
		}
	}

	public override void setDisabled(bool disable)
	{
		enterDisabledState(m_stateMachine, disable);
	}

	public override void updateTarget(int ownerId, float time)
	{
		// A live target is kept. If no replacement is found, the old id stays, even when it names
		// a destroyed object.
		if (Target == CombatUtils.INVALID_ID || ObjectManager.instance.destroyed(Target))
		{
			int target = findTarget(ownerId);
			if (target != CombatUtils.INVALID_ID)
			{
				Target = target;
			}
		}
	}

	private void onMove(int id, Vector3 pos)
	{
		if (id == OwnerId && m_stateMachine != null && m_enabled)
		{
			// The ordered point is stored and the weapon stopped before the switch to moveToPos.
			Position = pos;
			Weapon.stop();
			m_stateMachine.setState("moveToPos");
		}
	}

	// While its special ability runs the mech leaves its weapon and waits; then it fights on.
	private void onIdle(int id, object data)
	{
		if (id == OwnerId && m_stateMachine != null && m_enabled)
		{
			Weapon.stop();
			m_stateMachine.setState("idle");
		}
	}

	private void onAbilityComplete(int id, object data)
	{
		if (id == OwnerId && m_stateMachine != null && m_enabled)
		{
			m_stateMachine.setState("findTarget");
		}
	}

	private static int findTarget(int ownerId)
	{
		System.Collections.Generic.List<GameObject> enemies = ObjectManager.instance.CopyEnemyUnits();
		return CombatUtils.getTarget(ownerId, enemies);
	}

	private class FindEnemyTargetState : units.states.AIState
	{
		/// <summary>
		/// Both outcomes lead to the same state.
		/// </summary>
		public FindEnemyTargetState(string success)
			: base(success, success)
		{
		}

		public override EResult update(float time)
		{
			UnitAI ai = ownerAI();
			if (ai == null || ai.Weapon == null)
			{
				// EContinue keeps the state, so the search is tried again on the next update.
				return EResult.EContinue;
			}
			int target = findTarget(OwnerId);
			if (target == CombatUtils.INVALID_ID)
			{
				return EResult.EContinue;
			}
			ai.Target = target;
			return EResult.ESuccess;
		}
	}
}
