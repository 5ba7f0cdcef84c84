/*
 * Builds one enemy marker inside a sector: a child object with a threat indicator, a red
 * navigation marker and a small click collider, placed at the sector's next enemy slot. The
 * sandbox dispatcher drives it: the marker hides when the camera starts zooming in and shows again
 * when zooming out ends, and a click raises OnEnemySelected with this enemy. The sector switches
 * the indicator and collider together through EnableIndicator.
 */
using UnityEngine;

public class ZoneWarSandboxEnemy : MonoBehaviour
{
    private string m_name;
    private int m_cr;
    private int m_baseValue;
    private ZoneWarSandboxSector m_parentSector;

    public ZoneWarSandboxSector ParentSector { get { return m_parentSector; } }
    public string EnemyName { get { return m_name; } }
    public int CR { get { return m_cr; } }
    public int BaseValue { get { return m_baseValue; } }

    private GameObject m_indicator;
    private GameObject m_obj;
    private SphereCollider m_collider;

    /// <summary>
    /// The object is parented to the sector before Initialize runs, because the slot position
    /// Initialize assigns is local to the sector.
    /// </summary>
    public static ZoneWarSandboxEnemy Create(string name, int cr, int baseValue, ZoneWarSandboxSector parentSector)
    {
        var go = new GameObject("Enemy: " + name);

        go.transform.parent = parentSector.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        var ret = go.AddComponent<ZoneWarSandboxEnemy>();
        ret.Initialize(name, cr, baseValue, parentSector);

        return ret;
    }

    private void Initialize(string name, int cr, int baseValue, ZoneWarSandboxSector parentSector)
    {
        m_name = name;
        m_cr = cr;
        m_baseValue = baseValue;
        m_parentSector = parentSector;

        // set up Indicator
        m_indicator = Instantiate(utils.TemplateCache.getTemplate("Meta2/Prefabs/IndicatorThreat")) as GameObject;
        m_indicator.transform.parent = transform;
        m_indicator.transform.localPosition = Vector3.zero;

        // set up nav marker
        m_obj = Instantiate(utils.TemplateCache.getTemplate("meta2/Prefabs/NavigationMarker")) as GameObject;
        m_obj.transform.parent = transform;
        m_obj.transform.localPosition = Vector3.up * 0.01f;
        m_obj.transform.localRotation = Quaternion.AngleAxis(-90.0f, Vector3.right);
        m_obj.transform.localScale = Vector3.one * 5.0f;
        // A copy of the cached material is assigned so the red color set next tints this marker
        // alone.
        m_obj.renderer.material = Instantiate(utils.MaterialCache.getMaterial("Meta2/Materials/NavigationMarker")) as Material;
        m_obj.renderer.material.SetColor("_Color", Color.red);

        // Replaces the zero local position from Create with a slot offset already turned by the
        // sector's random matrix.
        transform.localPosition = m_parentSector.GetNextEnemyPosition();

        // Unity sends OnMouseDown only to objects with a collider; the 0.1 radius keeps the
        // clickable area small.
        m_collider = gameObject.AddComponent<SphereCollider>();
        m_collider.radius = 0.1f;
        
        // These handlers are removed in OnDestroy so the dispatcher drops this enemy once it is
        // destroyed.
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart += OnCameraZoomInStart;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutEnd += OnCameraZoomOutEnd;
    }

    private void OnCameraZoomInStart()
    {
        m_obj.SetActive(false);
    }

    private void OnCameraZoomOutEnd()
    {
        m_obj.SetActive(true);
    }

    private void OnDestroy()
    {
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart -= OnCameraZoomInStart;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutEnd -= OnCameraZoomOutEnd;
    }

    private void OnMouseDown()
    {
        if (ZoneWarSandboxDispatcher.Instance.OnEnemySelected != null)
        {
            ZoneWarSandboxDispatcher.Instance.OnEnemySelected(this);
        }
    }

    /// <summary>
    /// Also toggles the collider, so an enemy can be clicked only while its indicator is on; the
    /// indicator prefab must carry an IndicatorBehaviour.
    /// </summary>
    public void EnableIndicator(bool enabled)
    {
        m_collider.enabled = enabled;
        if (enabled)
        {
            m_indicator.GetComponent<IndicatorBehaviour>().Enable();
        }
        else
        {
            m_indicator.GetComponent<IndicatorBehaviour>().Disable();
        }
    }
}
