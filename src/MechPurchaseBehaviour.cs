/*
 * Plays the full-screen sequence shown after a mech purchase. It is a five-state machine advanced
 * one step per frame in Update. First it waits for the fade in, then it hides the mech bay and
 * waits for a tap. A tap reverses the overlay tweens and slides the mech off screen. Next it fades
 * the glow and smoke effects, and finally it destroys itself once the embers have died out.
 * OnDestroy fires OnComplete, so listeners are told when the object is gone, not when the tap
 * happens.
 */
using UnityEngine;
using world;
using world.ui.mechbay;
using utils;

public class MechPurchaseBehaviour : MonoBehaviour
{
    private const float FADE_TIME = 2.0f;
    private const float FADE_TIME_FX = 0.5f;
    /// <summary>
    /// State ids kept in m_currentState. They only ever advance in this order: FADE_IN, IDLE,
    /// START_FADE_OUT, FADE_FX, COMPLETE.
    /// </summary>
    private const int FADE_IN = 0;
    private const int IDLE = 1;
    private const int START_FADE_OUT = 2;
    private const int FADE_FX = 3;
    private const int COMPLETE = 4;

    /// <summary>
    /// Invoked from OnDestroy, after the delayed Destroy in the COMPLETE state has taken effect.
    /// </summary>
    public WorldDispatcher.onCallback OnComplete;
    /// <summary>
    /// Shared countdown in seconds. It is reloaded with FADE_TIME for the fade in and FADE_TIME_FX
    /// for the effects fade.
    /// </summary>
    private float m_timer;
    private TweenColor m_backgroundLinesTween;
    private TweenAlpha m_backgroundTween;
    private TweenAlpha m_labelTween;
    private TweenColor m_vignetteTween;
    private TweenPosition m_mechAnchorTween;
    private TweenHeight m_topMatteTween;
    private TweenHeight m_bottomMatteTween;
    private GameObject m_tapToComplete;
    private Renderer m_glowRenderer;
    private Renderer m_smokeRenderer;
    private ParticleSystem m_embers;
    private Camera m_camera;
    private int m_currentState;

    void Start()
    {
        m_timer = FADE_TIME;
        m_backgroundTween = gameObject.getTransform("BackgroundMatte").gameObject.GetComponent<TweenAlpha>();
        m_backgroundLinesTween = gameObject.getTransform("BackgroundLines").gameObject.GetComponent<TweenColor>();
        m_vignetteTween = gameObject.getTransform("Vignette").gameObject.GetComponent<TweenColor>();
        m_labelTween = gameObject.getTransform("Label").gameObject.GetComponent<TweenAlpha>();
        m_tapToComplete = gameObject.getTransform("TapToContinueLabel").gameObject;
        m_tapToComplete.SetActive(false);
        m_mechAnchorTween = gameObject.getTransform("MechTemplateAnchor").GetComponent<TweenPosition>();
        m_topMatteTween = gameObject.getTransform("TopMatte").GetComponent<TweenHeight>();
        m_bottomMatteTween = gameObject.getTransform("BottomMatte").GetComponent<TweenHeight>();
        var fx = gameObject.getTransform("FX").gameObject;
        m_glowRenderer = fx.getTransform("Glow").GetComponent<Renderer>();
        m_smokeRenderer = fx.getTransform("Smoke").GetComponent<Renderer>();
        m_embers = fx.getTransform("Embers").GetComponent<ParticleSystem>();
        // The flare layer is fetched and added by type name, and left enabled until the COMPLETE
        // state turns it off again.
        m_camera = GameObject.Find("UICamera Foreground").camera;
        var flares = m_camera.GetComponent("FlareLayer") as Behaviour;
        if (flares == null)
        {
            flares = m_camera.gameObject.AddComponent("FlareLayer") as Behaviour;
        }
        flares.enabled = true;
        m_currentState = FADE_IN;
    }

    void OnDestroy()
    {
        if (OnComplete != null)
        {
            OnComplete();
        }

        m_backgroundLinesTween = null;
        m_backgroundTween = null;
        m_labelTween = null;
        m_vignetteTween = null;
        m_mechAnchorTween = null;
        m_topMatteTween = null;
        m_bottomMatteTween = null;
        m_tapToComplete = null;
        m_glowRenderer = null;
        m_smokeRenderer = null;
        m_embers = null;
        m_camera = null;
    }

    void Update()
    {
        if (m_currentState == FADE_IN)
        {
            m_timer -= Time.deltaTime;

            // When the fade in ends, the mech bay is hidden while the purchase screen covers it.
            // It is shown again in START_FADE_OUT.
            if (m_timer < 0)
            {
                m_currentState = IDLE;
                if (MechBayController.Instance != null)
                {
                    MechBayController.Instance.gameObject.SetActive(false);
                }
            }
        }
        else if (m_currentState == IDLE)
        {
            m_tapToComplete.SetActive(true);
            // Holding the mouse button or any touch counts as a tap. This check runs every frame
            // while idle.
            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                m_currentState = START_FADE_OUT;
                m_timer = FADE_TIME;
                // The overlays start their reverse fade after 1 second and the mattes after 1.25
                // seconds. The mech slide starts at once, so it leaves the screen before the
                // background disappears.
                m_backgroundTween.delay = 1;
                m_backgroundTween.PlayReverse();
                m_labelTween.delay = 1;
                m_labelTween.PlayReverse();
                m_vignetteTween.delay = 1;
                m_vignetteTween.PlayReverse();
                m_backgroundLinesTween.delay = 1;
                m_backgroundLinesTween.PlayReverse();
                m_topMatteTween.delay = 1.25f;
                m_topMatteTween.PlayReverse();
                m_bottomMatteTween.delay = 1.25f;
                m_bottomMatteTween.PlayReverse();
                // ResetToBeginning puts the mech back at x = 0 before it slides to x = 1200 at the
                // same depth.
                m_mechAnchorTween.from = new Vector3(0, 0, -241);
                m_mechAnchorTween.to = new Vector3(1200, 0, -241);
                m_mechAnchorTween.delay = 0;
                m_mechAnchorTween.method = UITweener.Method.EaseOut;
                m_mechAnchorTween.ResetToBeginning();
                m_mechAnchorTween.PlayForward();
                // Stopping emission lets the embers already alive finish, without new ones being
                // spawned.
                m_embers.emissionRate = 0;
            }
        }
        else if (m_currentState == START_FADE_OUT)
        {
            // This state lasts exactly one frame. It hides the tap label, brings back the mech bay
            // and loads the effects fade timer.
            m_currentState = FADE_FX;
            m_tapToComplete.SetActive(false);
            if (MechBayController.Instance != null)
            {
                MechBayController.Instance.gameObject.SetActive(true);
            }
            m_timer = FADE_TIME_FX;    
        }
        else if (m_currentState == FADE_FX)
        {
            m_timer -= Time.deltaTime;
            // t runs from 1 down to 0 over 0.5 seconds. At a timer of 0.25, t = 0.5, so the
            // colours are halfway to their faded values. Color.Lerp clamps t, so the final
            // negative timer gives the fully faded colour.
            var t = m_timer / FADE_TIME_FX;
            // Writing to material gives each renderer its own material instance. sharedMaterial
            // still holds the unfaded colour used as the lerp end point.
            m_glowRenderer.material.color = Color.Lerp(new Color(0, 0, 0, 0), m_glowRenderer.sharedMaterial.color, t);
            // Smoke fades toward a grey whose alpha also shrinks with t.
            m_smokeRenderer.material.color = Color.Lerp(new Color(0.40392157f, 0.40392157f, 0.40392157f, t), m_smokeRenderer.sharedMaterial.color, t);
            if (m_timer < 0)
            {
                m_currentState = COMPLETE;
            }
        }
        else if (m_currentState == COMPLETE)
        {
            var flares = m_camera.GetComponent("FlareLayer") as Behaviour;
            if (flares != null)
            {
                flares.enabled = false;
            }
            // Destruction is delayed by one ember lifetime, so the particles left after emission
            // stopped can expire on screen.
            Destroy(gameObject, m_embers.startLifetime);
        }
    }
}
