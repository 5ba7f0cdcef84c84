/*
 * Shows a maturity value by pinning a child's Mature animation at a fraction of its length. A
 * value from StateDispatcher.OnMatureAmount is applied in the next Update. A value of 0 instead
 * rewinds from the last shown value to 0 over 0.75 seconds.
 */
using UnityEngine;
using units.states;
namespace units {
public class ExtractModule : MonoBehaviour {

	private const float TIMEOUT = 0.75f;
	private const string ANIM = "Mature";
	private Animation m_animation;
	private int m_id;
	private float m_timeout;
	private float m_nextValue = -1.0f;
	private float m_lastValue = 1.0f;

	public ExtractModule() {
		m_timeout = 0.0f;
		StateDispatcher.instance.OnMatureAmount +=
			new StateDispatcher.OnObjectEvent(onMatureAmount);
	}

	private void Start() {
		this.useGUILayout = false;//prevents errors when destroyed in OnGUI
		Animation[] anims = gameObject.GetComponentsInChildren<Animation>(true);
		foreach (Animation anim in anims) {
			if (anim[ANIM]) {
				anim.Play(ANIM);
				m_animation = anim;
				m_animation.enabled = false;
				m_animation.enabled = true;
				break;
			}
		}
		m_id = gameObject.GetInstanceID();
	}

	private void OnDestroy() {
		StateDispatcher.instance.OnMatureAmount -=
			new StateDispatcher.OnObjectEvent(onMatureAmount);
	}

	private void onMatureAmount(int id, object percent) {
		// The constructor subscribes, so events can arrive before Start sets m_id; the handler
		// fills it in.
		if (m_id == 0) {
			m_id = gameObject.GetInstanceID();
		}
		if (m_id == id) {
			if ((float) percent == 0.0f) {
				m_timeout = TIMEOUT;
			} else  {
				setFrame((float) percent, false);
			}
		}
	}

	protected virtual void Update() {
		if (m_timeout > 0.0f) {
			m_timeout -= Time.deltaTime;
			// With m_lastValue 0.8 and 0.375 seconds left, the frame is 0.5 times 0.8, which is
			// 0.4.
			setFrame(Mathf.Clamp01(m_timeout / TIMEOUT) * m_lastValue, true);
		} else if (m_nextValue >= 0.0f) {
			setFrame(m_nextValue, true);
			m_nextValue = -1.0f;
		}
	}

	private void setFrame(float percent, bool inUpdate) {
		percent = Mathf.Clamp01(percent);
		if (!inUpdate) {
			m_nextValue = percent;
		} else {
			m_animation[ANIM].enabled = true;
			m_animation[ANIM].time = m_animation[ANIM].length * percent;
			m_animation[ANIM].speed = 0.0f;
			// m_lastValue is not updated during a rewind, so the fade keeps its starting value.
			if (m_timeout <= 0.0f) {
				m_lastValue = percent;
			}
		}
	}
}
}
