/*
 * Sets up and runs the zone-war sandbox map: builds 16 hex sectors keyed by id, seeds three with
 * test enemies, starts the camera at their average position and wires dispatcher events. A short
 * press on a sector moves the selection marker there; a long press zooms in on it and fades the
 * others out; a click on the manager's own collider sends int.MinValue, which resets the zoom and
 * fades them back. Zoom start and end events turn colliders and the selection marker off and on,
 * so nothing is clickable while the camera moves.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZoneWarSandboxManager : MonoBehaviour {
    /// <summary>
    /// Static so GetSectorFromID works without an instance; it is null until Start runs.
    /// </summary>
    static Dictionary<int, ZoneWarSandboxSector> m_sectors;
    static ZoneWarSandboxCamera m_camera;
    static BoxCollider m_collider;
    static GameObject m_sectorSelection;
    /// <summary>
    /// Id of the sector last zoomed in on; int.MinValue means none.
    /// </summary>
    int m_lastSelectedID = int.MinValue;

	// Use this for initialization
	void Start () {
        m_sectors = new Dictionary<int, ZoneWarSandboxSector>();
        int count = 0;
        // C# evaluates arguments left to right and count++ yields the old value, so key and sector
        // id are both 0 here, 1 on the next line, and so on up to 15.
        m_sectors.Add(count, ZoneWarSandboxSector.Create(-3, 1, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(-2, 1, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(-2, 2, count++));

        m_sectors.Add(count, ZoneWarSandboxSector.Create(-1, 0, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(-1, 1, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(-1, 2, count++));

        m_sectors.Add(count, ZoneWarSandboxSector.Create(0, 0, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(0, 1, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(0, 2, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(0, 3, count++));

        m_sectors.Add(count, ZoneWarSandboxSector.Create(1, 0, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(1, 1, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(1, 2, count++));

        m_sectors.Add(count, ZoneWarSandboxSector.Create(2, 1, count++));
        m_sectors.Add(count, ZoneWarSandboxSector.Create(2, 2, count++));

        m_sectors.Add(count, ZoneWarSandboxSector.Create(3, 1, count++));

        // Following the creation order, key 7 is grid cell (0, 1), 11 is (1, 1) and 12 is (1, 2).
        m_sectors[7].AddEnemyPlayer("TestPlayerA", 30, 450);
        m_sectors[7].AddEnemyPlayer("TestPlayerB", 27, 400);
        m_sectors[7].AddEnemyPlayer("TestPlayerC", 26, 350);
        m_sectors[7].AddEnemyPlayer("TestPlayerD", 25, 333);

        m_sectors[11].AddEnemyPlayer("TestPlayerE", 30, 450);
        m_sectors[11].AddEnemyPlayer("TestPlayerF", 27, 400);
        m_sectors[11].AddEnemyPlayer("TestPlayerG", 26, 350);
        m_sectors[11].AddEnemyPlayer("TestPlayerH", 25, 333);

        m_sectors[12].AddEnemyPlayer("TestPlayerI", 25, 333);

        ZoneWarSandboxDispatcher.Instance.OnSectorLongSelected += OnSectorLongSelect;
        ZoneWarSandboxDispatcher.Instance.OnSectorSelected += OnSectorSelected;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart += OnCameraZoomInStart;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomInEnd += OnCameraZoomInEnd;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutStart += OnCameraZoomOutStart;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutEnd += OnCameraZoomOutEnd;

        Vector3 center = Vector3.zero;
        foreach(var sector in m_sectors.Values)
        {
            center += sector.transform.position;
        }
        // The average of the 16 sector positions is the point handed to the camera.
        center /= m_sectors.Count;
        m_camera = GameObject.Find("ZoneWarCamera").GetComponent<ZoneWarSandboxCamera>();
        m_camera.SetValues(center, 1.0f);
        
        // get ahold of the selection thing
        m_sectorSelection = Instantiate(utils.TemplateCache.getTemplate("Zonewar/Prefabs/ZoneWarSandboxSelection")) as GameObject;
        m_sectorSelection.transform.localScale = Vector3.one * 5;
        // DestroyImmediate removes the behaviour at once rather than at the end of the frame.
        DestroyImmediate(m_sectorSelection.GetComponent<SelectionBehaviour>());
        // Hidden until a sector is selected.
        m_sectorSelection.SetActive(false);

        m_collider = GetComponent<BoxCollider>();

        // Register the home button
        var home = GameObject.Find("ButtonHome");
        home.GetComponent<UIButton>().onClick.Add(new EventDelegate(OnHomeButtonClicked));
    }

    // Update is called once per frame
    void Update () {
	
	}

    void OnDestroy()
    {
        ZoneWarSandboxDispatcher.Instance.OnSectorLongSelected -= OnSectorLongSelect;
        ZoneWarSandboxDispatcher.Instance.OnSectorSelected -= OnSectorSelected;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart -= OnCameraZoomInStart;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomInEnd -= OnCameraZoomInEnd;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutStart -= OnCameraZoomOutStart;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutEnd -= OnCameraZoomOutEnd;
    }

    /// <summary>
    /// Returns null for unknown ids, where the indexer would throw.
    /// </summary>
    public static ZoneWarSandboxSector GetSectorFromID( int id )
    {
        if( m_sectors.ContainsKey(id))
        {
            return m_sectors[id];
        }
        return null;
    }

    /// <summary>
    /// The manager's box collider acts as the background; a click on it is sent as a long select
    /// carrying no sector, which listeners take as a zoom reset.
    /// </summary>
    private void OnMouseDown()
    {
        // reset zoom
        ZoneWarSandboxDispatcher.Instance.OnSectorLongSelected(int.MinValue);
    }

    private void SectorCollidersSetActive(bool enabled)
    {
        foreach( var sector in m_sectors.Values)
        {
            sector.ColliderSetActive(enabled);
        }
    }

    private void OnSectorSelected(int id)
    {
        if (id == int.MinValue)
        {
            // The sectors are the ones in charge of making things clickable.
            // but just to be safe, check here
            return;
        }

        m_sectorSelection.SetActive(true);
        // Uses the indexer, so id must be a registered key.
        m_sectorSelection.transform.position = m_sectors[id].transform.position;
        Debug.Log("[sandbox] sector " + id + " selected");
    }

    private void OnSectorLongSelect( int id )
    {
        if( id != int.MinValue) // not empty
        {
            m_camera.ZoomTo(m_sectors[id].transform.position);
            m_sectorSelection.transform.position = m_sectors[id].transform.position;

            // save off the last ID
            m_lastSelectedID = id;

            // Every other sector fades out, each measuring vertex distances from the chosen one; a
            // long press on 7 fades the other 15.
            foreach ( var sector in m_sectors.Values)
            {
                if( sector.ID != id )
                {
                    sector.FadeOut(id);
                }
            }
        }
        else // empty
        {
            m_camera.ResetZoom();

            // Only sectors faded by the previous long press are faded back, so a reset with
            // nothing zoomed does no fading.
            if (m_lastSelectedID != int.MinValue)
            {
                foreach (var sector in m_sectors.Values)
                {
                    if (sector.ID != m_lastSelectedID)
                    {
                        sector.FadeIn(m_lastSelectedID);
                    }
                }
            }

            m_lastSelectedID = int.MinValue;
        }
    }

    private void OnCameraZoomInStart()
    {        
        // Everything clickable is switched off so no press lands while the camera moves in.
        SectorCollidersSetActive(false);
        m_collider.enabled = false;

        m_sectorSelection.SetActive(false);
    }

    private void OnCameraZoomInEnd()
    {
        m_collider.enabled = true;
        // Relies on OnSectorLongSelect having stored the zoomed sector's id before the zoom-in
        // finishes.
        m_sectors[m_lastSelectedID].ShowZoomUI(true);
    }

    private void OnCameraZoomOutStart()
    {
        m_collider.enabled = false;
        // The ContainsKey check skips the case where no sector is recorded, such as int.MinValue.
        if( m_sectors.ContainsKey( m_lastSelectedID))
        {
            m_sectors[m_lastSelectedID].ShowZoomUI(false);
        }
    }

    private void OnCameraZoomOutEnd()
    {
        SectorCollidersSetActive(true);
        m_collider.enabled = true;
        m_sectorSelection.SetActive(true);
    }

    void OnHomeButtonClicked()
    {
        utils.Restart.Perform();
    }
}
