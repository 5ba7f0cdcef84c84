/*
 * create turns a stored entry back into an event by the type string that Replay.serialize saved
 * under "_e", reading the keys that subclass's data() wrote; an unknown type gives null, which
 * Replay.deserialize skips. Each subclass pairs a Type string with data() keys and a create case
 * that reads them back. Die, CreateObject, BlinkReturn and Sync play through dispatcher events and
 * do nothing without a listener. Drop, Move and Ability call Idle directly, and Power places its
 * decoy rig itself.
 */
using System.Collections.Generic;

namespace combat.replay
{
	// One recorded happening of a battle that a replay cannot compute again (a random drop, a
	// death, a blink's outcome, the player's orders, the mechs' damage): data() is what is stored,
	// play() hands it back to the battle. A recorded event names an object by its instance id,
	// which data() stores as the object's number in the battle (ObjectManager.getGameId); a
	// replayed one holds that number, which play() turns into the id of the object made anew.
	public abstract class ReplayEvent
	{
		/// <summary>
		/// Used by data() so that the record holds the number the object keeps across battles, not
		/// this session's instance id.
		/// </summary>
		protected static int store(int id)
		{
			return Engine.ObjectManager.instance.getGameId(id);
		}

		/// <summary>
		/// The reverse of store, applied in play() to a number read back from the record.
		/// </summary>
		protected static int live(int gameId)
		{
			return Engine.ObjectManager.instance.getInstanceId(gameId);
		}

		public abstract string Type { get; }

		public abstract Dictionary<string, object> data();

		public abstract void play();

		public static ReplayEvent create(string type, Dictionary<string, object> data)
		{
			switch (type)
			{
				// The id read here is the stored battle number; play() converts it with live.
				case "die": return new Die(System.Convert.ToInt32(data["id"]));
				case "create": return new CreateObject(System.Convert.ToInt32(data["id"]), (string)data["t"],
					new UnityEngine.Vector3(System.Convert.ToSingle(data["x"]), System.Convert.ToSingle(data["y"]), System.Convert.ToSingle(data["z"])));
				case "blink": return new BlinkReturn(System.Convert.ToInt32(data["id"]), System.Convert.ToBoolean(data["o"]));
				case "sync": return new Sync((string)data["m"]);
				case "drop": return new Drop(data);
				// Move and power keep only x and z, so their y always comes back as 0.
				case "move": return new Move(new UnityEngine.Vector3(System.Convert.ToSingle(data["x"]), 0f, System.Convert.ToSingle(data["z"])));
				case "ability": return new Ability(data);
				case "power": return new Power((string)data["t"], new UnityEngine.Vector3(System.Convert.ToSingle(data["x"]), 0f, System.Convert.ToSingle(data["z"])));
			}
			// Null for an unknown type, so an unrecognized entry is dropped rather than failing
			// the whole replay.
			return null;
		}
	}

	/// <summary>
	/// A recorded death, replayed by passing the object's new instance id to OnReplayDie listeners.
	/// </summary>
	public class Die : ReplayEvent
	{
		private int m_id;

		public Die(int id)
		{
			m_id = id;
		}

		public override string Type { get { return "die"; } }

		public override Dictionary<string, object> data()
		{
			return new Dictionary<string, object> { { "id", store(m_id) } };
		}

		public override void play()
		{
			if (CombatDispatcher.instance.OnReplayDie != null)
			{
				CombatDispatcher.instance.OnReplayDie(live(m_id));
			}
		}
	}

	/// <summary>
	/// An object made during the battle; replay hands live(m_id), the template name and the
	/// position to OnCreateObject listeners.
	/// </summary>
	public class CreateObject : ReplayEvent
	{
		private int m_id;
		private string m_template;
		private UnityEngine.Vector3 m_position;

		public CreateObject(int id, string template, UnityEngine.Vector3 position)
		{
			m_id = id;
			m_template = template;
			m_position = position;
		}

		public override string Type { get { return "create"; } }

		public override Dictionary<string, object> data()
		{
			return new Dictionary<string, object> { { "id", store(m_id) }, { "t", m_template }, { "x", m_position.x }, { "y", m_position.y }, { "z", m_position.z } };
		}

		public override void play()
		{
			if (CombatDispatcher.instance.OnCreateObject != null)
			{
				CombatDispatcher.instance.OnCreateObject(live(m_id), m_template, m_position);
			}
		}
	}

	/// <summary>
	/// A blink's outcome, whether it overlapped, stored under "o" and handed to
	/// OnReplayBlinkReturn.
	/// </summary>
	public class BlinkReturn : ReplayEvent
	{
		private int m_id;
		private bool m_overlap;

		public BlinkReturn(int id, bool overlap)
		{
			m_id = id;
			m_overlap = overlap;
		}

		public override string Type { get { return "blink"; } }

		public override Dictionary<string, object> data()
		{
			return new Dictionary<string, object> { { "id", store(m_id) }, { "o", m_overlap } };
		}

		public override void play()
		{
			if (CombatDispatcher.instance.OnReplayBlinkReturn != null)
			{
				CombatDispatcher.instance.OnReplayBlinkReturn(live(m_id), m_overlap);
			}
		}
	}

	// The mechs' damage as the fought battle's mechs supply it (StateDispatcher.OnGetSync:
	// "mechId_damage:" each); replayed, each mech takes that damage and no more than the next
	// sync's until then (MechBodyModule.onSync, onModifyDamage).
	public class Sync : ReplayEvent
	{
		private string m_mechs;

		/// <summary>
		/// Set by Replay.deserialize to the following Sync so play() knows the damage each mech is
		/// heading for; null on the last sync and on recorded events.
		/// </summary>
		public Sync Next;

		public Sync(string mechs)
		{
			m_mechs = mechs;
		}

		public override string Type { get { return "sync"; } }

		public override Dictionary<string, object> data()
		{
			return new Dictionary<string, object> { { "m", m_mechs } };
		}

		/// <summary>
		/// Parses the recorded string: "7_0.25:9_0:" gives {7: 0.25, 9: 0}; the empty piece after
		/// the trailing colon is dropped, and the invariant culture keeps a dot decimal readable on
		/// any locale.
		/// </summary>
		private Dictionary<int, float> damage()
		{
			Dictionary<int, float> ret = new Dictionary<int, float>();
			foreach (string entry in m_mechs.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = entry.Split('_');
				ret[int.Parse(parts[0])] = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
			}
			return ret;
		}

		public override void play()
		{
			// With no next sync, each mech's cap equals its current damage.
			Dictionary<int, float> next = Next != null ? Next.damage() : new Dictionary<int, float>();
			foreach (KeyValuePair<int, float> mech in damage())
			{
				// The key is a mech id, not an instance id; a result of 0 means no live object,
				// and that mech is skipped.
				int id = Engine.ObjectManager.instance.getMechInstanceId(mech.Key);
				if (units.states.StateDispatcher.instance.OnSync != null && id != 0)
				{
					// Example: mech 7 at 0.25 here and 0.5 in the next sync gives OnSync(id, 0.25,
					// 0.5); a mech absent from the next sync gets 0.25 twice.
					units.states.StateDispatcher.instance.OnSync(id, mech.Value, next.ContainsKey(mech.Key) ? next[mech.Key] : mech.Value);
				}
			}
		}
	}

	// The player's first order: the mechs (id, template, level, damage carried) drop around the point.
	public class Drop : ReplayEvent
	{
		private Dictionary<string, object> m_data;

		/// <summary>
		/// damage is read by index beside mechs, so it needs at least as many entries.
		/// </summary>
		public Drop(UnityEngine.Vector3 ground, List<world.Mech> mechs, List<float> damage)
		{
			List<object> list = new List<object>();
			for (int i = 0; i < mechs.Count; i++)
			{
				list.Add(new Dictionary<string, object> { { "id", mechs[i].Id }, { "template", mechs[i].Template.Id }, { "level", mechs[i].Level }, { "d", damage[i] } });
			}
			m_data = new Dictionary<string, object> { { "x", ground.x }, { "z", ground.z }, { "m", list } };
		}

		public Drop(Dictionary<string, object> data)
		{
			m_data = data;
		}

		public override string Type { get { return "drop"; } }

		public override Dictionary<string, object> data()
		{
			// A copy, so Replay.serialize adding "_t" and "_e" leaves m_data unchanged.
			return new Dictionary<string, object>(m_data);
		}

		public override void play()
		{
			List<world.Mech> mechs = new List<world.Mech>();
			List<float> damage = new List<float>();
			foreach (object o in (List<object>)m_data["m"])
			{
				// Each stored dictionary rebuilds a world.Mech, and its "d" becomes the damage
				// that mech carries into the drop.
				mechs.Add(world.Mech.load(o));
				damage.Add(System.Convert.ToSingle(((Dictionary<string, object>)o)["d"]));
			}
			Idle.drop(new UnityEngine.Vector3(System.Convert.ToSingle(m_data["x"]), 0f, System.Convert.ToSingle(m_data["z"])), mechs, damage);
		}
	}

	// A later order: the mechs go to the point.
	public class Move : ReplayEvent
	{
		private UnityEngine.Vector3 m_ground;

		public Move(UnityEngine.Vector3 ground)
		{
			m_ground = ground;
		}

		public override string Type { get { return "move"; } }

		public override Dictionary<string, object> data()
		{
			return new Dictionary<string, object> { { "x", m_ground.x }, { "z", m_ground.z } };
		}

		public override void play()
		{
			Idle.move(m_ground);
		}
	}

	// A mech's special ability run over the points dragged.
	public class Ability : ReplayEvent
	{
		private int m_id;
		private List<UnityEngine.Vector3> m_points = new List<UnityEngine.Vector3>();

		public Ability(int id, List<units.DragSelector.Target> targets)
		{
			m_id = id;
			// Only the dragged positions are kept; the rest of each target is rebuilt from the
			// position alone.
			foreach (units.DragSelector.Target t in targets) m_points.Add(t.position);
		}

		public Ability(Dictionary<string, object> data)
		{
			m_id = System.Convert.ToInt32(data["id"]);
			foreach (object p in (List<object>)data["p"])
			{
				List<object> xz = (List<object>)p;
				// Each point is stored as an [x, z] pair, so y comes back as 0.
				m_points.Add(new UnityEngine.Vector3(System.Convert.ToSingle(xz[0]), 0f, System.Convert.ToSingle(xz[1])));
			}
		}

		public override string Type { get { return "ability"; } }

		public override Dictionary<string, object> data()
		{
			List<object> points = new List<object>();
			foreach (UnityEngine.Vector3 p in m_points) points.Add(new List<object> { p.x, p.z });
			// The mech is stored by its battle number, which play() turns into the new instance
			// id.
			return new Dictionary<string, object> { { "id", store(m_id) }, { "p", points } };
		}

		public override void play()
		{
			List<units.DragSelector.Target> targets = new List<units.DragSelector.Target>();
			foreach (UnityEngine.Vector3 p in m_points) targets.Add(new units.DragSelector.Target(p));
			Idle.useAbility(live(m_id), targets);
		}
	}

	// A support power used, and where its decoy rig (if it has one) stood.
	public class Power : ReplayEvent
	{
		private string m_id;
		private UnityEngine.Vector3 m_position;

		public Power(string id, UnityEngine.Vector3 position)
		{
			m_id = id;
			m_position = position;
		}

		public override string Type { get { return "power"; } }

		public override Dictionary<string, object> data()
		{
			// The position is Vector3.zero when the power has no decoy rig, as SupportPowersUI.use
			// records it.
			return new Dictionary<string, object> { { "t", m_id }, { "x", m_position.x }, { "z", m_position.z } };
		}

		public override void play()
		{
			settings.PowerTemplate template;
			// A power without a decoy rig, or an id missing from PowerTemplates, does nothing on
			// replay.
			if (settings.PowerTemplate.PowerTemplates.TryGetValue(m_id, out template) && template.DecoyRig != null)
			{
				// Passing the recorded position puts the rig where the fought battle placed it
				// instead of beside the mechs.
				SupportPowersUI.decoy(template, m_position);
			}
		}
	}
}
