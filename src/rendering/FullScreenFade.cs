/*
 * Draws a full-screen colour overlay in OnGUI whose alpha rises for a fade out or falls for a fade
 * in over Seconds, with an optional rotating spinner. Each static factory creates a GameObject
 * named NAME, adds a subclass, sets its fields and calls Update once. update counts Timeout down
 * by a fixed 1/60 at most once per frame after any initial delay, and Update calls done when it
 * reaches zero; done loads a level, runs a callback, or destroys the object, depending on the
 * subclass. Each Update also reports the overlay alpha to FadeDispatcher.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Engine;
using utils;

namespace rendering
{
    public class FullScreenFade : MonoBehaviour
    {
        public const float SCENE_FADE_TIME = 0.4f;
        private const string NAME = "FullScreenFade";
        public string Destination;
        public float Seconds;
        public float Timeout;
        public bool DrawSpinner;
        private Rect m_screen;
        private Rect m_spinner;
        private Vector2 m_pivot;
        private Color m_color;
        private Color m_sColor;
        private int m_lastUpdate;
        private bool m_contextChange;
        private float m_initialDelay;
        private float m_spinnerTime;

        /// <summary>
        /// Rects use the screen size when the component is constructed. Example at 1920x1080:
        /// spinner at (902.4, 507.6), 115.2 square, pivot (960, 565.2).
        /// </summary>
        protected FullScreenFade()
        {
            m_screen = new Rect(0, 0, Screen.width, Screen.height);

            float ratio = 0.06f;
            m_spinner = new Rect(Screen.width * (0.5f - ratio * 0.5f), Screen.height * (0.5f - ratio * 0.5f), Screen.width * ratio, Screen.width * ratio);
            m_pivot = new Vector2(m_spinner.xMin + m_spinner.width * 0.5f, m_spinner.yMin + m_spinner.height * 0.5f);
            m_color = Color.black;
            m_sColor = Color.white;

            // -1 matches no frame count, so the first update always counts down.
            m_lastUpdate = -1;
        }

        public static void DestroyAllFades()
        {
            // Every fade object is destroyed, including several concurrent fades.
            FullScreenFade[] fades = FindObjectsOfType<FullScreenFade>();

            foreach (FullScreenFade fade in fades)
            {
                // Only objects named NAME are destroyed, each with its whole GameObject.
                if (fade.gameObject.name == NAME)
                {
                    GameObject.Destroy(fade.gameObject);
                }
            }
        }

        /// <summary>
        /// Matches any object named NAME, not only ones made here.
        /// </summary>
        public static bool ActivelyFading()
        {
            return GameObject.Find(NAME) != null;
        }

        public static void FadeOut(string destination, float seconds, bool contextChange)
        {
            GameObject go = new GameObject();
            go.name = NAME;
            FullScreenFade fade = go.AddComponent<FullScreenFadeOut>();
            // Seconds and Timeout start equal, so alpha begins at 0 for a fade out and 1 for a
            // fade in.
            fade.Seconds = fade.Timeout = seconds;
            fade.Destination = destination;
            fade.m_contextChange = contextChange;
            // Calling Update now means a zero-second fade runs done at once.
            fade.Update();
        }

        public delegate void OnEvent();

        public static void FadeOut(OnEvent callback, float seconds, bool contextChange, bool drawSpinner = false)
        {
            FadeOut(callback, seconds, Color.black, contextChange, drawSpinner);
        }

        public static void FadeOut(OnEvent callback, float seconds, Color fadeColor, bool contextChange, bool drawSpinner = false)
        {
            GameObject go = new GameObject();
            go.name = NAME;
            FullScreenFadeOutToCallback fade = go.AddComponent<FullScreenFadeOutToCallback>();
            fade.Seconds = fade.Timeout = seconds;
            fade.Callback = callback;
            fade.DrawSpinner = drawSpinner;
            fade.m_contextChange = contextChange;
            fade.m_color = fadeColor;
            fade.Update();
        }

        public static void FadeOutInfinite(OnEvent callback, float seconds, Color fadeColor, bool contextChange)
        {
            GameObject go = new GameObject();
            go.name = NAME;
            FullScreenFadeOutInfiniteToCallback fade = go.AddComponent<FullScreenFadeOutInfiniteToCallback>();
            fade.Seconds = fade.Timeout = seconds;
            fade.Callback = callback;
            fade.m_contextChange = contextChange;
            fade.m_color = fadeColor;
            fade.Update();
        }

        public static GameObject FadeIn(float seconds, bool contextChange, bool drawSpinner = false)
        {
            return FadeIn(seconds, 0, Color.black, contextChange, drawSpinner);
        }

        public static GameObject FadeIn(float seconds, float initialDelay, bool contextChange, bool drawSpinner = false)
        {
            return FadeIn(seconds, initialDelay, Color.black, contextChange, drawSpinner);
        }

        public static GameObject FadeIn(float seconds, float initialDelay, Color fadeColor, bool contextChange, bool drawSpinner = false)
        {
            GameObject go = new GameObject();
            go.name = NAME;
            FullScreenFade fade = go.AddComponent<FullScreenFadeIn>();
            fade.Seconds = fade.Timeout = seconds;
            fade.DrawSpinner = drawSpinner;
            fade.m_contextChange = contextChange;
            fade.m_color = fadeColor;
            fade.m_initialDelay = initialDelay;
            fade.Update();
            return go;
        }
    
        private void Update()
        {
            // An exact compare works because update clamps Timeout to 0.
            if (Timeout == 0)
            {
                done();
            }

            // Reports m_color.a, which draw sets, so it reflects the last drawn alpha, or the fade
            // colour's own alpha before any draw.
            if (FadeDispatcher.Instance.OnFade != null)
            {
                FadeDispatcher.Instance.OnFade(m_color.a, m_contextChange);
            }
        }

        protected virtual void OnGUI() { }

        protected void update()
        {
            //update delta time with paused time.
            //hack to unpause game with slowly decending fade in.
            float deltaTime = Time.deltaTime;
            // When paused with zero delta, 1/60 is used so the initial delay still runs out.
            if (deltaTime == 0 && ProcessManager.Paused)
                deltaTime = 1.0f / 60.0f;

            m_initialDelay -= deltaTime;

            if (m_initialDelay > 0)
            {
                return;
            }

            // OnGUI can run several times a frame, so the frame check limits the countdown to once
            // per frame. The step is a fixed 1/60, so time is counted in frames: 0.4 s takes 24
            // frames.
            if (Timeout > 0 && Time.frameCount != m_lastUpdate)
            {
                m_lastUpdate = Time.frameCount;
                float deltaTime2 = 1.0f / 60.0f;
                Timeout -= deltaTime2;
                if (Timeout <= 0)
                {
                    Timeout = 0;
                }
            }
        }

        protected void draw()
        {
            // Spinner and overlay share the clamped alpha.
            float alpha = Mathf.Clamp01(this.getAlpha());
            m_sColor.a = m_color.a = alpha;

            Color oldColor = GUI.color;
            GUI.color = m_color;
            GUI.depth = 0;
            GUI.DrawTexture(this.m_screen, TextureCache.getTexture("UI/white"));

            // Just draw a basic black screen if we are not drawing our modded spinner.
            if ( !DrawSpinner) 
            {
                GUI.color = oldColor;
                return;
            }
            
            GUI.color = this.m_sColor;
            Matrix4x4 matrix = GUI.matrix;
            // Advances 3.2 degrees per draw call, not per second.
            m_spinnerTime += 16.0f * 0.2f;
            GUIUtility.RotateAroundPivot(m_spinnerTime, m_pivot);
            GUI.DrawTexture(this.m_spinner, TextureCache.getTexture("UI/Textures/Loading_Spinner"));
            // Restores the matrix so the rotation does not affect later GUI drawing.
            GUI.matrix = matrix;
            GUI.color = oldColor;
        }

        protected virtual float getAlpha()
        {
            return 1.0F;
        }

        protected virtual void done()
        {

        }
    }

    public class FullScreenFadeOut : FullScreenFade
    {
        public FullScreenFadeOut() { }

        protected override float getAlpha()
        {
            // Example: Seconds 0.4 and Timeout 0.1 gives alpha 0.75.
            return 1 - Timeout / Seconds;
        }

        protected override void done()
        {
            // Loads the Destination scene once the overlay is fully opaque.
            Application.LoadLevel(this.Destination);
        }

        protected override void OnGUI()
        {
            this.update();
            this.draw();
        }
    }

    public class FullScreenFadeIn : FullScreenFade
    {
        public FullScreenFadeIn() { }
        protected override float getAlpha()
        {
            return Timeout / Seconds;
        }

        protected override void done()
        {
            Destroy(this.gameObject);
        }

        protected override void OnGUI()
        {
            // Drawing before the countdown shows the current alpha first, whereas a fade out
            // counts down before drawing.
            this.draw();
            this.update();
        }
    }

    public class FullScreenFadeOutToCallback : FullScreenFadeOut
    {
        public OnEvent Callback;

        public FullScreenFadeOutToCallback() { }

        protected override void done()
        {
            if (this.Callback != null)
            {
                this.Callback();
            }
            // The callback runs, then the object is destroyed, so it runs once.
            Destroy(this.gameObject);
        }
    }

    public class FullScreenFadeOutInfiniteToCallback : FullScreenFadeOut
    {
        public OnEvent Callback;

        public FullScreenFadeOutInfiniteToCallback() { }

        /// <summary>
        /// The object stays, so the callback runs on every later Update while the opaque overlay
        /// remains.
        /// </summary>
        protected override void done()
        {
            if (this.Callback != null)
            {
                this.Callback();
            }
        }
    }
}
