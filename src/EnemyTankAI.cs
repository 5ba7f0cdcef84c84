/*
 * Adapts EnemyAI to a turreted tank with its own target-tracking state graph and a
 * LockingUpperBodyAI. Disable, capture, formation moves and activation switch the upper body on or
 * off along with their state changes. State events from StateDispatcher carrying this object's id
 * either lock the tank in idle at its target's position or unlock it back to the default state.
 */
using UnityEngine;
using units;
using Engine;
using combat;

public class EnemyTankAI : EnemyAI {

	private UpperBodyAI m_upperBody;
	private Transform m_body;
	private int m_id;

	public EnemyTankAI() : base() {
	}

	/// <summary>
	/// The upper body, event subscription and turret bone are set up before base.Start because
	/// base.Start may call startMoveToFormation, which uses m_upperBody.
	/// </summary>
	protected override void Start() {
		m_id = gameObject.GetInstanceID();
		m_upperBody = new LockingUpperBodyAI(gameObject, this);
		units.states.StateDispatcher.instance.OnStateEvent +=
			new units.states.StateDispatcher.OnEvent(onStateEvent);
		m_body = TurretAI.getTurretBone(gameObject);
		if (m_body == null) {
			Logger.Bomb("no body bone");
		}
		base.Start();
	}

	protected override void OnDestroy() {
		units.states.StateDispatcher.instance.OnStateEvent -=
			new units.states.StateDispatcher.OnEvent(onStateEvent);
		m_body = null;
		if (m_upperBody != null) {
			m_upperBody.dispose();
			m_upperBody = null;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Returns the turret bone found in Start.
	/// </summary>
	public override Transform SourceTransform {
		get {
			return m_body;
		}
	}

	/// <summary>
	/// States chain waitForTarget to rotateToTarget to hasLOS, which goes on to impulseToTarget or
	/// pathToTarget, both continuing to trackTarget; the returned name matches DefaultState.
	/// </summary>
	protected override string createStatemachine(Statemachine statemachine) {
		statemachine.addState("waitForTarget",
		                      new units.states.WaitForTargetState("rotateToTarget", this));
		statemachine.addState("rotateToTarget",
		                      new units.states.RotateToTargetState("hasLOS",
		                                             "waitForTarget",
		                                             this));
		statemachine.addState("hasLOS",
		                      new units.states.HasLOSToTargetState("impulseToTarget",
		                                             "pathToTarget"));
		statemachine.addState("impulseToTarget",
		                      new units.states.ImpulseToTargetState("trackTarget",
		                                              "rotateToTarget"));
		statemachine.addState("pathToTarget",
		                      new units.states.ImpulsePathToTargetState("trackTarget",
		                                              gameObject));
		statemachine.addState("trackTarget",
		                      new units.states.TrackTargetState("waitForTarget",
		                                          "rotateToTarget"));
		return "waitForTarget";
	}

	protected override string DefaultState {
		get {
			return "waitForTarget";
		}
	}

	/// <summary>
	/// The upper body runs only while the unit is not disabled.
	/// </summary>
	public override void setDisabled(bool disable) {
		m_upperBody.Activate(!disable);
		base.setDisabled(disable);
	}

	public override void capture(bool captured) {
		m_upperBody.Activate(!captured);
		base.capture(captured);
	}

	protected override void startMoveToFormation() {
		base.startMoveToFormation();
		m_upperBody.Activate(false);
	}

	protected override void Activate() {
		base.Activate();
		m_upperBody.Activate(true);
	}

	private void onStateEvent(int id, string data) {
		if (id == m_id) {
			if (data == "lock") {
				// The lock moves Position to the target's stored position, if ObjectManager has
				// one, and parks the machine in idle.
				ObjectManager.Store store = ObjectManager.instance.getStore(Target);
				if (store != null) {
					Position = store.position;
				}
				goTo("idle");
			} else if (data == "unlock") {
				goTo(DefaultState);
			}
		}
	}
}
