using System.Collections.Generic;
using UnityEngine;
using combat;
using Engine;
using settings;
using units.states;

/// <summary>
/// An enemy structure that sends out units: once the attack has begun, the units of its
/// template's spawn wave (config "spawnWaves") come out of it and walk to their formation slots
/// around it; the units tell it when they have reached their formation (the FORMATION_COMPLETE
/// state event), then fight. The next wave follows the wave's Delay after the last of the one
/// before has fallen, for as long as the structure stands. Its units' first blows and their
/// deaths are logged.
/// </summary>
public class SpawnerAI : EnemyStructureAI
{
	public const string FORMATION_COMPLETE = "formationComplete";

	private const float FORMATION_RADIUS = 3.0f;

	private SpawnWavesSettings m_wave;
	private List<int> m_units = new List<int>();
	private List<int> m_hit = new List<int>();
	private int m_formed;
	private float m_timeout;

	public override void SetTemplateData(string templateName, ObjectTemplate template)
	{
		base.SetTemplateData(templateName, template);
		SpawnWavesSettings.Templates.TryGetValue(template.SpawnWave, out m_wave);
	}

	protected override void Start()
	{
		base.Start();
		StateDispatcher.instance.OnStateEvent += onStateEvent;
		CombatDispatcher.instance.OnModifyDamage += onDamage;
		CombatDispatcher.instance.OnUnitKilled += onUnitKilled;
	}

	protected override void OnDestroy()
	{
		StateDispatcher.instance.OnStateEvent -= onStateEvent;
		CombatDispatcher.instance.OnModifyDamage -= onDamage;
		CombatDispatcher.instance.OnUnitKilled -= onUnitKilled;
		base.OnDestroy();
	}

	public override void Killed()
	{
		m_wave = null;
		base.Killed();
	}

	protected override void Update()
	{
		base.Update();
		// A replay does not send waves of its own.
		if (!m_enabled || m_wave == null || CombatState.instance == null || !CombatState.instance.AttackStarted ||
		    CombatState.PhaseState != CombatState.EPhaseState.Active || CombatState.Mode == CombatState.EMode.Replay)
		{
			return;
		}
		if (m_units.Count > 0)
		{
			return;
		}
		m_timeout -= Time.deltaTime;
		if (m_timeout <= 0.0f)
		{
			m_timeout = m_wave.Delay;
			spawn();
		}
	}

	private void spawn()
	{
		m_formed = 0;
		m_hit.Clear();
		int n = m_wave.Enemies.Length;
		for (int i = 0; i < n; ++i)
		{
			EnemyTemplate template;
			if (!EnemyTemplate.Templates.TryGetValue(m_wave.Enemies[i], out template))
			{
				continue;
			}
			GameObject obj = units.UnitFactory.createEnemy(template, transform.position);
			EnemyAI.MoveToFormationData slot = new EnemyAI.MoveToFormationData();
			slot.Position = transform.position + Quaternion.Euler(0.0f, i * 360.0f / n, 0.0f) * Vector3.back * FORMATION_RADIUS;
			slot.Parent = OwnerId;
			obj.SendMessage("MoveToFormation", slot);
			m_units.Add(obj.GetInstanceID());
		}
		Debug.Log("[combat] " + Template.Id + " sends out " + m_wave.Id + ": " + string.Join(", ", m_wave.Enemies));
	}

	private void onDamage(int id, BodyModule.DamageInfo info)
	{
		if (m_units.Contains(info.SourceId) && !m_hit.Contains(info.SourceId))
		{
			m_hit.Add(info.SourceId);
			Debug.Log("[combat] " + name(info.SourceId) + " of " + Template.Id + " hits " + name(id));
		}
	}

	private void onUnitKilled(object data)
	{
		CombatDispatcher.UnitKilledData killed = (CombatDispatcher.UnitKilledData)data;
		if (m_units.Remove(killed.id))
		{
			Debug.Log("[combat] " + killed.type + " of " + Template.Id + " destroyed by " + name(killed.sourceId) + ", " + m_units.Count + " left");
		}
	}

	private static string name(int id)
	{
		ObjectManager.Entry entry = ObjectManager.instance.getEntry(id);
		return entry != null ? entry.obj.name : "?";
	}

	private void onStateEvent(int id, string data)
	{
		if (data == FORMATION_COMPLETE && m_units.Contains(id) && ++m_formed == m_units.Count)
		{
			Debug.Log("[combat] " + m_wave.Id + " in formation around " + Template.Id);
			// The wave in formation is let loose: each unit takes up its own fight (EnemyAI.Activate).
			foreach (int unit in m_units)
			{
				ObjectManager.Entry entry = ObjectManager.instance.getEntry(unit);
				if (entry != null) entry.obj.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
