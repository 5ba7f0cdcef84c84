using System.Collections.Generic;
using net;

namespace combat.replay
{
	// The record of one battle: the events that a replay cannot compute again, each with the
	// battle time it happened at. A fought battle records them; a replayed one plays them back
	// as the battle time passes them; its length is the fought battle's, at which it ends. Each
	// second a fought battle records the mechs' damage (Sync) when it has changed.
	public class Replay
	{
		private const float SYNC_SECONDS = 1.0f;

		private class Entry
		{
			public float Time;
			public ReplayEvent Event;
		}

		private List<Entry> m_events = new List<Entry>();
		private float m_time = 0.0f;
		private int m_next = 0;
		private float m_length = 0.0f;
		private float m_sync = 0.0f;
		private string m_synced = string.Empty;

		public string AttackerName = string.Empty;
		public string AttackerRating = string.Empty;
		public string AttackerRank = string.Empty;

		public void updateTime(float time)
		{
			m_time += time;
			if (CombatState.Mode == CombatState.EMode.Replay)
			{
				while (m_next < m_events.Count && m_events[m_next].Time <= m_time)
				{
					m_events[m_next++].Event.play();
				}
			}
			else if (m_time >= m_sync)
			{
				m_sync = m_time + SYNC_SECONDS;
				object mechs = string.Empty;
				if (units.states.StateDispatcher.instance.OnGetSync != null)
				{
					units.states.StateDispatcher.instance.OnGetSync(0, ref mechs);
				}
				if ((string)mechs != string.Empty && (string)mechs != m_synced)
				{
					m_synced = (string)mechs;
					addEvent(new Sync(m_synced));
				}
			}
		}

		// A replay has played to the end of the battle it was recorded from.
		public bool Over
		{
			get { return m_next >= m_events.Count && m_time >= m_length; }
		}

		public void addEvent(ReplayEvent evnt)
		{
			Entry entry = new Entry();
			entry.Time = m_time;
			entry.Event = evnt;
			m_events.Add(entry);
		}

		public void addEvent<T>(T evnt) where T : ReplayEvent
		{
			addEvent((ReplayEvent)evnt);
		}

		public Dictionary<string, object> serialize()
		{
			List<object> events = new List<object>(m_events.Count);
			foreach (Entry entry in m_events)
			{
				Dictionary<string, object> e = entry.Event.data();
				e["_t"] = entry.Time;
				e["_e"] = entry.Event.Type;
				events.Add(e);
			}
			Dictionary<string, object> ret = new Dictionary<string, object>();
			ret["events"] = events;
			ret["length"] = m_time;
			// The attacker is the player who fought it.
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
			ret["name"] = net.CYTATEC.instance.getUserName();
			ret["rating"] = player.Rating.ToString();
			ret["rank"] = player.CommandRank.ToString();
			return ret;
		}

		public static Replay deserialize(Dictionary<string, object> data)
		{
			Replay replay = new Replay();
			if (data == null)
			{
				return replay;
			}
			replay.AttackerName = data.ContainsKey("name") ? System.Convert.ToString(data["name"]) : string.Empty;
			replay.AttackerRating = data.ContainsKey("rating") ? System.Convert.ToString(data["rating"]) : string.Empty;
			replay.AttackerRank = data.ContainsKey("rank") ? System.Convert.ToString(data["rank"]) : string.Empty;
			replay.m_length = data.ContainsKey("length") ? System.Convert.ToSingle(data["length"]) : 0.0f;
			Sync last = null;
			List<object> events = data.ContainsKey("events") ? data["events"] as List<object> : null;
			if (events != null)
			{
				foreach (object o in events)
				{
					Dictionary<string, object> e = o as Dictionary<string, object>;
					ReplayEvent evnt = e != null ? ReplayEvent.create((string)e["_e"], e) : null;
					if (evnt != null)
					{
						Entry entry = new Entry();
						entry.Time = System.Convert.ToSingle(e["_t"]);
						entry.Event = evnt;
						replay.m_events.Add(entry);
						if (evnt is Sync)
						{
							if (last != null) last.Next = (Sync)evnt;
							last = (Sync)evnt;
						}
					}
				}
			}
			return replay;
		}

		// Fetches the battle named by key (as the player uid sees it; tag says where the request
		// came from: "atk", "def", "mm", "url") and plays it on the base it was fought on.
		public static void play(string key, int uid, string tag)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("key", key);
			args.Add("uid", uid);
			args.Add("tag", tag);
			ResponsePromise promise = CYTATEC.instance.call("replay", "get", args);
			promise.onSuccess = delegate(object response)
			{
				Dictionary<string, object> result = response as Dictionary<string, object>;
				if (result == null || !result.ContainsKey("user"))
				{
					return;
				}
				CombatState.Replay = deserialize(result.ContainsKey("replay") ? result["replay"] as Dictionary<string, object> : null);
				CombatState.Mode = CombatState.EMode.Replay;
				LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Replay, result["user"]);
			};
		}
	}
}
