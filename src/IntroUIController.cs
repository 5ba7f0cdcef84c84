/*
 * Plays a series of localized intro lines on one label. Each line fades in, stays up, then fades
 * out before the next one starts. Update loads the lines on its first frame and runs a countdown.
 * When the countdown expires, FadeNextLabel either shows the next line or hides the current one. A
 * skip hint appears ten seconds after Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IntroUIController : MonoBehaviour
{
    private const float FADE_TIME = 0.5f;
    private const float VISIBLE_TIME = 7.0f;

    private List<string> m_stringList;
    private UILabel m_uiLabel;
    private TweenAlpha m_labelTween;
    private bool m_isVisible = false;
    private float m_timeOut;

    private int m_currentStringIndex;

    void Start()
    {
        m_stringList = new List<string>();
        m_timeOut = 0.0f;
        m_uiLabel = utils.UnityUtils.getTransform(this.gameObject, "Label").GetComponent<UILabel>();
        utils.NGUIUtils.setLabel(gameObject, "SkipLabel", Localizer.lookup("intro", "skip"));
        m_labelTween = m_uiLabel.gameObject.AddComponent<TweenAlpha>();
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        panel.SetAnchor(utils.NGUIUtils.UiCam.transform);
        Invoke("ShowSkipHint", 10);
    }
  
    void Update()
    {
        string line = string.Empty;
        int i = 0;
        // Lines are read from the keys overlay0, overlay1 and so on, stopping at the first key
        // that is missing.
        if (m_stringList.Count == 0)
        {
            while (Localizer.exists("intro", "overlay" + i))
            {
                line = Localizer.lookup("intro", "overlay" + i++);
                m_stringList.Add(line);
            }
            // Each line gets one hold plus a fade in and a fade out. Three lines give 3 * (7 + 0.5
            // * 2) = 24 seconds.
            TitleInstance.CinematicTimeout = m_stringList.Count * (VISIBLE_TIME + FADE_TIME * 2);
            // allow skipping of the trailer timeout after 10 seconds.
            TitleInstance.RemainUnSkipCinematicTime = 10.0f;
           
        }

        m_timeOut -= Time.deltaTime;
        // m_timeOut starts at zero, so the first line fades in on the first frame. After the last
        // line is shown, the index equals the count and no further fade runs.
        if (m_timeOut < 0.0f && m_currentStringIndex < m_stringList.Count)
        {
            FadeNextLabel();
        }
    }

    private void FadeNextLabel()
    {
        // The tween always goes from 0 to 1 alpha. Playing it forward fades the label in and
        // playing it in reverse fades it out.
        m_isVisible = !m_isVisible;
        m_labelTween.enabled = true;
        m_labelTween.duration = FADE_TIME;
        m_labelTween.from = 0;
        m_labelTween.to = 1;

        if (m_isVisible)
        {
            // The hold time includes the 0.5 second fade in, because both start together.
            m_timeOut = VISIBLE_TIME;
            m_uiLabel.text = m_stringList[m_currentStringIndex++];
            m_labelTween.PlayForward();
        }
        else
        {
            m_timeOut = FADE_TIME;
            m_labelTween.PlayReverse();
        }
    }

    private void ShowSkipHint()
    {
        utils.UnityUtils.getTransform(this.gameObject, "SkipLabel").gameObject.SetActive(true);
    }
}
