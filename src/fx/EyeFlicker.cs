/*
 * Makes an object flicker on and off and then stay visible, driven by ProcessManager callbacks
 * rather than by Update, which Start disables.
 */
using UnityEngine;
using System;
using Engine;

namespace fx
{
public class EyeFlicker : MonoBehaviour
{

    private float m_flickers;
    private float m_maxFlickers;
    private bool m_active;
    private bool m_destroyed;


    public EyeFlicker()
    {
    }

    void Start() 
	{
		useGUILayout = false;
		enabled = false;
        m_destroyed = false;
    }

    void OnDestroy()
    {
        m_destroyed = true;
    }

    public void setActive(bool active)
    {
        if (active) {
            // The integer range gives 8 to 13 toggles.
            m_flickers = UnityEngine.Random.Range(8, 14);
            m_maxFlickers = m_flickers;
			m_active = false;
			gameObject.SetActive(false);
            ProcessManager.instance.addCallback(1.5f, onFlicker);
        }
    }

    void onFlicker(object data)
    {
        // Callbacks outlive the object, so one arriving after destruction is skipped.
        if (m_destroyed || gameObject == null) {
            return;
        }
		
        m_flickers--;
        if (m_flickers <= 0)
        {
            gameObject.SetActive(true);
        }
        else
        {
			// Later toggles wait longer. With 10 toggles, the 9 left after the first give lerp 0.1
			// and a wait clamped to at least 0.02 s; near the end the waits approach 0.1 to 0.25
			// s.
			float lerp = (1.0f - (m_flickers/m_maxFlickers));
            var time = Mathf.Clamp(UnityEngine.Random.Range(0.1f, 0.25f)*lerp, 0.02f,1f);
            ProcessManager.instance.addCallback(time, onFlicker);
            m_active = !m_active;
            gameObject.SetActive(m_active);
        }

    }

}
}
