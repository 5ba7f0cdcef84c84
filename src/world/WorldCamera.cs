using UnityEngine;

namespace world
{
    // The camera over the base or battlefield: it looks down at a focus point on the ground from a
    // fixed angle, at a height set by the zoom plus AdditionalHeight, and rises by AdditionalLift
    // (leaving the world lifts it away). Pans move the focus point, kept on the grid.
    public class WorldCamera
    {
        private const float MIN_HEIGHT = 18f;
        private const float MAX_HEIGHT = 40f;
        private const float PITCH = 50f;
        private const float LIFT_SPEED = 30f;

        public static WorldCamera instance = null;

        public float AdditionalHeight = 0f;
        public float AdditionalLift = 0f;

        private Vector3 m_position = Vector3.zero;
        private float m_zoom = 0.5f;
        private float m_lift = 0f;

        public static void Init()
        {
            instance = new WorldCamera();
        }

        public static void Dispose()
        {
            instance = null;
        }

        // The focus point on the ground.
        public Vector3 Position
        {
            get { return m_position; }
        }

        // 0 is the nearest, 1 the farthest.
        public float Zoom
        {
            get { return m_zoom; }
            set { m_zoom = Mathf.Clamp01(value); }
        }

        public void setPosition(Vector3 pos)
        {
            m_position = clamp(pos);
            place();
        }

        // delta is how far the ground moved under the pointer: the focus moves the other way, so the
        // ground follows the finger.
        public void updatePos(Vector3 delta)
        {
            m_position = clamp(m_position - delta);
            place();
        }

        // Ends the lift now, where the camera is.
        public void stop()
        {
            AdditionalLift = m_lift;
        }

        public void update(float time)
        {
            float step = LIFT_SPEED * time;
            m_lift = (Mathf.Abs(AdditionalLift - m_lift) <= step) ? AdditionalLift : m_lift + (AdditionalLift > m_lift ? step : -step);
            place();
        }

        private void place()
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            float height = Mathf.Lerp(MIN_HEIGHT, MAX_HEIGHT, m_zoom) + AdditionalHeight;
            float back = height / (float)System.Math.Tan(PITCH * Mathf.Deg2Rad);
            cam.transform.position = m_position + new Vector3(0f, height + m_lift, -back);
            cam.transform.rotation = Quaternion.Euler(PITCH, 0f, 0f);
        }

        private static Vector3 clamp(Vector3 pos)
        {
            pos.x = Mathf.Clamp(pos.x, 0f, WorldGrid.SIZE);
            pos.z = Mathf.Clamp(pos.z, 0f, WorldGrid.SIZE);
            pos.y = 0f;
            return pos;
        }
    }
}
