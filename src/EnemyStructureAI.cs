/*
 * Controls an enemy structure. It registers the structure with ObjectManager while enabled and
 * applies structure modifiers to its weapon, shown by floating marker icons. On death it may spawn
 * repair globes, always through onCreateObject. In normal play structureDeathFX rolls the chance,
 * spawns the globe and records a CreateObject replay event; in replay mode the handler subscribed
 * in Start recreates the globe from the dispatched events. m_registered and m_listenForViewChanged
 * pair each registration and subscription with a single removal.
 */
using System.Collections.Generic;
using UnityEngine;
using combat;
using combat.replay;
using settings;
using Engine;
using utils;
using world;
using units;
using world.ui.bubble;
using UI;

public class EnemyStructureAI : UnitAI {

	public const string STRUCTURE_UPGRADING = "OnEnemyStructureUpgrading";

	/// <summary>
	/// Transforms of the currently active marker icons, rebuilt by each onStructureModifier call
	/// and laid out by onViewChanged.
	/// </summary>
	private List<Transform> m_markers;
	private GameObject m_rangeModIcon;
	private GameObject m_weaponModIcon;
	private GameObject m_healthModIcon;

	private settings.UnitTemplate m_template;
	/// <summary>
	/// Set while registered with ObjectManager, so OnDestroy and SetEnabled(false) unregister only
	/// once.
	/// </summary>
	private bool m_registered;

	private bool m_listenForViewChanged;


	public EnemyStructureAI() : base() {
	}

	/// <summary>
	/// Only enabled structures register; in Replay mode the subscription lets recorded CreateObject
	/// events reach onCreateObject.
	/// </summary>
	protected override void Start() {
		base.Start();
		if (m_enabled) {
			ObjectManager.instance.registerEnemyStructure(gameObject,
			                                              ShouldRegisterAsStructure);
			m_registered = true;
		}
		if (CombatState.Mode == combat.CombatState.EMode.Replay) {
			CombatDispatcher.instance.OnCreateObject +=
				new CombatDispatcher.onCreateObject(onCreateObject);
		}
	}

	protected override void OnDestroy() {
		if (m_registered) {
			ObjectManager.instance.unregisterEnemyStructure(gameObject,
			                                                ShouldRegisterAsStructure);
		}
		CombatDispatcher.instance.OnCreateObject -=
			new CombatDispatcher.onCreateObject(onCreateObject);
		removeViewListener();
		base.OnDestroy();
	}

	protected virtual bool ShouldRegisterAsStructure {
		get {
			return true;
		}
	}

	/// <summary>
	/// Disposes the weapon and stops view tracking before the death effects play.
	/// </summary>
	public override void Killed() {
		if (Weapon != null) {
			Weapon.dispose();
		}
		removeViewListener();
		structureDeathFX();
	}

	/// <summary>
	/// Shakes the screen, then, only in Default mode, rolls each CreateOnDeath entry once the home
	/// player has completed tutorial step 7.
	/// </summary>
	virtual protected void structureDeathFX() {
		Shake.addShake(Vector2.zero, 1.0f, 0.175f);
		if (CombatState.Mode == CombatState.EMode.Default &&
		    ObjectTemplate.Templates.ContainsKey(m_template.Id)) {
			ObjectTemplate template = ObjectTemplate.Templates[m_template.Id];
			if (template.CreateOnDeath != null) {
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				if (player.TutorialData.isDone(7)) {
					Vector3 pos = gameObject.transform.position;
					foreach (ObjectTemplate.CreationTemplate creationTemplate in
					         template.CreateOnDeath) {
						// The roll succeeds when a uniform 0 to 100 value is below Percent times
						// CreateChance; for Percent 20 and CreateChance 1.0 the odds are 20%.
						float rand = Random.Range(0.0f, 100.0f);
						float percent = creationTemplate.Percent *
							CombatState.instance.CreateChance;
						if (rand < percent) {
							// Each success scales the shared CreateChance by
							// Settings.CreateChanceModifier, so later entries in this loop and
							// later deaths use the new chance; with a modifier of 0.5 the next 20%
							// entry becomes 10%.
							CombatState.instance.CreateChance *=
								Settings.CreateChanceModifier;
							onCreateObject(gameObject.GetInstanceID(),
							               creationTemplate.Template,
							               pos);
							// Recording the event lets a replay reproduce the drop without
							// re-rolling.
							CombatState.Replay.addEvent(new CreateObject(gameObject
							                                       .GetInstanceID(),
							                                       creationTemplate
							                                       .Template,
							                                       pos));
						}
					}
				}
			}
		}
	}

	public override void SetTemplateData(string templateName, ObjectTemplate template) {
		base.SetTemplateData(templateName, template);
		// The structure's UnitTemplate is built here from the ObjectTemplate; the Template setter
		// below only reports a crash.
		m_template = new settings.UnitTemplate(template);
	}

	public override settings.UnitTemplate Template {
		get {
			return m_template;
		}
		set {
			Logger.Crash("setting structure template");
		}
	}

	/// <summary>
	/// Disabling also unregisters, so OnDestroy will not unregister the structure a second time.
	/// </summary>
	public override void SetEnabled(bool enabled) {
		base.SetEnabled(enabled);
		if (!enabled && m_registered) {
			ObjectManager.instance.unregisterEnemyStructure(gameObject,
			                                                ShouldRegisterAsStructure);
			m_registered = false;
		}
	}

	/// <summary>
	/// Every structure receives every create event, so only the one whose instance id matches
	/// spawns the globe. The ObjectTemplate lookup uses the dictionary indexer and throws if
	/// templateName is not a known template.
	/// </summary>
	private void onCreateObject(int id, string templateName, Vector3 pos) {
		if (id == gameObject.GetInstanceID()) {
			ObjectTemplate template = ObjectTemplate.Templates[templateName];
			Object obj = TemplateCache.getTemplate(template.Template);
			GameObject instance = (GameObject) GameObject.Instantiate(obj, pos,
			                                                          Quaternion.identity);
			RepairGlobeModule globe = instance.AddComponent<RepairGlobeModule>();
			globe.RepairAmount = template.RepairAmount;
			BubbleManager.Instance.repairGlobeCreated(instance, templateName);
		}
	}

	/// <summary>
	/// Recomputes range, weapon speed and health modifiers at this position and writes range and
	/// speed to the weapon, which must be non-null. It keeps one marker icon per non-neutral
	/// modifier: range and health count when not 0, speed when not 1. Icons of neutral modifiers
	/// are destroyed.
	/// </summary>
	protected void onStructureModifier(object dataObj) {
		if (m_markers == null) {
			m_markers = new List<Transform>();
		} else {
			m_markers.Clear();
		}
		Vector3 pos = gameObject.transform.position;
		ObjectTemplate template = ObjectTemplate.Templates[Template.Id];
		float rangeAdd = StructureModifiers.rangeAddition(template, pos, 0);
		float weaponSpeed = StructureModifiers.weaponSpeedBonus(template, pos, 0);
		float healthAdd = StructureModifiers.healthAddition(template, pos, 0);
		Weapon.AdditionalRange = rangeAdd;
		Weapon.WeaponSpeed = weaponSpeed;
		if (rangeAdd != 0.0f) {
			if (m_rangeModIcon == null) {
				m_rangeModIcon = UnitFactory.CreateStructureModifierMarker(gameObject,
				                                                           new Vector3(0.0f, 2.0f, 0.0f),
				                                                           1);
			}
			m_markers.Add(m_rangeModIcon.transform);
		} else if (m_rangeModIcon != null) {
			GameObject.Destroy(m_rangeModIcon);
			m_rangeModIcon = null;
		}
		if (weaponSpeed != 1.0f) {
			if (m_weaponModIcon == null) {
				m_weaponModIcon = UnitFactory.CreateStructureModifierMarker(gameObject,
				                                                            new Vector3(0.0f, 2.0f, 0.0f),
				                                                            2);
			}
			m_markers.Add(m_weaponModIcon.transform);
		} else if (m_weaponModIcon != null) {
			GameObject.Destroy(m_weaponModIcon);
			m_weaponModIcon = null;
		}
		if (healthAdd != 0.0f) {
			if (m_healthModIcon == null) {
				m_healthModIcon = UnitFactory.CreateStructureModifierMarker(gameObject,
				                                                            new Vector3(0.0f, 2.0f, 0.0f),
				                                                            0);
			}
			m_markers.Add(m_healthModIcon.transform);
		} else if (m_healthModIcon != null) {
			GameObject.Destroy(m_healthModIcon);
			m_healthModIcon = null;
		}
		// Shown markers are positioned now and again on each view change; the flag keeps the
		// handler from being added twice.
		if (m_markers.Count > 0) {
			onViewChanged();
			if (!m_listenForViewChanged) {
				m_listenForViewChanged = true;
				UIDispatcher.Instance.OnViewChanged +=
					new UIDispatcher.onCallback(onViewChanged);
			}
		} else {
			removeViewListener();
		}
	}

	/// <summary>
	/// Removes the handler only if the flag shows it was added.
	/// </summary>
	private void removeViewListener() {
		if (m_listenForViewChanged) {
			m_listenForViewChanged = false;
			UIDispatcher.Instance.OnViewChanged -=
				new UIDispatcher.onCallback(onViewChanged);
		}
	}

	private void onViewChanged() {
		StructureModifierManager.setMarkerPositions(m_markers, gameObject.transform);
	}
}
