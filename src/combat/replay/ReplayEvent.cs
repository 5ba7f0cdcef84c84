using System.Collections.Generic;

namespace combat.replay
{
	// One recorded happening of a battle that a replay cannot compute again (a random drop, a
	// death, a blink's outcome): data() is what is stored, play() hands it back to the battle.
	public abstract class ReplayEvent
	{
		public abstract string Type { get; }

		public abstract Dictionary<string, object> data();

		public abstract void play();

		public static ReplayEvent create(string type, Dictionary<string, object> data)
		{
			switch (type)
			{
				case "die": return new Die(System.Convert.ToInt32(data["id"]));
				case "create": return new CreateObject(System.Convert.ToInt32(data["id"]), (string)data["t"],
					new UnityEngine.Vector3(System.Convert.ToSingle(data["x"]), System.Convert.ToSingle(data["y"]), System.Convert.ToSingle(data["z"])));
				case "blink": return new BlinkReturn(System.Convert.ToInt32(data["id"]), System.Convert.ToBoolean(data["o"]));
			}
			return null;
		}
	}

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
			return new Dictionary<string, object> { { "id", m_id } };
		}

		public override void play()
		{
			if (CombatDispatcher.instance.OnReplayDie != null)
			{
				CombatDispatcher.instance.OnReplayDie(m_id);
			}
		}
	}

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
			return new Dictionary<string, object> { { "id", m_id }, { "t", m_template }, { "x", m_position.x }, { "y", m_position.y }, { "z", m_position.z } };
		}

		public override void play()
		{
			if (CombatDispatcher.instance.OnCreateObject != null)
			{
				CombatDispatcher.instance.OnCreateObject(m_id, m_template, m_position);
			}
		}
	}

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
			return new Dictionary<string, object> { { "id", m_id }, { "o", m_overlap } };
		}

		public override void play()
		{
			if (CombatDispatcher.instance.OnReplayBlinkReturn != null)
			{
				CombatDispatcher.instance.OnReplayBlinkReturn(m_id, m_overlap);
			}
		}
	}
}
