/*
 * Drives an enemy unit through a per-unit Engine.Statemachine that Start builds and hands to
 * CombatInstance.AIProcess. Subclasses supply their own combat states through createStatemachine
 * and DefaultState. addDefaultStates then adds the shared movement, formation, idle and disabled
 * states on top. The UnitAI overrides update target, position and stuck counters, and capture,
 * setDisabled and Activate switch states on the shared machine. OnDestroy undoes Start: it removes
 * the machine from the AI process and unregisters the unit.
 */
using UnityEngine;
using units;

public class EnemyAI : UnitAI {

	/// <summary>
	/// Payload for MoveToFormation: Position becomes the unit's Position and Parent becomes
	/// IgnoreCollision.
	/// </summary>
	public class MoveToFormationData {
		public Vector3 Position;
		public int Parent;
	}

	/// <summary>
	/// Period in seconds for both the target re-query in updateTarget and the ground check in
	/// updatePosition.
	/// </summary>
	private const float NEW_TARGET_TIMEOUT = 1.0f;
	private settings.EnemyTemplate m_template;
	private settings.EnemyTemplate.Death m_death;
	private Engine.Statemachine m_stateMachine;
	private int m_stuckFrames = 0;
	private float m_positionTestTimeout;
	private Vector3 m_targetOffset = Vector3.zero;
	private string m_behaviorType = "None";
	private bool m_behaviorData = false;
	private float m_newTargetTimeout = NEW_TARGET_TIMEOUT;
	/// <summary>
	/// Stays at int.MinValue until MoveToFormation copies a formation Parent into it.
	/// </summary>
	private int m_ignoreCollision = int.MinValue;

	public EnemyAI() : base() {
	}

	protected override void Start() {
		try {
			base.Start();
			Engine.ObjectManager.instance.registerEnemyUnit(gameObject);
			m_stateMachine = new Engine.Statemachine(gameObject, GetType().ToString());

			// createStatemachine runs first so the subclass states exist, and its return value
			// becomes the state that the shared doneMove state passes to.
			string defaultState = createStatemachine(m_stateMachine);
			addDefaultStates(defaultState);
			// A non-zero Position at start makes the unit begin in moveToFormation instead of its
			// default state.
			if (Position != Vector3.zero) {
				CombatInstance.AIProcess.addStateMachine(m_stateMachine,
				                                         "moveToFormation");
				startMoveToFormation();
			} else {
				CombatInstance.AIProcess.addStateMachine(m_stateMachine,
				                                         defaultState);
			}
		} catch (System.Exception e) {
			Logger.Exception(e);
		}
	}

	/// <summary>
	/// Every NEW_TARGET_TIMEOUT seconds, a unit below height 10 is snapped down to y = 0 and its
	/// rigidbody is stopped. m_positionTestTimeout starts at 0, so the first call already runs the
	/// check.
	/// </summary>
	protected override void updatePosition(float time) {
		m_positionTestTimeout -= time;
		if (m_positionTestTimeout <= 0.0f) {
			Vector3 pos = gameObject.transform.position;
			if (pos.y < 10.0f) {
				pos.y = 0.0f;
				gameObject.transform.position = pos;
				if (gameObject.rigidbody != null) {
					gameObject.rigidbody.velocity = Vector3.zero;
				}
			}
			m_positionTestTimeout = NEW_TARGET_TIMEOUT;
		}
	}

	/// <summary>
	/// Re-queries the target at most once per NEW_TARGET_TIMEOUT. With time = 0.4 per call the
	/// timer goes 1.0, 0.6, 0.2, -0.2, so the third call queries and resets it to 1.0.
	/// </summary>
	public override void updateTarget(int ownerId, float time) {
		m_newTargetTimeout -= time;
		if (m_newTargetTimeout < 0.0f) {
			m_newTargetTimeout = NEW_TARGET_TIMEOUT;
			int target = combat.CombatUtils.getTarget(ownerId,
			                                     Engine.ObjectManager.instance.CopyPlayerUnits());
			// int.MinValue means no target was found, so the previous Target is kept.
			if (target != int.MinValue &&
			    Target != target) {
				Target = target;
			}
		}
	}

	public override int incStuckFrames() {
		m_stuckFrames++;
		return m_stuckFrames;
	}

	/// <summary>
	/// Returns true only on the call that brings the counter from 1 to 0; at 0 it stays 0 and
	/// returns false.
	/// </summary>
	public override bool decStuckFrames() {
		if (m_stuckFrames > 0) {
			m_stuckFrames--;
			return (m_stuckFrames == 0);
		}
		return false;
	}

	private void AIBehavior(string behavior) {
		m_behaviorType = behavior;
	}

	public override settings.UnitTemplate Template {
		get {
			return m_template;
		}
		set {
			// The cast requires an EnemyTemplate and throws InvalidCastException for any other
			// UnitTemplate; each assignment also creates a new Weapon from the template.
			m_template = (settings.EnemyTemplate) value;
			Weapon = combat.Weapon.Create(gameObject, m_template.Weapon);
		}
	}

	public override int IgnoreCollision {
		get {
			return m_ignoreCollision;
		}
		set {
			m_ignoreCollision = value;
		}
	}

	protected virtual void startMoveToFormation() {
	}

	/// <summary>
	/// Only the behavior names Split and Circle create a Behavior; any other m_behaviorType,
	/// including the default None, leaves Behavior as it is. Split receives the direction flag
	/// stored by EncircleDirection.
	/// </summary>
	public override void startBehavior(Vector3 pos) {
		if (m_behaviorType == "Split") {
			Behavior = new SplitBehavior(pos, m_behaviorData);
		} else if (m_behaviorType == "Circle") {
			Behavior = new EncircleBehavior();
		}
	}

	private void MoveToFormation(MoveToFormationData moveToFormationData) {
		Position = moveToFormationData.Position;
		IgnoreCollision = moveToFormationData.Parent;
	}

	protected virtual void Activate() {
		m_stateMachine.setState(DefaultState);
	}

	private void EncircleDirection(bool dir) {
		m_behaviorData = dir;
	}

	private void SetTargetOffset(Vector3 pos) {
		m_targetOffset = pos;
	}

	/// <summary>
	/// Must name a state that createStatemachine added; a subclass overriding one overrides the
	/// other, as EnemyTankAI does.
	/// </summary>
	protected virtual string DefaultState {
		get {
			return "findTarget";
		}
	}

	protected override Vector3 TargetOffset {
		get {
			return m_targetOffset;
		}
		set {
			m_targetOffset = value;
		}
	}

	/// <summary>
	/// Adds the combat states and returns the state the machine starts in when no formation move is
	/// pending.
	/// </summary>
	protected virtual string createStatemachine(Engine.Statemachine statemachine) {
		statemachine.addState("findTarget",
		                      new units.states.FindPlayerTargetState("attackTarget"));
		statemachine.addState("attackTarget",
		                      new units.states.AttackTargetState("findTarget", "findTarget", this));
		return "findTarget";
	}

	private void addDefaultStates(string defaultState) {
		m_stateMachine.addState("moveToPos",
		                        new units.states.AttackMoveOnImpulsePath("findTarget",
		                                                   "findTarget",
		                                                   gameObject,
		                                                   this));
		// Both outcomes of the formation move lead to doneMove, which dispatches
		// SpawnerAI.FORMATION_COMPLETE and then passes to the default state.
		m_stateMachine.addState("moveToFormation",
		                        new units.states.AttackMoveOnImpulsePath("doneMove",
		                                                   "doneMove",
		                                                   gameObject,
		                                                   this));
		m_stateMachine.addState("doneMove",
		                        new units.states.DispatchEventState(defaultState,
		                               SpawnerAI.FORMATION_COMPLETE));
		m_stateMachine.addState("idle",
		                        new units.states.IdleState());
		m_stateMachine.addState("disabled",
		                        new units.states.DisabledState(OwnerId));
	}

	public override void setDisabled(bool disable) {
		enterDisabledState(m_stateMachine, disable);
	}

	public override void capture(bool captured) {
		// The machine is null before Start and after OnDestroy, so capture is ignored then.
		if (m_stateMachine != null) {
			if (captured) {
				m_stateMachine.setState("idle");
			} else {
				m_stateMachine.setState(DefaultState);
			}
		}
	}

	protected override void OnDestroy() {
		try {
			// Cleanup runs only for enabled units; a null AIProcess is reported through
			// Logger.Bomb.
			if (m_enabled) {
				if (CombatInstance.AIProcess == null) {
					Logger.Bomb("null CombatInstance.AIProcess");
				}
				CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
				m_stateMachine = null;
				Engine.ObjectManager.instance.unregisterEnemyUnit(gameObject);
			}
			base.OnDestroy();
		} catch (System.Exception e) {
			Logger.Exception(e);
		}
	}

	protected void goTo(string state) {
		m_stateMachine.setState(state);
	}

	/// <summary>
	/// Also caches the special death in m_death, which Killed reads, so Killed spawns the death
	/// object only after this was called and found one.
	/// </summary>
	public override bool isSpecialDeath() {
		m_death = m_template.getSpecialDeath();
		return (m_death != null);
	}

	public override void Killed() {
		if (m_death != null) {
			Object template = utils.TemplateCache.getTemplate(m_death.Template);
			GameObject obj = (GameObject) GameObject.Instantiate(template,
			                                                     gameObject.transform.position,
			                                                     gameObject.transform.rotation);
			// The spawned object takes over this unit's death effects and death settings through
			// DelayedDeath before base.Killed handles the unit itself.
			DelayedDeath death = obj.AddComponent<DelayedDeath>();
			death.DeathFX = Template.DeathFX;
			death.DeathSFX = Template.DeathSFX;
			death.Death = m_death;
		}
		base.Killed();
	}
}
