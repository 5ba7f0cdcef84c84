// Stand-in for Unity's colliders and physics queries: colliders keep their settings, and with no
// physics engine every cast hits nothing; the engine's own pick for the mouse events (Pick) meets
// the sphere and box colliders.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale)); } }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * System.Math.Max(System.Math.Abs(s.x), System.Math.Max(System.Math.Abs(s.y), System.Math.Abs(s.z)));
                return new Bounds(transform.position, Vector3.one * (2f * r));
            }
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default(RaycastHit); return false; }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { hitInfo = default(RaycastHit); return false; }

        public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask) { hitInfo = default(RaycastHit); return false; }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance, int layerMask) { return new RaycastHit[0]; }

        // The nearest enabled sphere or box collider of an active object that the ray meets, or null.
        internal static Collider Pick(Ray ray)
        {
            Collider best = null;
            float nearest = float.MaxValue;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                float d = !c.enabled ? -1f : c is SphereCollider ? SphereHit(ray, c.bounds) : c is BoxCollider ? BoxHit(ray, c.bounds) : -1f;
                if (d >= 0f && d < nearest) { nearest = d; best = c; }
            }
            return best;
        }

        static float SphereHit(Ray ray, Bounds sphere)
        {
            Vector3 o = ray.origin - sphere.center;
            float b = Vector3.Dot(o, ray.direction), disc = b * b - Vector3.Dot(o, o) + sphere.extents.x * sphere.extents.x;
            return disc < 0f ? -1f : -b - Mathf.Sqrt(disc);
        }

        // The slabs of the box, axis by axis: where the ray enters it, or -1.
        static float BoxHit(Ray ray, Bounds box)
        {
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { box.min.x, box.min.y, box.min.z }, hi = { box.max.x, box.max.y, box.max.z };
            float near = 0f, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(d[i]) < 1e-6f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return -1f;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = System.Math.Max(near, System.Math.Min(t1, t2));
                far = System.Math.Min(far, System.Math.Max(t1, t2));
                if (near > far) return -1f;
            }
            return near;
        }
    }
}

namespace UnityEngine
{
    // No physics engine: a rigid body only holds its velocity.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }
}
