/*
 * Runs an enemy structure's targeting through a Statemachine registered with
 * CombatInstance.AIProcess: findTarget hands over to attackTarget, which aims the weapon and falls
 * back to findTarget. Extra upgrading and disabled states can be entered from outside. The machine
 * is built in Start only when the structure is enabled, and an upgrade notice arriving earlier is
 * remembered as the starting state. SetEnabled and OnDestroy remove the machine from the AI
 * process.
 */
using combat;
using Engine;
using UnityEngine;
using units.states;

public class StaticAI : EnemyStructureAI
{
	private Statemachine m_stateMachine;
	private string m_initialState;

	public StaticAI()
	{
		CombatDispatcher.instance.OnStructureModifier += onStructureModifier;
	}

	protected override void Start()
	{
		base.Start();

		// With m_enabled false no state machine is created or registered.
		if (m_enabled)
		{
			m_stateMachine = new Statemachine(gameObject, "StaticAI");

			addStates(m_stateMachine);

			// Added after addStates, so these two states exist whatever a subclass adds.
			m_stateMachine.addState("upgrading", new IdleState());
			m_stateMachine.addState("disabled", new DisabledState(OwnerId));

			if (m_initialState != null)
			{
				CombatInstance.AIProcess.addStateMachine(m_stateMachine, m_initialState);
			}
			else
			{
				CombatInstance.AIProcess.addStateMachine(m_stateMachine, "findTarget");
			}
		}
	}

	protected virtual void addStates(Statemachine stateMachine)
	{
		m_stateMachine.addState("findTarget", new FindPlayerTargetState("attackTarget"));
		m_stateMachine.addState("attackTarget", new AimAtTargetState("findTarget", "findTarget", this));
	}

	public override void SetTemplateData(string templateName, settings.ObjectTemplate template)
	{
		base.SetTemplateData(templateName, template);

		if (template.Weapon == null)
		{
			// A weapon is required, since TargetAquireRange, GetRange and setDisabled all read
			// Weapon.
			Logger.Crash("StaticAI missing weapon in object template");
		}

		Weapon = combat.Weapon.Create(gameObject, template.Weapon);
	}

	public override void setDisabled(bool disable)
	{
		if (disable)
		{
			Weapon.stop();
		}

		enterDisabledState(m_stateMachine, disable);
	}

	protected override void OnDestroy()
	{
		disposeStateMachine();
		CombatDispatcher.instance.OnStructureModifier -= onStructureModifier;

		base.OnDestroy();
	}

	public override float TargetAquireRange
	{
		get
		{
			return Weapon.getMaxRange();
		}
	}

	protected override UnitAI.ERange GetRange(Vector3 pos, Vector3 target, float combinedRadii, ref Vector3 destination)
	{
		// While the weapon holds any target the structure counts as in range and the base distance
		// check is skipped.
		if (Weapon.getTarget() != 0)
		{
			return UnitAI.ERange.EInRange;
		}
		return base.GetRange(pos, target, combinedRadii, ref destination);
	}

	protected override CombatUtils.ValidateResult getBlockedLOSResult(Vector2 pos1, Vector2 pos2,
		Engine.ObjectManager.Store targetStore, CombatUtils.ValidateType validateType)
	{
		// Always reports a blocked line of sight as a failure.
		return CombatUtils.ValidateResult.Failure;
	}

	public override void SetEnabled(bool enabled)
	{
		base.SetEnabled(enabled);

		// The machine is removed whatever value is passed.
		disposeStateMachine();
	}

	private void disposeStateMachine()
	{
		if (m_stateMachine != null)
		{
			CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
			m_stateMachine = null;
		}
	}

	// message passing
	private void OnEnemyStructureUpgrading()
	{
		// Before Start has built the machine, the notice is kept and used as the initial state
		// instead of findTarget.
		if (m_stateMachine == null)
		{
			m_initialState = "upgrading";
		}
		else
		{
			m_stateMachine.setState("upgrading");
		}
	}
};
