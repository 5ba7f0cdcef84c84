/*
 * Drives a rift effect. Initialize finds the Vortex, Waves and Center children and sizes them to
 * the weapon radius, and Update does nothing until Initialize has run. After a half-second deploy
 * it adds one shake at its XZ position and fades the vortex from black to white. OnKilled restarts
 * the fade timer, which stops particle emission, fades the vortex back to black and destroys the
 * object once the longest particle lifetime has passed.
 */
using UnityEngine;
using combat;
using utils;
using System;


public class MagneticRiftFXBehaviour : MonoBehaviour
{
    const float FADE_TIME = 1;

    private GameObject m_vortex;
    private ParticleSystem m_waves;
    private ParticleSystem m_center;
        
    private float m_deployTime;
    private float m_timer;
    private float m_destructionDelay;
    private bool m_killed;
    private bool m_justKilled;
    private bool m_justImpacted;

    // Use this for initialization
    void Start()
    {
        m_timer = FADE_TIME;
        // initializations handled in Initialize function
    }

    public void Initialize(float weaponRadius)
    {
        m_vortex = UnityUtils.getTransform(gameObject, "Vortex").gameObject;
        GameObject wavesGameObject = UnityUtils.getTransform(gameObject, "Waves").gameObject;
        m_waves = wavesGameObject.GetComponent<ParticleSystem>();
        GameObject centerGameObject = UnityUtils.getTransform(gameObject, "Center").gameObject;
        m_center = centerGameObject.GetComponent<ParticleSystem>();

        // With weaponRadius 2, the vortex scale is 2.8 and the wave particles start at size 5.8.
        m_vortex.transform.localScale = UnityEngine.Vector3.one * weaponRadius * 1.4f;
        m_waves.startSize = weaponRadius * 2.9f;
        m_vortex.renderer.material.color = UnityEngine.Color.black;
        m_killed = false;
        // These flags mark one-time actions still pending: kill handling and the impact shake.
        m_justKilled = true;
        m_justImpacted = true;
        m_deployTime = 0.5f;
        // Destruction waits for the longest of FADE_TIME and both particle lifetimes, so particles
        // already emitted can finish; lifetimes of 0.5 and 2.5 give 2.5 s.
        m_destructionDelay = FADE_TIME;
        m_destructionDelay = Math.Max(m_destructionDelay, m_waves.GetComponent<ParticleSystem>().startLifetime);
        m_destructionDelay = Math.Max(m_destructionDelay, m_center.GetComponent<ParticleSystem>().startLifetime);
    }

    public void OnKilled()
    {
        m_killed = true;
        // Restarting the timer lets the closing fade run its full second; a call during deploy is
        // handled once deploy ends.
        m_timer = FADE_TIME;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_vortex == null)
        {
            return;
        }

        m_deployTime -= Time.deltaTime;
        if (m_deployTime <= 0)
        {
            if (m_justImpacted)
            {
                m_justImpacted = false;
                Shake.addShake(new Vector2(transform.position.x, transform.position.z), 0.15f, 0.125f);
            }
            
            m_timer -= Time.deltaTime;
            if (!m_killed)
            {
                if (m_timer > 0)
                {
                    // m_timer / FADE_TIME goes from 1 to 0, so the colour moves from black to
                    // white and stays white once the timer runs out.
                    m_vortex.renderer.material.color = UnityEngine.Color.Lerp(UnityEngine.Color.white, UnityEngine.Color.black, m_timer / FADE_TIME);
                }
            }
            else
            {
                if (m_justKilled)
                {
                    m_justKilled = false;
                    m_waves.enableEmission = false;
                    m_center.enableEmission = false;
                    Destroy(gameObject, m_destructionDelay);
                }
                if (m_timer > 0)
                {
                    m_vortex.renderer.material.color = UnityEngine.Color.Lerp(UnityEngine.Color.black, UnityEngine.Color.white, m_timer / FADE_TIME);
                }
            }
        }
    }
}
