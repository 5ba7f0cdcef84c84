/*
 * Tracks damage taken by a game object against a maximum health taken from its base health, keeps
 * a floating HealthBar in step, and reports changes through CombatDispatcher. Damage normally
 * enters through BodyModuleDamage, which first lets OnModifyDamage listeners adjust it, then
 * clamps it and updates the owning UnitAI's CurrentHealth. Below maximum it refreshes the bar and
 * raises OnHealthUpdate; at maximum it runs the death sequence. In live play a death is recorded
 * as a replay Die event and handled at once, while in replay mode deaths come only from
 * OnReplayDie. Death removes the bar and collider, disables the component and broadcasts Killed
 * and OnUnitKilled.
 */
using combat;
using fx;
using Engine.audio;
using Engine;
using UnityEngine;
using utils;
using units;

public class BodyModule : MonoBehaviour
{
	/// <summary>
	/// These strings equal the names of the private handlers BodyModuleDamage, BodyModuleEnableInv
	/// and BodyModuleDisableInv below.
	/// </summary>
	public static string DAMAGE = "BodyModuleDamage";
	public static string ENABLE_INVULNERABLE = "BodyModuleEnableInv";
	public static string DISABLE_INVULNERABLE = "BodyModuleDisableInv";

	public UnitAI AI;
	public float Offset = 1.0f;

	protected int m_baseHealth; // health of object before upgrade.

	private int m_id;
	private bool m_invulnerable;
	private bool m_isReplay;

	private HealthBar m_healthBar = null;
	/// <summary>
	/// Accumulated damage, never negative; remaining health is m_maxHealth minus this.
	/// </summary>
	private float m_damage = 0.0f;
	private float m_maxHealth;

	public BodyModule()
	{
		// The mode is read once at construction; in replay mode this component waits for replayed
		// deaths instead of deciding them itself.
		m_isReplay = CombatState.Mode == CombatState.EMode.Replay;

		if (m_isReplay)
		{
			CombatDispatcher.instance.OnReplayDie += onReplayDie;
		}
	}

	public virtual void setBaseHealth(int amount)
	{
		m_baseHealth = amount;
	}

	protected virtual void Start()
	{
		useGUILayout = false;

		m_id = gameObject.GetInstanceID();

        // The bar is created only here, so damage stored earlier by StartingDamage is first shown
        // by the updateHealthBar call below.
        m_healthBar = createHealthBar();

		updateMaxHealth();
		if (m_damage > 0.0f)
		{
			updateHealthBar();
		}

		// A negative base health marks the object invulnerable, so BodyModuleDamage ignores all
		// later damage and healing.
		if (m_baseHealth < 0)
		{
			m_invulnerable = true;
		}
	}

	protected virtual void OnDestroy()
	{
		disposeHealthBar();

		// Unsubscribes the handler added in the constructor under the same replay condition.
		if (m_isReplay)
		{
			CombatDispatcher.instance.OnReplayDie -= onReplayDie;
		}

		AI = null;
	}
	
	protected virtual float SyncDamage
	{
		get
		{
			return m_damage;
		}

		set
		{
			// The setter only stores the value and redraws the bar when it differs; it raises no
			// dispatcher events and never triggers death, even at or above maximum health.
			var damage = value - m_damage;
			if (damage != 0.0f)
			{
				m_damage = value;
				updateHealthBar();
			}
		}
	}

	public int BaseHealth
	{
		get
		{
			return m_baseHealth;
		}
	}

	private void BodyModuleEnableInv()
	{
		m_invulnerable = true;
	}

	private void BodyModuleDisableInv()
	{
		m_invulnerable = false;
	}

	private void StartingDamage(float damage)
	{
		updateMaxHealth();

		// Before Start has created the bar, the damage is stored directly and written to
		// AI.CurrentHealth, bypassing invulnerability, modifiers and the death check; afterwards
		// it goes through BodyModuleDamage with source id 0 and no shield amount.
		if (m_healthBar == null)
		{
			m_damage = damage;
			AI.CurrentHealth = (m_maxHealth - m_damage);
		}
		else
		{
			BodyModuleDamage(new DamageInfo(damage, 0, 0.0f));
		}
	}

	protected void BodyModuleDamage(DamageInfo damageInfo)
	{
		// An object already at maximum damage ignores further damage, but negative amounts
		// (healing) still pass.
		if ((m_damage >= m_maxHealth) && (damageInfo.Amount > 0.0f))
		{
			return;
		}

		// Invulnerability blocks healing as well as damage.
		if (m_invulnerable)
		{
			return;
		}

		// DamageInfo is a class, so listeners can change Amount before it is applied below.
		if (CombatDispatcher.instance.OnModifyDamage != null)
		{
			CombatDispatcher.instance.OnModifyDamage(m_id, damageInfo);
		}

		if (damageInfo.Amount != 0.0f)
		{
			var preDamage = m_damage;
			// Healing cannot push damage below zero: with 10 damage and an amount of -25, m_damage
			// becomes 0.
			m_damage = Mathf.Max(0.0f, m_damage + damageInfo.Amount);

			// Example: maximum 100, damage 90 and a hit of 30 give m_damage 120; damageDone
			// receives 100 and the death branch runs.
			damageDone(Mathf.Min(m_damage, m_maxHealth));

			if (m_damage >= m_maxHealth)
			{
				if (!m_isReplay)
				{
					CombatState.Replay.addEvent(new combat.replay.Die(m_id));

					// The second argument is true only when the object was undamaged before this
					// hit, meaning it was killed from full health in one blow.
					die(damageInfo.SourceId, preDamage == 0.0f);
				}
			}
			else
			{
				var newHealthLevel = updateHealthBar();

				if (CombatDispatcher.instance.OnHealthUpdate != null)
				{
					CombatDispatcher.instance.OnHealthUpdate(m_id, newHealthLevel);
				}
			}
		}
	}

	private float updateHealthBar()
	{
		// Fraction of health left, e.g. 50 damage of 200 maximum gives 0.75.
		var val = 1.0f - (m_damage / m_maxHealth);
	
		if (m_healthBar != null)
		{
			m_healthBar.init(gameObject);
			m_healthBar.Value = val;
		}

		return val;
	}

	private void Update()
	{
		// By default the bar is only repositioned once the object is damaged; subclasses can
		// override updatePosition.
		if (updatePosition())
		{
			var pos = gameObject.transform.position;
			pos.y += Offset;

			// The bar is moved only when the point Offset units above the object has changed.
			if (pos != m_healthBar.ParentPosition)
			{
				m_healthBar.ParentPosition = pos;
				m_healthBar.Position = pos;			
			}
		}
	}

	protected virtual units.HealthBar Bar
	{
		get
		{
			return m_healthBar;
		}
	}

	protected virtual bool updatePosition()
	{
		return m_damage > 0.0f;
	}

	protected bool Damaged
	{
		get
		{
			return (m_damage > 0.0f);
		}
	}

	protected float Damage
	{
		get
		{
			return m_damage;
		}
	}

	/// <summary>
	/// Keeps the AI's health in step with m_damage and notifies CombatState that an attack has
	/// begun; runs for every nonzero change, healing included.
	/// </summary>
	protected virtual void damageDone(float damage)
	{
		if (AI != null)
		{
			AI.CurrentHealth = (m_maxHealth - m_damage);
		}

		CombatState.instance.attackStarted();
	}

	protected virtual HealthBar createHealthBar()
	{
		return new HealthBar();
	}

	private void die(int sourceId, bool storeResult)
	{
		var entry = ObjectManager.instance.getEntry(m_id);
		// Objects no longer registered with ObjectManager die silently: no XP, effects, messages
		// or disabling.
		if (entry == null)
		{
			return;
		}

		string fxName = null;
		string sfxName = null;

		int xp = 0;
		string type = null;
		bool tally = false;

		if (entry.unitAi != null && entry.unitAi.Template != null)
		{
			var special = entry.unitAi.isSpecialDeath();
			tally = entry.unitAi is EnemyStructureAI;

			var template = entry.unitAi.Template;

			// Player-controlled units give no XP and report no type, which also skips the score
			// update below.
			if (!(entry.unitAi is PlayerControlledAI))
			{
				type = template.Id;
				xp = template.XP;
			}

			// The UnitScore bit is set only for these type prefixes and only on a kill from full
			// health.
			if (storeResult && type != null)
			{
				if (type.StartsWith("MainHull") || type.StartsWith("hangar"))
				{
					CombatState.instance.UnitScore |= 2;
				}
			}

			// Units whose AI reports a special death play no template death effect or sound here.
			if (!special)
			{
				fxName = template.DeathFX;
				sfxName = template.DeathSFX;
			}
		}
		else
		{
			// Without a unit AI template, an EnemyStructureAI component supplies the type and
			// effects, while XP comes from the ObjectTemplate table under the same id.
			var structureAI = entry.obj.GetComponent<EnemyStructureAI>();
			if (structureAI != null)
			{
				tally = true;
				type = structureAI.Template.Id;

				fxName = structureAI.Template.DeathFX;
				sfxName = structureAI.Template.DeathSFX;


				var objTemplate = settings.ObjectTemplate.Templates[type];
				xp = objTemplate.XP;
			}
		}

		if (xp != 0)
		{
			CombatDispatcher.instance.OnGainXP(null, xp);
		}

		if (fxName != null)
		{
			// create a temp object for the duration of the FX
			FXManager.instance.create(fxName, gameObject.transform.position + Vector3.up, Quaternion.identity);
		}

		if (sfxName != null)
		{
			AudioManager.Instance.queue(sfxName, m_id);
		}

		if (CombatDispatcher.instance.OnUnitDeath != null)
		{
			CombatDispatcher.instance.OnUnitDeath(gameObject);
		}

		// From here the object stops taking part: the bar and collider go, disabling the component
		// stops Update, and Killed is sent to every component on the object before OnUnitKilled is
		// raised.
		disposeHealthBar();
		disableCollision();

		enabled = false;

		gameObject.SendMessage("Killed");

		if (CombatDispatcher.instance.OnUnitKilled != null)
		{
			var unitKilledData = new CombatDispatcher.UnitKilledData();
			unitKilledData.id = m_id;
			unitKilledData.sourceId = sourceId;
			unitKilledData.type = type;
			unitKilledData.tally = tally;
			unitKilledData.position = gameObject.transform.position;
		
			CombatDispatcher.instance.OnUnitKilled(unitKilledData);
		}
	}

	private void onReplayDie(object data)
	{
		// Replayed Die events carry the instance id; a matching death runs with source 0 and no
		// score result.
		if (m_id == (int)data)
		{
			die(0, false);
		}
	}

	protected void updateMaxHealth()
	{
		// Called from Start and StartingDamage, so a base health set through setBaseHealth
		// beforehand takes effect.
		m_maxHealth = m_baseHealth;
	}

	private void disposeHealthBar()
	{
		if (m_healthBar != null)
		{
			m_healthBar.dispose();
			m_healthBar = null;
		}
	}

	private void disableCollision()
	{
		if (gameObject.collider != null)
		{
			gameObject.collider.enabled = false;
		}
	}

	public class DamageInfo
	{
		public float Amount;
		public float ShieldAmount;
		public int SourceId;

		public DamageInfo(float amount, int sourceId, float shieldAmount)
		{
			Amount = amount;
			ShieldAmount = shieldAmount;
			SourceId = sourceId;
		}
	}
}
