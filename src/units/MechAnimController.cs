using UnityEngine;
using units.states;

namespace units
{
	/// <summary>
	/// Plays a mech's animation clips for the modes the state machines and modules set; a mode set
	/// with a time plays once and falls back to the last looping mode.
	/// </summary>
	public class MechAnimController : MonoBehaviour
	{
		public enum EMode
		{
			Idle,
			Move,
			MoveBackwards,
			Aim,
			Reload,
			Damaged,
			Chosen,
			Selected,
			Deploy,
			Ability01
		}

		public EMode InitialMode = EMode.Idle;

		private int m_id;
		private EMode m_loopMode;
		private float m_timeout;

		private void Start()
		{
			useGUILayout = false;
			m_id = gameObject.GetInstanceID();
			m_loopMode = InitialMode;
			play(InitialMode);
			StateDispatcher.instance.OnSetAnimation += onSetAnimation;
		}

		private void OnDestroy()
		{
			StateDispatcher.instance.OnSetAnimation -= onSetAnimation;
		}

		private void Update()
		{
			if (m_timeout > 0.0f)
			{
				m_timeout -= Time.deltaTime;
				if (m_timeout <= 0.0f)
				{
					play(m_loopMode);
				}
			}
		}

		private void onSetAnimation(int id, EMode mode, bool set, bool time, float seconds)
		{
			if (id != m_id)
			{
				return;
			}
			if (!set)
			{
				// Clearing the looping mode goes back to idle.
				if (mode == m_loopMode && mode != EMode.Idle)
				{
					m_loopMode = EMode.Idle;
					play(m_loopMode);
				}
				return;
			}
			if (time)
			{
				play(mode);
				AnimationState state = gameObject.animation != null ? gameObject.animation[mode.ToString()] : null;
				m_timeout = seconds > 0.0f ? seconds : (state != null && state.length > 0.0f ? state.length : 1.0f);
			}
			else
			{
				m_loopMode = mode;
				m_timeout = 0.0f;
				play(mode);
			}
		}

		private void play(EMode mode)
		{
			if (gameObject.animation != null)
			{
				gameObject.animation.Play(mode.ToString());
			}
		}
	}
}
