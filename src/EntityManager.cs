/*
 * Two enemy wall components keyed to WallManager by the wall's grid cell, taken by truncating the
 * transform's x and z to int. EnemyWallAI is a structure AI that never registers as a structure
 * and never prevents defeat. If its cell is already destroyed it kills itself on Start, and on
 * death it disables itself and its collisions. EnemyWallModule reads its wall type from
 * WallManager to get the template's pathing type. When killed it destroys the wall in WallManager
 * and unregisters from WorldGrid. On destroy it removes the wall only if it was never killed.
 */
using combat;
using units;
using utils;

using Engine.audio;

using Engine;

using fx;
using settings;

using world;

using UnityEngine;

public class EnemyWallAI : EnemyStructureAI
{
    protected override void Start()
    {
        base.Start();
        Vector3 pos = gameObject.transform.position;
        // A wall already recorded as destroyed at this cell dies on spawn instead of standing.
        if (WallManager.Instance.isDestroyed((int)(pos.x), (int)(pos.z)))
        {
            Killed();
        }
    }

    public override void Killed()
    {
        base.Killed();
        SetEnabled (false);
        UnityUtils.disableCollisions (gameObject);
    }

    protected override bool ShouldRegisterAsStructure { get { return false; } }
    public override bool preventsDefeat ()
    {
        return false;
    }
    protected override void structureDeathFX () { }
}

public class EnemyWallModule : MonoBehaviour
{
    private string m_wallType;
    private int m_pathingType;
    private bool m_killed;

    private void Start()
    {
        useGUILayout = false;
        Vector3 pos = gameObject.transform.position;
        // m_wallType is filled by ref here and keys the template lookup below, so a missing wall
        // crashes before that lookup.
        if (!WallManager.Instance.wallExists((int)(pos.x), (int)(pos.z), ref m_wallType))
        {
            Logger.Crash("no wall found for enemy wall position " + pos.x + " " + pos.z);
        }
        ObjectTemplate template = ObjectTemplate.Templates[m_wallType];
        m_pathingType = template.PathType;
        if (WallManager.Instance.isDestroyed((int)(pos.x), (int)(pos.z)))
        {
            die();
        }
    }

    public void Killed()
    {
        Vector3 pos = gameObject.transform.position;
        WallManager.Instance.destroyWall((int)(pos.x), (int)(pos.z), m_wallType, true, true);
        die();
    }

    private void OnDestroy()
    {
        // die sets m_killed after unregistering, so a killed wall is not unregistered twice and
        // its destroyed entry in WallManager is left rather than removed.
        if (!m_killed)
        {
            Vector3 pos = gameObject.transform.position;

            WallManager.Instance.removeWall((int)(pos.x), (int)(pos.z), m_wallType);
            WorldGrid.instance.Unregister(gameObject.GetInstanceID(), (int)(pos.x), (int)(pos.z), 1, m_pathingType);
        }
    }

    private void die()
    {
        Vector3 pos = gameObject.transform.position;
        WorldGrid.instance.Unregister(gameObject.GetInstanceID(), (int)(pos.x), (int)(pos.z), 1, m_pathingType);
        m_killed = true;
    }
}
