using System.Collections.Generic;
using UnityEngine;

namespace world
{
    // Keeps the bonus markers of structure modifiers readable: when the camera moves, the view
    // changed event asks each marked structure to lay its markers out again, side by side above it
    // along the camera's right.
    public class StructureModifierManager
    {
        private const float MARKER_SPACING = 1.2f;
        private const float MARKER_HEIGHT = 3f;

        private Vector3 m_lastCameraPos;
        private Quaternion m_lastCameraRot;

        public void update(float time)
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            if (cam.transform.position == m_lastCameraPos && cam.transform.rotation == m_lastCameraRot) return;
            m_lastCameraPos = cam.transform.position;
            m_lastCameraRot = cam.transform.rotation;
            if (UI.UIDispatcher.Instance.OnViewChanged != null) UI.UIDispatcher.Instance.OnViewChanged();
        }

        public void dispose()
        {
        }

        public static void setMarkerPositions(List<Transform> markers, Transform parent)
        {
            Camera cam = Camera.main;
            Vector3 right = cam != null ? cam.transform.right : Vector3.right;
            float start = -0.5f * MARKER_SPACING * (markers.Count - 1);
            for (int i = 0; i < markers.Count; ++i)
            {
                markers[i].position = parent.position + Vector3.up * MARKER_HEIGHT + right * (start + i * MARKER_SPACING);
                if (cam != null) markers[i].rotation = cam.transform.rotation;
            }
        }
    }
}
