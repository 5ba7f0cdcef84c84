/*
 * Runs a decoy rig that registers itself as a player unit, so enemy target searches over player
 * units can pick it. The rig drains its own health at a fixed rate until it expires. Killed only
 * starts the end effect and unregisters; base.Killed, the unit's actual death, comes from Update
 * once DecoyRigFX reports it has finished.
 */
using UnityEngine;
namespace units {
public class DecoyRigAI : UnitAI {

	private settings.UnitTemplate m_template;
	private DecoyRigFX m_fx;
	private float m_timeout;
	private float m_damagePerSecond;
	private bool m_registered;

	public DecoyRigAI() : base() {

	}

	/// <summary>
	/// The rate spreads the DecoyRig Health over ActiveTime: Health 300 and ActiveTime 10 give 30
	/// damage per second.
	/// </summary>
	public void setStats(settings.PowerTemplate template) {
		m_timeout = template.ActiveTime;
		float health = settings.SettingsReader.getPossibleFloat(template.DecoyRig,
		                                                        "Health");
		m_damagePerSecond = health / m_timeout;
		Bounds = new Vector3(2.0f, 3.0f, 2.0f);
		BoundsCenter = new Vector3(0.0f, 1.7f, 0.0f);
	}

	/// <summary>
	/// Needs Start to have created m_fx.
	/// </summary>
	protected override void Update() {
		if (m_fx.update(Time.deltaTime)) {
			base.Killed();
		}
		base.Update();
	}

	public override bool ValidTargetForDisable(int attackerId) {
		return true;
	}

	public override bool isDecoy() {
		return true;
	}

	protected override void Start() {
		base.Start();
		m_fx = new DecoyRigFX(gameObject, false);

		GameObject sub = new GameObject();
		sub.transform.parent = gameObject.transform;
		sub.transform.localPosition = Vector3.up * 0.5f;
		sub.name = "Circle";
		MeshFilter filter = sub.AddComponent<MeshFilter>();
		Renderer render = sub.AddComponent<MeshRenderer>();
		filter.mesh = MeshUtils.CreateCircle(1.75f,
		                                     0.5f,
		                                     48,
		                                     new Vector2(0.5234375f, 0.0f),
		                                     new Vector2(0.7265625f, 0.25f),
		                                     new Vector2(0.3125f, 0.0f),
		                                     new Vector2(0.46875f, 0.25f));
		render.material =
			utils.MaterialCache.getMaterial("powers01:Materials/DecoyRigSelection");

		Engine.audio.AudioManager.Instance.queue("decoyRig_start",
		                                         gameObject.GetInstanceID());
		// The flag lets OnDestroy unregister only if Killed has not already done so.
		m_registered = true;
		Engine.ObjectManager.instance.registerPlayerUnit(gameObject);
	}

	public override void Killed() {
		m_fx.Killed = true;
		if (combat.CombatState.PhaseState ==
		    combat.CombatState.EPhaseState.Active) {
			Engine.audio.AudioManager.Instance.queue("decoyRig_end",
			                                         gameObject.GetInstanceID());
		}
		m_registered = false;
		Engine.ObjectManager.instance.unregisterPlayerUnit(gameObject);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (m_registered) {
			m_registered = false;
			Engine.ObjectManager.instance.unregisterPlayerUnit(gameObject);
		}
	}

	/// <summary>
	/// Applies the drain each tick as m_damagePerSecond times time, for example 30 times 0.02 gives
	/// 0.6 damage.
	/// </summary>
	protected override void updatePosition(float time) {
		base.updatePosition(time);
		gameObject.SendMessage(BodyModule.DAMAGE,
		                       new BodyModule.DamageInfo(m_damagePerSecond * time, 0, 0.0f));
	}

	public override settings.UnitTemplate Template {
		get {
			return m_template;
		}
		set {
			m_template = value;
		}
	}
}
}
