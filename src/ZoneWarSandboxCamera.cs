using UnityEngine;

// The camera of the zone war sandbox: it looks down on the map's centre from a height scaled by
// its zoom; ZoomTo flies in over a sector and ResetZoom back out, over ZOOM_TIME seconds, telling
// the sandbox when each flight starts and ends.
public class ZoneWarSandboxCamera : MonoBehaviour
{
    private const float ZOOM_TIME = 0.5f;
    private const float HEIGHT = 6f;
    private const float ZOOMED_IN_SCALE = 0.3f;
    private static readonly Vector3 VIEW_DIRECTION = new Vector3(0f, 1f, -0.6f);

    private Vector3 m_center;
    private float m_scale = 1f;
    private Vector3 m_focus;
    // 0 zoomed out over the centre, 1 zoomed in over m_focus.
    private float m_zoom = 0f;
    private float m_target = 0f;

    public void SetValues(Vector3 center, float scale)
    {
        m_center = center;
        m_focus = center;
        m_scale = scale;
        m_zoom = m_target = 0f;
        place();
    }

    public void ZoomTo(Vector3 position)
    {
        m_focus = position;
        m_target = 1f;
        if (ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart != null) ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart();
    }

    public void ResetZoom()
    {
        m_target = 0f;
        if (ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutStart != null) ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutStart();
    }

    void Update()
    {
        if (m_zoom == m_target) return;
        float step = Time.deltaTime / ZOOM_TIME;
        m_zoom = (Mathf.Abs(m_target - m_zoom) <= step) ? m_target : m_zoom + (m_target > m_zoom ? step : -step);
        place();
        if (m_zoom != m_target) return;
        if (m_target == 1f)
        {
            if (ZoneWarSandboxDispatcher.Instance.OnCameraZoomInEnd != null) ZoneWarSandboxDispatcher.Instance.OnCameraZoomInEnd();
        }
        else if (ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutEnd != null)
        {
            ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutEnd();
        }
    }

    private void place()
    {
        float t = Mathf.SmoothStep(0f, 1f, m_zoom);
        Vector3 target = Vector3.Lerp(m_center, m_focus, t);
        float height = HEIGHT * m_scale * Mathf.Lerp(1f, ZOOMED_IN_SCALE, t);
        transform.position = target + VIEW_DIRECTION.normalized * height;
        transform.LookAt(target);
    }
}
