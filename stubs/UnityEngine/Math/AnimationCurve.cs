// Stand-in for Unity's Keyframe and AnimationCurve: holds keys, evaluates by linear interpolation.
namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        private Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = keys != null ? (Keyframe[])keys.Clone() : new Keyframe[0];
            System.Array.Sort(m_keys, (p, q) => p.time.CompareTo(q.time));
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set { m_keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0]; System.Array.Sort(m_keys, (p, q) => p.time.CompareTo(q.time)); }
        }

        /// <summary>
        /// Keys are joined by straight lines, unlike Unity, which curves between them along the
        /// keys' tangents.
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_keys.Length == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            for (int i = 1; i < m_keys.Length; i++)
            {
                Keyframe a = m_keys[i - 1], b = m_keys[i];
                if (time <= b.time)
                {
                    float span = b.time - a.time;
                    return span <= 0f ? b.value : a.value + (b.value - a.value) * ((time - a.time) / span);
                }
            }
            return m_keys[m_keys.Length - 1].value;
        }
    }
}
