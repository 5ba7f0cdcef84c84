/*
 * Holds the bar renderer, progress label and panel found under this object, and exposes setters
 * for progress and fade. Each setter skips any part that was not found, and calls made before
 * Start have no effect.
 */
using utils;
using UnityEngine;

public class MetaMapProgressBarBehaviour : MonoBehaviour
{
	public int RenderQueue = 3000;
	
	private Renderer m_bar;
	private UILabel m_progressLabel;
	private UIPanel m_panel;
	private Color m_backgroundColor;
	private Color m_barColor;


	private static readonly Color TRANSPARENT = new Color(0f, 0f, 0f, 0f);

	void Start()
	{
		Transform barTransform = UnityUtils.getTransform(gameObject, "ProgressBar");
		if (barTransform != null)
		{
			m_bar = barTransform.GetComponent<Renderer>();
			m_barColor = m_bar.material.color;
		}

		m_panel = gameObject.GetComponentInChildren<UIPanel>();
		Transform labelTransform = UnityUtils.getTransform(gameObject, "LabelProgress");
		if (labelTransform != null)
		{
			m_progressLabel = labelTransform.GetComponent<UILabel>();
		}
	}

	public void SetProgress(float normalizedValue)
	{
		if (m_bar != null)
		{
            // The value is scaled by 1.1 before reaching the shader, so 0.5 becomes 0.55 and 1.0
            // becomes 1.1.
            m_bar.material.SetFloat("_Fade", normalizedValue * 1.1f);
        }

		if (m_progressLabel != null)
		{
			// The cast truncates, so 0.999 shows "99%".
			m_progressLabel.text = ((int)(normalizedValue * 100f)) + "%";
		}
	}

	public void SetFade(float fade)
	{
		if (m_bar != null)
		{
			// Blends from transparent black to the bar colour captured in Start, together with the
			// panel's alpha.
			m_bar.material.color = Color.Lerp(TRANSPARENT, m_barColor, fade);
		}

		if (m_panel != null)
		{
			m_panel.alpha = fade;
		}
	}
}
