/*
 * Swaps the blink material onto this object's renderers and animates the shader's "_Fade" and
 * "_Center" values for a teleport effect. Initialize must run first: it copies each renderer's
 * material into a blink material, spawns a start effect and begins fading out at the current
 * position. FadeIn is called later, once the object has moved, and fades back in while spawning
 * start and explosion effects. Update runs a small state machine keyed on m_currentState and
 * m_timeout, and after fade-in waits three seconds before removing this component. OnDestroy then
 * puts back the original materials and shows the weapon again.
 */
using UnityEngine;
using System.Collections.Generic;
using utils;

public class BlinkFXBehaviour : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of each fade. Initialize also uses it as the red channel of _BlinkColor.
    /// </summary>
    private const float FADE_TIME = 0.25f;
    
    /// <summary>
    /// States for Update. IDLE does nothing. FADE_OUT and FADE_IN each run for FADE_TIME.
    /// DEATH_DELAY waits before the component removes itself.
    /// </summary>
    private const int IDLE = 0;
    private const int FADE_IN = 1;
    private const int FADE_OUT = 2;
    private const int DEATH_DELAY = 3;

    private GameObject m_sourceFX;
    private GameObject m_targetFX;

    private GameObject m_explosionFX;
    private GameObject m_blinkFXStartTemplate;
    private GameObject m_explosionFXTemplate;

    private GameObject m_weaponObj;

    private List<Renderer> m_renderers;
    /// <summary>
    /// Original materials, kept at the same index as their renderer in m_renderers so OnDestroy can
    /// pair each renderer with its own material.
    /// </summary>
    private List<Material> m_materialsOriginal;

    private float m_timeout;
    private int m_currentState;

    private int m_lutIndex;

    private Vector3 m_direction;
    private Vector3 m_sourcePosition;
    private Vector3 m_targetPosition;

    public BlinkFXBehaviour()
    {

    }

    /// <summary>
    /// Must run before FadeIn or OnDestroy, because it builds m_renderers and m_materialsOriginal.
    /// It ends by starting the fade-out at the current position.
    /// </summary>
    public void Initialize(Vector3 direction, int lutIndex)
    {
        m_direction = direction;
        m_lutIndex = lutIndex;

        m_renderers = new List<Renderer>();
        m_materialsOriginal = new List<Material>();

        string[] ignores = new string[] { "fx", "icon", "lut" };
        // Only the renderers this call returns, given the ignore list, are swapped here and
        // restored later.
        UnityUtils.getRenderers(gameObject, ref m_renderers, new List<string>(), ignores);

        Material mat = MaterialCache.getMaterial("Mechs/MechGamma01/Materials/MechGammaBlinkFX");

        foreach (Renderer renderer in m_renderers)
        {
            Material oldMat = renderer.material;
            // Each renderer gets its own copy of the blink material. That copy then takes over the
            // old material's properties, so per-renderer values carry into the blink shader.
            renderer.material = (Material)Instantiate(mat);
            renderer.material.CopyPropertiesFromMaterial(oldMat);
            m_materialsOriginal.Add(oldMat);

            renderer.material.SetColor("_BlinkColor", new Color(FADE_TIME, 0.5f, 1.0f));
            renderer.material.SetFloat("_DistScale", 4.0f);
        }

        m_timeout = FADE_TIME;
        SetFade(0);

        Transform weapon = UnityUtils.getTransformContainsName(gameObject, "Weapon_");
        if(weapon != null)
        {
            m_weaponObj = weapon.gameObject;
        }

        m_blinkFXStartTemplate = TemplateCache.getTemplate("fx:prefabs/misc/BlinkFXInitialization");
        m_explosionFXTemplate = TemplateCache.getTemplate("fx:prefabs/misc/BlinkFXExplosion");
        
        if(m_blinkFXStartTemplate != null)
        {
            m_sourceFX = (GameObject)Instantiate(m_blinkFXStartTemplate);
            UnityUtils.SetLUT(m_sourceFX, m_lutIndex, 1.0f);
            // The start effect removes itself after 2 seconds, whether or not FadeIn has run.
            Destroy(m_sourceFX, 2.0f);
        }

        m_sourcePosition = transform.position;

        FadeOut();
    }

    private void Update()
    {
        // IDLE neither counts down nor changes the fade, so after a fade-out the object stays
        // fully faded until FadeIn is called.
        if(m_currentState == IDLE) return;

        m_timeout -= Time.deltaTime;

        switch(m_currentState)
        {
            case FADE_OUT:
                {
                    if(m_timeout >= 0.0f)
                    {
                        // The fade rises from 0 to 1 as the timeout runs out. With 0.1 s left, 1 -
                        // 0.1/0.25 = 0.6.
                        float fade = m_timeout / FADE_TIME;
                        SetFade(1.0f - fade);
                    }
                    else
                    {
                        SetFade(1.0f);
                        m_currentState = IDLE;
                    }
                }
                break;
            case FADE_IN:
                {
                    if(m_timeout >= 0.0f)
                    {
                        float fade = m_timeout / FADE_TIME;
                        // This is the reverse of the fade-out: the value is 1 when the fade-in
                        // starts and reaches 0 when the timeout is used up.
                        SetFade(fade);
                    }
                    else
                    {
                        if(m_weaponObj != null)
                        {
                            m_weaponObj.SetActive(true);
                        }

                        SetFade(0);
                        m_currentState = DEATH_DELAY;
                        m_timeout = 3.0f;
                    }
                }
                break;
            case DEATH_DELAY:
                {
                    if(m_timeout <= 0.0f)
                    {
                        // Removes only this component, not the GameObject. That triggers
                        // OnDestroy, which restores the original materials.
                        Destroy(this);
                    }
                }
                break;
        }
    }

    private void SetFade(float value)
    {
        foreach(Renderer renderer in m_renderers)
        {
            renderer.material.SetFloat("_Fade", value);
        }
    }

    private void SetCenter(Vector3 center)
    {
        foreach(Renderer renderer in m_renderers)
        {
            renderer.material.SetVector("_Center", center);
        }
    }

    public void FadeOut()
    {
        if(m_weaponObj != null)
        {
            m_weaponObj.SetActive(false);
        }

        m_timeout = FADE_TIME;
        m_currentState = FADE_OUT;

        // The effect center sits 2 units up and 2.5 units along the blink direction. For example,
        // source (0,0,0) with direction (1,0,0) gives (2.5,2,0).
        Vector3 center = m_sourcePosition + (Vector3.up * 2.0f);
        center += (m_direction * 2.5f);

        if(m_sourceFX != null)
        {
            m_sourceFX.transform.position = center;
        }

        SetCenter(center);
    }

    /// <summary>
    /// Expects the object to have already moved. It reads the new position as the target and places
    /// the center 2.5 units behind it, against the blink direction.
    /// </summary>
    public void FadeIn()
    {
        m_timeout = FADE_TIME;
        m_currentState = FADE_IN;

        m_targetPosition = transform.position;

        if(m_blinkFXStartTemplate != null)
        {
            m_targetFX = (GameObject)Instantiate(m_blinkFXStartTemplate);
            UnityUtils.SetLUT(m_targetFX, m_lutIndex, 1.0f);
            Destroy(m_targetFX, 3.0f);
        }

        if(m_explosionFXTemplate != null)
        {
            m_explosionFX = (GameObject)Instantiate(m_explosionFXTemplate);
            UnityUtils.SetLUT(m_explosionFX, m_lutIndex, 1.0f);
            Destroy(m_explosionFX, 3.0f);
        }

        Vector3 center = m_targetPosition + (Vector3.up * 2.0f);
        center -= (m_direction * 2.5f);

        SetCenter(center);

        if(m_targetFX != null)
        {
            m_targetFX.transform.position = center;
        }

        if(m_explosionFX != null)
        {
            // The explosion sits 2 units above the target with no offset along the direction.
            m_explosionFX.transform.position = m_targetPosition + (Vector3.up * 2.0f);
        }
    }

    void OnDestroy()
    {
        // Relies on m_materialsOriginal matching m_renderers index for index, as Initialize built
        // them.
        for(int i = 0; i < m_renderers.Count; ++i)
        {
            m_renderers[i].material = m_materialsOriginal[i];
        }

        if(m_weaponObj != null)
        {
            m_weaponObj.SetActive(true);
        }
    }
}
