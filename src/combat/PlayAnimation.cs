using UnityEngine;
using Engine;

namespace combat
{
	// Plays an animation clip on a unit, or the same clip backwards from its end.
	public class PlayAnimation : Event
	{
		private int m_id;
		private string m_clip;
		private bool m_reverse;

		public PlayAnimation(int id, string clip, bool reverse = false)
		{
			m_id = id;
			m_clip = clip;
			m_reverse = reverse;
		}

		public override void execute()
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(m_id);
			if (entry == null || entry.obj.animation == null)
			{
				return;
			}
			AnimationState state = entry.obj.animation[m_clip];
			if (state != null)
			{
				state.speed = m_reverse ? -1.0f : 1.0f;
				state.time = m_reverse ? state.length : 0.0f;
			}
			entry.obj.animation.Play(m_clip);
		}
	}
}
