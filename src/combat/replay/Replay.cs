using System.Collections.Generic;
using net;

namespace combat.replay
{
	// The record of one battle: the events that a replay cannot compute again, each with the
	// battle time it happened at. A fought battle records them; a replayed one plays them back
	// as the battle time passes them.
	public class Replay
	{
		private class Entry
		{
			public float Time;
			public ReplayEvent Event;
		}

		private List<Entry> m_events = new List<Entry>();
		private float m_time = 0.0f;
		private int m_next = 0;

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
			ret["name"] = AttackerName;
			ret["rating"] = AttackerRating;
			ret["rank"] = AttackerRank;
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
