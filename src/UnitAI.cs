using UnityEngine;
using combat;
using Engine;
using units;

/// <summary>
/// Base of every combat unit's brain: holds the weapon, the target id, the move destination and
/// the bounds that targeting reads; subclasses build the state machine that drives it.
/// </summary>
public class UnitAI : MonoBehaviour {

	public enum ERange {
		EInRange,
		EOutOfRange,
		ENoLOS
	}

	protected bool m_enabled = true;

	private settings.UnitTemplate m_template;
	private combat.Weapon m_weapon;
	private Behavior m_behavior;
	private int m_target = CombatUtils.INVALID_ID;
	private Vector3 m_position = Vector3.zero;
	private Vector3 m_bounds = Vector3.one;
	private Vector3 m_boundsCenter = Vector3.zero;
	private float m_currentHealth;
	private bool m_large;
	private string m_resumeState;

	public UnitAI() {
	}

	private void Awake() {
		// Damage sent before Start (StartingDamage) already reports health to this AI.
		BodyModule body = GetComponent<BodyModule>();
		if (body != null) {
			body.AI = this;
		}
	}

	protected virtual void Start() {
		useGUILayout = false;
		Awake();
	}

	protected virtual void Update() {
		if (m_enabled) {
			updatePosition(Time.deltaTime);
		}
	}

	protected virtual void OnDestroy() {
		if (m_weapon != null) {
			m_weapon.dispose();
			m_weapon = null;
		}
		m_behavior = null;
	}

	protected virtual void updatePosition(float time) {
	}

	public virtual void updateTarget(int ownerId, float time) {
	}

	/// <summary>
	/// Runs the movement behaviour (encircle, split) for one AI step toward the current target.
	/// </summary>
	public void updateBehavior(float time, ObjectManager.Store store, ObjectManager.Store targetStore) {
		if (m_behavior != null && store != null && targetStore != null) {
			m_behavior.update(time, OwnerId, m_target, store, targetStore);
		}
	}

	public virtual void Killed() {
		m_enabled = false;
		if (m_weapon != null) {
			m_weapon.stop();
		}
	}

	public virtual void SetEnabled(bool enabled) {
		m_enabled = enabled;
	}

	public virtual void SetTemplateData(string templateName, settings.ObjectTemplate template) {
	}

	public virtual void setDisabled(bool disable) {
	}

	public virtual void capture(bool captured) {
	}

	public virtual void startBehavior(Vector3 pos) {
	}

	/// <summary>
	/// Moves the machine into "disabled" and, on release, back to the state it was in.
	/// </summary>
	public void enterDisabledState(Statemachine stateMachine, bool disable) {
		if (stateMachine == null) {
			return;
		}
		if (disable) {
			if (m_weapon != null) {
				m_weapon.stop();
			}
			if (stateMachine.CurrentState != "disabled") {
				m_resumeState = stateMachine.CurrentState;
				stateMachine.setState("disabled");
			}
		} else if (stateMachine.CurrentState == "disabled" && m_resumeState != null) {
			stateMachine.setState(m_resumeState);
		}
	}

	public virtual bool isSpecialDeath() {
		return false;
	}

	public virtual bool isDecoy() {
		return false;
	}

	public virtual bool preventsDefeat() {
		return true;
	}

	public virtual bool ValidTargetForDisable(int attackerId) {
		return m_weapon != null;
	}

	public virtual int incStuckFrames() {
		return 0;
	}

	public virtual bool decStuckFrames() {
		return false;
	}

	public virtual Vector3 TargetAquirePosition(ObjectManager.Store store, ref bool playerTurret) {
		return store.position;
	}

	/// <summary>
	/// Success when the target is in weapon range with line of sight, Acceptable when it is in
	/// range but behind something the weapon may still reach, Failure otherwise.
	/// </summary>
	public virtual CombatUtils.ValidateResult validateTarget(Vector3 searchPos, int targetId,
	                                                          ObjectManager.Store store,
	                                                          ObjectManager.Store targetStore,
	                                                          CombatUtils.ValidateType validateType) {
		if (targetStore == null || targetStore.invulnerable()) {
			return CombatUtils.ValidateResult.Failure;
		}
		Vector2 pos1 = new Vector2(searchPos.x, searchPos.z);
		Vector2 pos2 = new Vector2(targetStore.position.x, targetStore.position.z);
		if (pathing.PathManager.Instance != null &&
		    !pathing.PathManager.Instance.LOS(pos1, pos2, OwnerId, targetId, false, true, false)) {
			return getBlockedLOSResult(pos1, pos2, targetStore, validateType);
		}
		return CombatUtils.ValidateResult.Success;
	}

	protected virtual CombatUtils.ValidateResult getBlockedLOSResult(Vector2 pos1, Vector2 pos2,
	                                                                  ObjectManager.Store targetStore,
	                                                                  CombatUtils.ValidateType validateType) {
		return CombatUtils.ValidateResult.Acceptable;
	}

	/// <summary>
	/// In range when the edge-to-edge distance is within the weapon's range; otherwise the
	/// destination is the point short of the target by that range.
	/// </summary>
	protected virtual ERange GetRange(Vector3 pos, Vector3 target, float combinedRadii, ref Vector3 destination) {
		Vector3 delta = target - pos;
		delta.y = 0.0f;
		float range = m_weapon != null ? m_weapon.getMaxRange() : 0.0f;
		float dist = delta.magnitude - combinedRadii;
		if (dist <= range) {
			destination = pos;
			return ERange.EInRange;
		}
		delta.Normalize();
		destination = target - delta * (range * 0.9f + combinedRadii);
		return ERange.EOutOfRange;
	}

	public ERange getRange(Vector3 pos, Vector3 target, float combinedRadii, ref Vector3 destination) {
		return GetRange(pos, target, combinedRadii, ref destination);
	}

	// A unit that moves looks for targets over the whole battlefield and walks up to them; one
	// that stands (StaticAI) only within its weapon's reach.
	public virtual float TargetAquireRange {
		get {
			return world.WorldGrid.SIZE * 2.0f;
		}
	}

	public virtual bool UseAngleForTargeting {
		get {
			return false;
		}
	}

	public virtual Transform SourceTransform {
		get {
			return gameObject.transform;
		}
	}

	protected virtual Vector3 TargetOffset {
		get {
			return Vector3.zero;
		}
		set {
		}
	}

	public virtual int IgnoreCollision {
		get {
			return int.MinValue;
		}
		set {
		}
	}

	public virtual settings.UnitTemplate Template {
		get {
			return m_template;
		}
		set {
			m_template = value;
		}
	}

	public combat.Weapon Weapon {
		get {
			return m_weapon;
		}
		set {
			if (m_weapon != null && m_weapon != value) {
				m_weapon.dispose();
			}
			m_weapon = value;
		}
	}

	public Behavior Behavior {
		get {
			return m_behavior;
		}
		set {
			m_behavior = value;
		}
	}

	public int OwnerId {
		get {
			return gameObject.GetInstanceID();
		}
	}

	public int Target {
		get {
			return m_target;
		}
		set {
			m_target = value;
		}
	}

	public Vector3 Position {
		get {
			return m_position;
		}
		set {
			m_position = value;
		}
	}

	public float CurrentHealth {
		get {
			return m_currentHealth;
		}
		set {
			m_currentHealth = value;
		}
	}

	public Vector3 Bounds {
		get {
			return m_bounds;
		}
		set {
			m_bounds = value;
		}
	}

	public Vector3 BoundsCenter {
		get {
			return m_boundsCenter;
		}
		set {
			m_boundsCenter = value;
		}
	}

	public bool Large {
		get {
			return m_large;
		}
		set {
			m_large = value;
		}
	}

	public bool Enabled {
		get {
			return m_enabled;
		}
	}
}
