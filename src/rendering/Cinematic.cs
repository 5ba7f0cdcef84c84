/*
 * Draws two black letterbox bars that slide onto the screen and later slide off, and hides the HUD
 * while they are shown. One live Cinematic is tracked in a static instance: Create adds it, Start
 * sizes the bars, Update moves them on a countdown, and Close starts the slide-out and forgets the
 * instance. RemoveCinematic closes the cinematic after a timer.
 */
using UI;
using UnityEngine;
using settings;

namespace rendering
{
    public class Cinematic : MonoBehaviour
    {
        private Rect[] m_rects;
        /// <summary>
        /// Y positions the bars slide away from; these stay null until Start runs.
        /// </summary>
        private float[] m_anchors;
        private float m_timeout;
        private float m_height;
        private bool m_fadeIn;
        private bool m_slowOpen;
        private bool m_wide;
        private bool m_showHUD = true;

        private static Cinematic instance = null;

        static public void Create()
        {
            if (instance == null) {
                GameObject cinematic = new GameObject();
                instance = cinematic.AddComponent<Cinematic>();
            }
        }

        static public void Create(bool slowOpen, bool wide)
        {
            // Start reads these flags, so they only take effect on a freshly created instance.
            Create();
            instance.m_slowOpen = slowOpen;
            instance.m_wide = wide;
        }

        private void Start()
        {
            var percentage = m_wide ? 0.23f : ClientSettings.CinematicBorderPercent;
            if (ClientSettings.isWideScreen()) {
                percentage *= ClientSettings.CinematicBorderWideScreenMultiplier;
            }

            m_fadeIn = true;
            m_timeout = (m_slowOpen ? 0.5f : 0.01f); // setting to 0 will cause it to overwrite the slow start cinematic
            // Example: a 1080-pixel screen at 0.23 gives bars 248.4 pixels tall, and both start
            // just off screen, one above and one below.
            m_height = Screen.height*(percentage);
            float width = Screen.width;
            m_anchors = new[] { -m_height, Screen.height };
            m_rects = new[] {
                new Rect (0, -m_height, width, m_height),
                new Rect (0, Screen.height, width, m_height)
            };

            UIDispatcher.Instance.showHud(false);
        }

        static public void Close(bool showHUD)
        {
            if (instance != null) {
                if (instance.m_anchors == null) { // cinematic drawn at once, nothing to close
                    Destroy(instance);
                } else {
                    instance.m_showHUD = showHUD;
                    instance.m_anchors = new[] {
                        0f, Screen.height - instance.m_height
                    };
                    instance.m_fadeIn = false;
                    instance.m_timeout = ClientSettings.CinematicBorderTimeout;
                }
                // Cleared at once, so Create can make a new object while this one is still fading
                // out.
                instance = null;
            }
        }

        void Update()
        {
            if (m_timeout > 0f) {
                m_timeout -= Time.deltaTime;
                if (m_timeout < 0f) {
                    m_timeout = 0f;
                }

                // In the 0.01 fast start, any first frame longer than that clamps the timer to 0,
                // so percentage is 1 and the bars land in place at once. Fading in moves each bar
                // one height inward from its anchor, and fading out moves it one height outward.
                var percentage = 1 - (m_timeout / ClientSettings.CinematicBorderTimeout);
                if (m_fadeIn) {
                    m_rects[0].y = m_anchors[0] + m_rects[0].height*percentage;
                    m_rects[1].y = m_anchors[1] - m_rects[1].height*percentage;
                } else {
                    m_rects[0].y = m_anchors[0] - m_rects[0].height*percentage;
                    m_rects[1].y = m_anchors[1] + m_rects[1].height*percentage;
                }

                // Destroy and quit if we are done fading out
                if (m_timeout == 0f && !m_fadeIn) {
                    Destroy(gameObject);

                    if (m_showHUD) {
                        UIDispatcher.Instance.showHud(true);
                    }
                }
            }
        }

        void OnGUI()
        {
            // The rects are built in Start, so nothing is drawn before it runs.
            if (m_rects == null) {
                return;
            }
            Color col = GUI.color;
            // The white texture tinted black gives solid bars, and the previous colour is restored
            // afterwards.
            GUI.color = Color.black;
            GUI.depth = 0;
            foreach(var rect in m_rects) {
                GUI.DrawTexture(rect, utils.TextureCache.getTexture("UI/white"));
            }
            GUI.color = col;
        }
    }

    public class RemoveCinematic : MonoBehaviour
    {
        public float Timeout;

        void Start()
        {
            useGUILayout = false;
            // The object is destroyed after Timeout seconds, and OnDestroy then closes the current
            // cinematic without bringing the HUD back.
            Destroy(gameObject, Timeout);
        }

        void OnDestroy()
        {
            Cinematic.Close(false);
        }
    }
}
