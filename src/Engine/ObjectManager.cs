using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
	// The registry of the live units and structures of a scene, keyed by GameObject instance id.
	// store() snapshots each one once per battle step, so the AI reads positions of one moment.
	public class ObjectManager
	{
		// How a unit moves: the force scale of an impulse, the turn rate (degrees per second) and
		// whether it hovers over obstructions.
		public class Locomotor
		{
			public float Acceleration = 10.0f;
			public float RotateSpeed = 180.0f;
			public bool Hover = false;
		}

		// One object's state as of the last store().
		public class Store
		{
			public UnitAI unitAi;
			public Vector3 position;
			public Vector3 forward;
			public Vector3 bonePosition;
			public Quaternion baseRotation;
			public float radius;
			public Locomotor locomotor = new Locomotor();
			internal GameObject obj;

			public bool invulnerable()
			{
				return obj == null || !obj.activeSelf;
			}
		}

		public class Entry
		{
			public GameObject obj;
			public Transform transform;
			public UnitAI unitAi;
			public bool isStatic;
			internal bool player;
			internal bool structure;
			internal Store store = new Store();
		}

		public static readonly ObjectManager instance = new ObjectManager();

		private Dictionary<int, Entry> m_entries = new Dictionary<int, Entry>();
		private List<GameObject> m_playerUnits = new List<GameObject>();
		private List<GameObject> m_playerMechs = new List<GameObject>();
		private List<GameObject> m_enemyUnits = new List<GameObject>();
		private List<GameObject> m_enemyStructures = new List<GameObject>();
		private Dictionary<int, int> m_mechGameIds = new Dictionary<int, int>();
		// Each object's number in this battle, in the order the objects are first registered: a
		// replay, whose objects are made anew, names them by it.
		private List<int> m_gameIds = new List<int>();

		public List<GameObject> PlayerUnits
		{
			get { return m_playerUnits; }
		}

		public List<GameObject> PlayerMechs
		{
			get { return m_playerMechs; }
		}

		public void combatInit()
		{
			deinit();
			combat.CombatDispatcher.instance.OnUnitKilled += onUnitKilled;
		}

		public void deinit()
		{
			combat.CombatDispatcher.instance.OnUnitKilled -= onUnitKilled;
			m_entries.Clear();
			m_playerUnits.Clear();
			m_playerMechs.Clear();
			m_enemyUnits.Clear();
			m_enemyStructures.Clear();
			m_mechGameIds.Clear();
			m_gameIds.Clear();
		}

		private Entry add(GameObject obj, bool player, bool structure)
		{
			Entry entry;
			if (!m_entries.TryGetValue(obj.GetInstanceID(), out entry))
			{
				entry = new Entry();
				entry.obj = obj;
				entry.transform = obj.transform;
				entry.unitAi = obj.GetComponent<UnitAI>();
				entry.isStatic = obj.isStatic || entry.unitAi == null || entry.unitAi is EnemyWallAI;
				entry.store.obj = obj;
				entry.store.unitAi = entry.unitAi;
				m_entries[obj.GetInstanceID()] = entry;
				if (!m_gameIds.Contains(obj.GetInstanceID())) m_gameIds.Add(obj.GetInstanceID());
			}
			entry.player = player;
			entry.structure = structure;
			storeEntry(entry);
			return entry;
		}

		private void remove(GameObject obj, List<GameObject> list)
		{
			list.Remove(obj);
			m_entries.Remove(obj.GetInstanceID());
		}

		// A unit killed in battle is out of it: it is no longer a target, nor one of its side.
		private void onUnitKilled(object data)
		{
			combat.CombatDispatcher.UnitKilledData killed = data as combat.CombatDispatcher.UnitKilledData;
			Entry entry;
			if (killed != null && m_entries.TryGetValue(killed.id, out entry))
			{
				m_playerMechs.Remove(entry.obj);
				m_enemyUnits.Remove(entry.obj);
				m_enemyStructures.Remove(entry.obj);
				remove(entry.obj, m_playerUnits);
			}
		}

		public void registerPlayerUnit(GameObject obj)
		{
			add(obj, true, false);
			if (!m_playerUnits.Contains(obj))
			{
				m_playerUnits.Add(obj);
			}
			if (obj.GetComponent<units.MechBodyModule>() != null && !m_playerMechs.Contains(obj))
			{
				m_playerMechs.Add(obj);
				getMechGameId(obj.GetInstanceID());
			}
		}

		public void unregisterPlayerUnit(GameObject obj)
		{
			m_playerMechs.Remove(obj);
			remove(obj, m_playerUnits);
		}

		public void registerEnemyUnit(GameObject obj)
		{
			add(obj, false, false);
			if (!m_enemyUnits.Contains(obj))
			{
				m_enemyUnits.Add(obj);
			}
		}

		public void unregisterEnemyUnit(GameObject obj)
		{
			remove(obj, m_enemyUnits);
		}

		// Walls register with asStructure false: they are enemy objects, but not structures that
		// count towards the defeat of the base.
		public void registerEnemyStructure(GameObject obj, bool asStructure)
		{
			add(obj, false, asStructure);
			if (!m_enemyUnits.Contains(obj))
			{
				m_enemyUnits.Add(obj);
			}
			if (asStructure && !m_enemyStructures.Contains(obj))
			{
				m_enemyStructures.Add(obj);
			}
		}

		public void unregisterEnemyStructure(GameObject obj, bool asStructure)
		{
			m_enemyStructures.Remove(obj);
			remove(obj, m_enemyUnits);
		}

		public void RemoveMechMarker(GameObject marker)
		{
			m_playerUnits.Remove(marker);
			m_entries.Remove(marker.GetInstanceID());
			Object.Destroy(marker, 0.5f);
		}

		public List<GameObject> CopyPlayerUnits()
		{
			return new List<GameObject>(m_playerUnits);
		}

		public List<GameObject> CopyEnemyUnits()
		{
			return new List<GameObject>(m_enemyUnits);
		}

		public Entry getEntry(int id)
		{
			Entry entry;
			if (m_entries.TryGetValue(id, out entry) && entry.obj != null)
			{
				return entry;
			}
			return null;
		}

		public Store getStore(int id)
		{
			Entry entry = getEntry(id);
			return entry != null ? entry.store : null;
		}

		public bool destroyed(int id)
		{
			return getEntry(id) == null;
		}

		// A unit that is switched off (disabled AI or hidden object) neither fights nor counts as
		// armed.
		public bool isInactive(int id)
		{
			Entry entry = getEntry(id);
			return entry == null || !entry.obj.activeSelf || (entry.unitAi != null && !entry.unitAi.enabled);
		}

		// The first object (the first that is not a structure under construction when built is
		// set) of the given template.
		public GameObject getObject(string templateId, bool built)
		{
			foreach (Entry entry in m_entries.Values)
			{
				if (entry.obj != null && templateOf(entry) == templateId && (!built || entry.obj.activeSelf))
				{
					return entry.obj;
				}
			}
			return null;
		}

		public int count(string templateId, bool player, bool enemy, bool structures, bool units)
		{
			int n = 0;
			foreach (Entry entry in m_entries.Values)
			{
				if (entry.obj == null || templateOf(entry) != templateId) continue;
				if (entry.player ? !player : !enemy) continue;
				bool isStructure = entry.structure || (entry.player && m_playerMechs.IndexOf(entry.obj) < 0);
				if (isStructure ? structures : units)
				{
					++n;
				}
			}
			return n;
		}

		// The ids of the player's (player true) or the enemy's objects whose footprint overlaps the
		// circle on the ground plane.
		public List<int> getObjectsInCircle(Vector3 pos, float radius, bool player)
		{
			List<int> result = new List<int>();
			foreach (KeyValuePair<int, Entry> kvp in m_entries)
			{
				Entry entry = kvp.Value;
				if (entry.obj == null || entry.player != player) continue;
				Vector3 delta = entry.store.position - pos;
				delta.y = 0.0f;
				float reach = radius + entry.store.radius;
				if (delta.sqrMagnitude <= reach * reach)
				{
					result.Add(kvp.Key);
				}
			}
			return result;
		}

		// The mech's number in this battle, given in the order the mechs are first seen; replay
		// events name mechs by it.
		public int getMechGameId(int id)
		{
			int gameId;
			if (!m_mechGameIds.TryGetValue(id, out gameId))
			{
				gameId = m_mechGameIds.Count;
				m_mechGameIds[id] = gameId;
			}
			return gameId;
		}

		public int getGameId(int id)
		{
			return m_gameIds.IndexOf(id);
		}

		// The instance id of the object of that number, 0 when there is none (yet).
		public int getInstanceId(int gameId)
		{
			return gameId >= 0 && gameId < m_gameIds.Count ? m_gameIds[gameId] : 0;
		}

		// The instance id of the mech of that number, 0 when there is none (yet).
		public int getMechInstanceId(int gameId)
		{
			foreach (KeyValuePair<int, int> kvp in m_mechGameIds)
			{
				if (kvp.Value == gameId) return kvp.Key;
			}
			return 0;
		}

		public void store()
		{
			List<int> gone = null;
			foreach (KeyValuePair<int, Entry> kvp in m_entries)
			{
				if (kvp.Value.obj == null)
				{
					if (gone == null) gone = new List<int>();
					gone.Add(kvp.Key);
					continue;
				}
				storeEntry(kvp.Value);
			}
			if (gone != null)
			{
				foreach (int id in gone)
				{
					m_entries.Remove(id);
				}
				m_playerUnits.RemoveAll(o => o == null);
				m_playerMechs.RemoveAll(o => o == null);
				m_enemyUnits.RemoveAll(o => o == null);
				m_enemyStructures.RemoveAll(o => o == null);
			}
		}

		private static void storeEntry(Entry entry)
		{
			Store s = entry.store;
			Transform t = entry.transform;
			s.position = t.position;
			s.forward = t.forward;
			s.baseRotation = t.rotation;
			s.bonePosition = t.position;
			Collider collider = entry.obj.collider;
			if (collider != null)
			{
				Vector3 extents = collider.bounds.extents;
				s.radius = Mathf.Max(extents.x, extents.z);
			}
		}

		private static string templateOf(Entry entry)
		{
			if (entry.unitAi != null && entry.unitAi.Template != null)
			{
				return entry.unitAi.Template.Id;
			}
			return entry.obj.name;
		}
	}
}
