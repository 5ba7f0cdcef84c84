/*
 * Keeps a duplicate-free set of animation names marked as playing; add ignores names already
 * present and remove drops one.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
namespace world {
public class AnimationStateModule : MonoBehaviour {

	private List<string> m_playing;

	public AnimationStateModule() {
		m_playing = new List<string>();
		useGUILayout = false;
	}

	public void add(string anim) {
		if (!m_playing.Contains(anim)) {
			m_playing.Add(anim);
		}
	}

	public void remove(string anim) {
		m_playing.Remove(anim);
	}

	public bool isPlaying(string anim) {
		return m_playing.Contains(anim);
	}
}
}
