// Stand-in for Unity's rendering, animation, particle and audio components: they hold their settings
// and draw, animate and play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_shared;
        Material m_instance;
        int m_instanceOwner;   // instance id of the renderer the instance was made for; a copied renderer makes its own

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_shared; }
            set { m_shared = value; m_instance = null; }
        }

        // Like Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_instance == null || m_instanceOwner != GetInstanceID())
                {
                    m_instance = m_shared == null ? new Material(Shader.Find("Diffuse")) : new Material(m_shared) { name = m_shared.name + " (Instance)" };
                    m_shared = m_instance;
                    m_instanceOwner = GetInstanceID();
                }
                return m_instance;
            }
            set
            {
                m_shared = m_instance = value;
                m_instanceOwner = GetInstanceID();
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        int m_meshOwner;

        // Like Unity, reading mesh gives this filter its own copy (an empty mesh if there is none).
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null || m_meshOwner != GetInstanceID())
                {
                    if (m_mesh == null) m_mesh = new Mesh();
                    else { string n = m_mesh.name; m_mesh = Object.Instantiate(m_mesh); m_mesh.name = n + " Instance"; }
                    m_meshOwner = GetInstanceID();
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                m_meshOwner = GetInstanceID();
            }
        }
    }

    public class Camera : Behaviour
    {
        const float FieldOfView = 60f, Near = 0.3f, Far = 1000f;

        bool m_customProjection;
        Matrix4x4 m_projection;

        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                Camera[] cameras = Object.FindObjectsOfType<Camera>();
                foreach (Camera c in cameras)
                    if (c.gameObject != null && c.gameObject.tag == "MainCamera") return c;
                // Unlike Unity, which returns null when no camera is tagged MainCamera, this stub
                // falls back to the first camera it finds.
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_customProjection) return m_projection;
                float f = 1f / (float)Math.Tan(FieldOfView * Math.PI / 360.0);
                return new Matrix4x4
                {
                    m00 = f / aspect, m11 = f,
                    m22 = -(Far + Near) / (Far - Near), m23 = -2f * Far * Near / (Far - Near),
                    m32 = -1f
                };
            }
            set { m_projection = value; m_customProjection = true; }
        }

        // A perspective camera at the transform, looking along its forward axis.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float t = (float)Math.Tan(FieldOfView * Math.PI / 360.0);
            float x = (2f * position.x / Math.Max(pixelWidth, 1) - 1f) * t * aspect;
            float y = (2f * position.y / Math.Max(pixelHeight, 1) - 1f) * t;
            Vector3 dir = transform.rotation * new Vector3(x, y, 1f);
            return new Ray(transform.position + dir * Near, dir);
        }

        public void CopyFrom(Camera other)
        {
            depth = other.depth;
            cullingMask = other.cullingMask;
            targetTexture = other.targetTexture;
            m_customProjection = other.m_customProjection;
            m_projection = other.m_projection;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        public void Render() { }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        public float duration { get; set; } = 5f;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;

        public void Play() { }
    }

    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public class AnimationState
    {
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public float length { get; internal set; } = 1f;

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }

        public static implicit operator bool(AnimationState state) { return (object)state != null; }
    }

    // No clips are loaded (art is missing): each state is made on first use, for a blank clip of one second.
    public class Animation : Behaviour
    {
        Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        int m_statesOwner;
        string m_clip;

        public AnimationCullingType cullingType { get; set; } = AnimationCullingType.BasedOnRenderers;

        public AnimationState this[string name]
        {
            get
            {
                if (m_statesOwner != GetInstanceID())   // a copy made by Instantiate takes its own states
                {
                    Dictionary<string, AnimationState> copy = new Dictionary<string, AnimationState>();
                    foreach (KeyValuePair<string, AnimationState> kv in m_states) copy[kv.Key] = kv.Value.Copy();
                    m_states = copy;
                    m_statesOwner = GetInstanceID();
                }
                AnimationState s;
                // A name with no clip gets a new blank state in this stub, while Unity's indexer
                // returns null for it.
                if (!m_states.TryGetValue(name, out s)) m_states[name] = s = new AnimationState();
                return s;
            }
        }

        public bool Play() { return m_clip != null && Play(m_clip); }

        public bool Play(string animation)
        {
            m_clip = animation;
            this[animation].enabled = true;
            // Always true in this stub, while Unity's Play returns false when the animation cannot
            // be played, as when there is no clip of that name.
            return true;
        }

        public void Sample() { }
    }

    public class AudioClip : Object
    {
        AudioClip() { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// With no clip ever finishing here, isPlaying stays true until Stop, while in Unity it
        /// turns false when a clip that does not loop reaches its end.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Nothing plays in this stub, while Unity creates a temporary object at the position that
        /// plays the clip and then removes itself.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    // A camera's lens-flare layer: nothing is drawn.
    public class FlareLayer : Behaviour { }
}
