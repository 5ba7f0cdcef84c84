/*
 * Blends an object's colour from source to destination over a given time via UnityUtils.setColor,
 * skipping names in the ignore list. fade sets the range and enables the component; Update
 * disables it when time runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace rendering
{
    public class FadeColor : MonoBehaviour
    {
        public static Color DISABLED_COLOR = new Color(0.2f, 0.2f, 0.2f); // special color

        private static List<string> m_ignoreNameList = new List<string> { "FXGlow" };

        private Color m_source;
        private Color m_destination;

        private float m_timeout;
        private float m_time;

        public void fade(float time, Color source, Color destination)
        {
            m_destination = destination;
            m_source = source;

            m_time = time;
            m_timeout = time;

            this.enabled = true;
            this.useGUILayout = false;
        }

        /// <summary>
        /// When the current fade targets DISABLED_COLOR, starts a half-second fade from it back to
        /// white.
        /// </summary>
        private void Killed()
        {
            if (m_destination == DISABLED_COLOR)
            {
                this.fade(0.5f, DISABLED_COLOR, Color.white);
            }
        }
    
        private void Update()
        {
            float sec = Time.deltaTime;
            m_timeout -= sec;
            // The frame that reaches zero still applies colour with f = 1, so the destination is
            // reached exactly. Example: time 2 after 0.5 s gives timeout 1.5 and f = 0.25.
            if (m_timeout < 0)
            {
                m_timeout = 0;
                this.enabled = false;
            }
    
            float f = 1 - m_timeout / m_time;
            Color diff = Color.Lerp(m_source, m_destination, f);
            UnityUtils.setColor(this.gameObject, diff, "icon", m_ignoreNameList);
        }
    }
}
