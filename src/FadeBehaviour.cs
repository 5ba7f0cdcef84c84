/*
 * Fades every renderer under this GameObject between full strength and hidden, either by driving a
 * shader "_Fade" float or by blending each material colour towards black or towards full
 * transparency. Init captures the original colours and starts fully visible. FadeOut and FadeIn
 * only set a target, and Update moves the current value towards it each frame. Reaching zero
 * deactivates the GameObject, which stops Update until FadeIn or SetValue reactivates it.
 */
using UnityEngine;

public class FadeBehaviour : MonoBehaviour
{
	public FadeType Type;
    public float Speed = 1f;

    private float m_fade;
    private float m_fadeTarget;

    /// <summary>
    /// Colour arrays are filled only for the Color and Alpha types; the Fade type leaves them null
    /// and SetMaterial never reads them then.
    /// </summary>
    private Renderer[] m_renderers;
	private Color[] m_colorsOriginal;
	private Color[] m_colorsFade;

	void Awake()
	{
		Init();
	}

    public void Init()
    {
        m_renderers = gameObject.GetComponentsInChildren<Renderer>();

		if (Type != FadeType.Fade)
		{
			m_colorsOriginal = new Color[m_renderers.Length];
			m_colorsFade = new Color[m_renderers.Length];
			for (int i = 0; i < m_renderers.Length; i++)
			{
				// Read from sharedMaterial before SetMaterial first touches .material, so the
				// captured colour is the asset's colour and not an already faded instance.
				m_colorsOriginal[i] = m_renderers[i].sharedMaterial.color;
				if (Type == FadeType.Color)
				{
					m_colorsFade[i] = Color.black;
				}
				else if (Type == FadeType.Alpha)
				{
					m_colorsFade[i] = new Color(m_colorsOriginal[i].r, m_colorsOriginal[i].g, m_colorsOriginal[i].b, 0f);
				}
			}
		}
        // Starts fully visible, matching the material drawn at full strength.
        m_fadeTarget = m_fade = 1f;
        SetMaterial(1f);
    }
    
	public void FadeOut()
	{
		m_fadeTarget = 0f;
	}

	public void FadeIn()
	{
		m_fadeTarget = 1f;
        Enabled(true);
	}

	void Update()
	{
		if (m_fade != m_fadeTarget)
		{
			// Speed is in fade units per second: with Speed 1 a full fade from 1 to 0 takes about
			// one second, and with Speed 2 about half a second.
			float step = m_fade < m_fadeTarget ? Speed : -Speed;
			m_fade += step * Time.deltaTime;
			// Clamping lets m_fade land exactly on 0 or 1, so the inequality check above stops
			// once the target is reached.
			m_fade = Mathf.Clamp01(m_fade);

            if (m_fade <= 0f)
            {
                Enabled(false);
                return;
            }

            if (m_fade >= 1f)
            {
                SetMaterial(1f);
                return;
            }

			SetMaterial(m_fade);
		}
	}

	/// <summary>
	/// Jumps straight to a value with no animation; for example 0 hides and deactivates at once,
	/// while 0.5 shows a half-faded object.
	/// </summary>
	public void SetValue(float value)
	{
		m_fade = value;
		m_fadeTarget = value;
		SetMaterial(value);
        Enabled(value > 0f ? true : false);
	}

    private void SetMaterial(float value)
    {
        for (int i = 0; i < m_renderers.Length; i++)
        {
            if (Type == FadeType.Fade)
            {
                m_renderers[i].material.SetFloat("_Fade", value);
            }
            else
            {
                m_renderers[i].material.color = Color.Lerp(m_colorsFade[i], m_colorsOriginal[i], value);
            }
        }
    }

    /// <summary>
    /// Deactivating also stops this component's Update, so a hidden object stays still until it is
    /// activated again.
    /// </summary>
    private void Enabled(bool enabled)
    {
        gameObject.SetActive(enabled);
        if (!enabled)
        {
            SetMaterial(0f);    // This is set to remove any previous rendering
        }
    }

	public enum FadeType
	{
		Fade,
		Color,
		Alpha
	}
}
