/*
 * One hex map sector: builds its subdivided hex mesh and its own material copy, hands out enemy
 * slots, tells a short press from a long one and runs its own fade. A press released with time
 * left on the 0.25 s timer raises OnSectorSelected; held past it, OnSectorLongSelected fires once.
 * FadeOut colors each vertex group by its distance from the chosen sector and animates the
 * material's _Fade from 0 to -8 over one second; FadeIn animates it back to 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZoneWarSandboxSector : MonoBehaviour {

    public const float SECTOR_SIZE = 1.0f;
    public const float SECTOR_BUFFER_SIZE = 0.0f;
    const float SECTOR_HEIGHT = 4.0f;

    /// <summary>
    /// States of the fade machine; IN and OUT are at rest, the other two count m_transitionTime
    /// down.
    /// </summary>
    private const int IN = 0;
    private const int IN_TO_OUT = 1;
    private const int OUT = 2;
    private const int OUT_TO_IN = 3;
    private const float TRANSITION_TIME = 1.0f;
    private float m_transitionTime = TRANSITION_TIME;
    private const float TOUCH_TIMEOUT = 0.25f;

    /// <summary>
    /// Five local slot offsets on the ground plane; the fourth sets only x and y, so its z is 0.
    /// </summary>
    private static readonly Vector3[] ENEMY_POSITIONS =
    {
        new Vector3(0.2f, 0.0f, 0.2f),
        new Vector3(0.2f, 0.0f, -0.2f),
        new Vector3(-0.1f, 0.0f, 0.2f),
        new Vector3(0.15f, 0.0f),
        new Vector3(0.0f, 0.0f, 0.2f),
    };

    bool m_initialized = false;
    int m_id;

    SphereCollider m_collider;

    int m_currentState = IN;
    Mesh m_hexMesh;
    Material m_material;

    public int ID { get { return m_id; } }

    float m_touchTime;
    bool m_touchTrigger;

    Matrix4x4 m_enemyPositionMatrix;

    List<ZoneWarSandboxEnemy> m_enemyList;
    public List<ZoneWarSandboxEnemy> EnemyList { get { return m_enemyList; } }

    int m_currentEnemyPositionIndex = 0;

    public static ZoneWarSandboxSector Create (int x, int y, int id)
    {
        var sector = new GameObject("Sector ID: " + id);
        sector.transform.position = ZoneWarSandboxUtils.CalculateSectorPosition(x, y);

        var meshContainer = new GameObject("Mesh");
        meshContainer.transform.parent = sector.transform;
        meshContainer.transform.localPosition = Vector3.zero;

        var mesh = meshContainer.AddComponent<MeshFilter>() as MeshFilter;
        var mmesh = mesh.mesh;
        // Marked dynamic since SetTriangleMeshColor later rewrites its vertex colors.
        mmesh.MarkDynamic();

        MeshUtils.Create3DHexSubDivision(4.0f, 3, ref mmesh);
        mesh.mesh = mmesh;

        var renderer = meshContainer.AddComponent<MeshRenderer>() as MeshRenderer;
        // Each sector gets its own material copy, so setting _Fade on one leaves the rest
        // unchanged.
        renderer.material = Instantiate( utils.MaterialCache.getMaterial("ZoneWar/Materials/ZoneWarHex")) as Material ;
        
        var hexSector = sector.AddComponent<ZoneWarSandboxSector>();        
        hexSector.Initialize(id);
        
        return hexSector;
	}

    public void Initialize( int id)
    {
        m_id = id;
        // The MeshFilter and MeshRenderer sit on the Mesh child, so they are found through
        // GetComponentInChildren.
        m_hexMesh = GetComponentInChildren<MeshFilter>().mesh;
        m_material = GetComponentInChildren<MeshRenderer>().material;

        m_enemyList = new List<ZoneWarSandboxEnemy>();

        m_collider = gameObject.AddComponent<SphereCollider>();
        // With SECTOR_SIZE 1.0 the radius is about 0.333.
        m_collider.radius = SECTOR_SIZE / 3.0f;

        m_currentState = IN;

        //set up positions
        var rot = Quaternion.AngleAxis(Random.Range(-180.0f, 180.0f), Vector3.up);
        // The random turn about the up axis gives each sector its own enemy layout.
        m_enemyPositionMatrix = Matrix4x4.TRS(Vector3.zero, rot, Vector3.one);

        m_initialized = true;
    }

    public Vector3 GetNextEnemyPosition()
    {
        // Index wraps around the position table once all entries are used.
        int index = m_currentEnemyPositionIndex++ % ENEMY_POSITIONS.Length;

        // The sixth enemy (counter 5) gets 5 % 5 = 0, the same slot as the first.
        return m_enemyPositionMatrix.MultiplyPoint(ENEMY_POSITIONS[index]);
    }

    // Update is called once per frame
    void Update () {

        // Create calls Initialize straight after AddComponent, before the first Update, so this
        // only trips for sectors built another way.
        if(!m_initialized)
        {
            throw new System.Exception("ZoneWarSector must be initialized before Update() is called!");
        }

        if( m_touchTrigger )
        {
            // Counts down from TOUCH_TIMEOUT while pressed; at zero the long select fires once and
            // the trigger clears, so holding longer does not repeat it.
            m_touchTime -= Time.deltaTime;
            if( m_touchTime <= 0.0f )
            {
                ZoneWarSandboxDispatcher.Instance.OnSectorLongSelected(m_id);
                m_touchTrigger = false;
            }
        }

		switch( m_currentState )
        {
            case IN:
                break;
            case OUT:
                break;
            case IN_TO_OUT:
                {
                    m_transitionTime -= Time.deltaTime;

                    float lerp = Mathf.Clamp01(m_transitionTime / TRANSITION_TIME); // 1 at start to 0 at end
                    lerp = Mathf.SmoothStep(0.0f, 1.0f, lerp);

                    // _Fade runs from 0 to -8; with 0.5 s left, SmoothStep of 0.5 is 0.5, giving
                    // -4.
                    m_material.SetFloat("_Fade", ((1.0f - lerp) * -8.0f));

                    if (m_transitionTime <= 0.0f)
                    {
                        m_currentState = OUT;
                    }
                    break;
                }
            case OUT_TO_IN:
                {
                    m_transitionTime -= Time.deltaTime;

                    float lerp = Mathf.Clamp01(m_transitionTime / TRANSITION_TIME); // 1 at start to 0 at end
                    lerp = Mathf.SmoothStep(0.0f, 1.0f, lerp);

                    // The mirror of fading out: _Fade runs from -8 back to 0.
                    m_material.SetFloat("_Fade", ((lerp) * -8.0f));

                    if( m_transitionTime <= 0.0f )
                    {
                        m_currentState = IN;                       
                    }
                    break;
                }
        }
	}

    public void ShowZoomUI(bool enabled)
    {
        foreach ( var enemy in m_enemyList )
        {
            enemy.EnableIndicator(enabled);
        }
    }

    public void AddEnemyPlayer( string name, int cr, int baseValue )
    {
        var obj = ZoneWarSandboxEnemy.Create(name, cr, baseValue, this);
        m_enemyList.Add(obj);
    }

    public void ColliderSetActive(bool enabled)
    {
        m_collider.enabled = enabled;
    }

    void OnMouseDown()
    {
        m_touchTrigger = true;
        m_touchTime = TOUCH_TIMEOUT;
    }

    void OnMouseUp()
    {
        m_touchTrigger = false;

        // check to see if we should trigger a click event
        if (m_touchTime > 0.0f)
        {
            // A positive time means the release came before the long select fired; after a 0.1 s
            // press 0.15 s remain, so it counts as a click.
            ZoneWarSandboxDispatcher.Instance.OnSectorSelected(m_id);
        }
    }

    public void FadeIn( int selectedSectorID )
    {
        // Restarts from the full second, so calling it midway through a fade-out makes _Fade jump
        // to -8 before it rises.
        m_transitionTime = TRANSITION_TIME;
        m_currentState = OUT_TO_IN;
    }

    public void FadeOut( int selectedSectorID )
    {
        m_transitionTime = TRANSITION_TIME;
        // Vertex colors are set before the state changes, so the first faded frame already has
        // them.
        SetTriangleDistances(selectedSectorID);
        m_currentState = IN_TO_OUT;
    }

    void SetTriangleDistances(int sectorID)
    {
        ZoneWarSandboxSector sector = ZoneWarSandboxManager.GetSectorFromID(sectorID);

        Vector3 normalizedYSectorCenter = new Vector3(sector.transform.position.x, 0, sector.transform.position.z);
        SetTriangleMeshColor(normalizedYSectorCenter);
    }

    void SetTriangleMeshColor(Vector3 center)
    {
        // The mesh is treated as groups of 15 vertices sharing one color; integer division drops
        // any remainder, whose colors stay at the default (0, 0, 0, 0).
        var vertCount = m_hexMesh.vertexCount / 15;
        var cols = new Color[m_hexMesh.vertexCount];
        for( int i = 0; i < vertCount; i++ )
        {
            int index = i * 15;
            // Distance from the chosen center to the group's first vertex, taken as sector
            // position plus local vertex; this matches world space because the Mesh child sits at
            // the sector's origin, unrotated and unscaled.
            float distance = Vector3.Distance(center, this.transform.position + m_hexMesh.vertices[index]);
            // Alpha grows with distance and is not clamped: 2.5 units gives 0.25, 12 units gives
            // 1.2.
            Color col = new Color(1,1,1,distance * 0.1f);
            for( int j = 0; j < 15; j++ )
            {
                cols[index + j] = col;
            }
        }
        m_hexMesh.colors = cols;
    }
}
