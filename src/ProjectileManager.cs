/*
 * Keeps every live projectile and its timed effects in static state, so Initialize must run before
 * any other call and again after Dispose. Create looks up settings, fetches the cached template,
 * takes a Projectile from a pool and files it in a bucket keyed by material and LUT index. Update
 * advances all buckets, then returns projectiles retired during that pass to the pool and hands
 * effects whose timer ran out back to ObjectPool. ProjectileRenderer reads the buckets through
 * GetProjectiles and draws each one as a batch.
 */
using UnityDebug = UnityEngine.Debug;
using System.Collections.Generic;
using combat;
using UnityEngine;
using utils;

/// <summary>
/// Projectile manager.
/// </summary>
/// 
public static class ProjectileManager
{
	/// <summary>
	/// Both the initial pool and each refill add this many projectiles.
	/// </summary>
	private const int POOL_SIZE_INCREMENT = 32;

    public const string LUT_TAG = "lut";

    /// <summary>
    /// Cached by template name and filled lazily by GetTemplate.
    /// </summary>
    private static Dictionary<string, ProjectileTemplate> m_projectileLibrary;
	
	// A simple projectile pool for convenience.
    private static Stack<Projectile> m_projectilePool;

    /// <summary>
    /// Filled by RetireProjectile while buckets are being enumerated in Update and drained only
    /// after that loop, because removing from a list during its enumeration throws.
    /// </summary>
    private static List<Projectile> m_expiredProjectiles;
    private static List<ExpiredFX> m_fxToExpire;
    /// <summary>
    /// Scratch list so finished effects can leave m_fxToExpire after its enumeration ends.
    /// </summary>
    private static List<ExpiredFX> m_fxToRemove;
    
    /// <summary>
    /// Obj1 is the effect prefab and Obj2 the spawned instance, as Projectile calls RetireFX;
    /// Timeout counts down by the time passed to Update.
    /// </summary>
    private class ExpiredFX
    {
        public GameObject Obj1;
        public GameObject Obj2;
        public float Timeout;
    }

    /// <summary>
    /// Key is the material name followed by the LUT index, e.g. material "Laser" with LUT 3 gives
    /// "Laser3"; every projectile in one list shares both, so the renderer sets them once per list.
    /// </summary>
    private static Dictionary<string, List<Projectile>> m_projectileBucket;

    private static List<int> m_invalidTargets;
    
    public static void Initialize()
    {
        m_projectileLibrary = new Dictionary<string, ProjectileTemplate>();
        m_expiredProjectiles = new List<Projectile>();
        m_fxToExpire = new List<ExpiredFX>();
        m_fxToRemove = new List<ExpiredFX>();
        m_projectileBucket = new Dictionary<string, List<Projectile>>();
        m_invalidTargets = new List<int>();
		
		m_projectilePool = new Stack<Projectile>();
		for( int i = 0; i < POOL_SIZE_INCREMENT; ++i )
		{
			m_projectilePool.Push( new Projectile() );
		}
    }
    
    /// <summary>
    /// Loads and caches a template ahead of use without creating anything.
    /// </summary>
    public static void Touch( string templateName )
    {
        GetTemplate( templateName );
    }
    
    /// <summary>
    /// Keeps at most one entry per id; marking as valid an id that is not listed changes nothing.
    /// </summary>
    public static void SetValidateTarget(int id, bool valid)
    {
        if(valid)
        {
            m_invalidTargets.Remove(id);
        }
        else if(!m_invalidTargets.Contains(id))
        {
            m_invalidTargets.Add(id);
        }
    }
    
    public static bool InvalidTarget(int id)
    {
        return m_invalidTargets.Contains(id);
    }
    
    /// <summary>
    /// Returns the cached component if present, otherwise loads the GameObject from TemplateCache
    /// and caches its ProjectileTemplate. On failure it logs through Logger.Crash and returns null
    /// without caching, so the next call tries again.
    /// </summary>
    private static ProjectileTemplate GetTemplate( string templateName )
    {
        if( m_projectileLibrary.ContainsKey( templateName ) )
        {
            return m_projectileLibrary[templateName];
        }
        
        GameObject go = utils.TemplateCache.getTemplate( templateName );
        
        if( go != null )
        {
            ProjectileTemplate castComponent = go.GetComponent<ProjectileTemplate>();
            if( castComponent != null )
            {
                m_projectileLibrary.Add( templateName, castComponent );
                return castComponent;
            }
            else
            {
                Logger.Crash("Error loading: " + templateName + ", has no ProjectileTemplate Component!");
                return null;
            }
        }
        else
        {
            Logger.Crash( "Error loading: " + templateName + ", no GameObject found!" );
            return null;
        }
    }
    
    private static Projectile GetProjectileFromPool()
    {
		// Grows by a fresh batch only when empty; retired projectiles are pushed back in Update.
		if( m_projectilePool.Count <= 0 )
		{
			for( int i = 0; i < POOL_SIZE_INCREMENT; ++i )
			{
				m_projectilePool.Push( new Projectile() );
			}
		}
		
        return m_projectilePool.Pop();
    }

    private static void AddToBucket(Projectile projectile)
    {
        // A projectile whose template has no material is logged and never put in a bucket, so
        // Update neither moves nor draws it.
        if(projectile.Template.Material == null)
        {
            Logger.Crash(projectile.Template.name + " has no material!");
            return;
        }

        string bucketName = projectile.Template.Material.name + projectile.LUTIndex();
        
        if(!m_projectileBucket.ContainsKey(bucketName))
        {
            m_projectileBucket.Add(bucketName, new List<Projectile>());
        }
        
        m_projectileBucket[bucketName].Add(projectile);
    }
    
    private static void RemoveFromBucket(Projectile projectile)
    {
        // Must build the same key as AddToBucket, so it has to run before dispose clears the
        // template.
        string bucketName = projectile.Template.Material.name + projectile.LUTIndex();

        if(!m_projectileBucket.ContainsKey(bucketName))
        {
            Logger.Bomb("no key " + bucketName);
        }

        // When removal fails, scans every bucket to log which key actually holds the projectile.
        if(!(m_projectileBucket[bucketName].Remove(projectile)))
        {
            foreach(KeyValuePair<string,List<Projectile>> kvp in m_projectileBucket)
            {
                if(kvp.Value.Contains(projectile))
                {
                    Logger.Bomb("actual key was " + kvp.Key + " using " + bucketName);
                }
            }
            Logger.Bomb("remove failed " + bucketName);
        }
        projectile.dispose();
    }
    
    private static int GetTotalActive()
    {
        int retVal = 0;
        foreach(List<Projectile> bucket in m_projectileBucket.Values)
        {
            retVal += bucket.Count;
        }
        return retVal;
    }

    /// <summary>
    /// Straight-line distance over the cached template's speed, in the time units passed to Update,
    /// e.g. 10 units at speed 0.2 gives 50; Create may have overwritten that speed from settings.
    /// </summary>
    public static float GetTravelTime(string templateName, Vector3 start, Vector3 end)
    {
        if(!settings.ProjectileTemplate.Templates.ContainsKey(templateName))
        {
            Logger.Crash("no projectile found called " + templateName);
        }
        settings.ProjectileTemplate templateStore = settings.ProjectileTemplate.Templates[templateName];
        ProjectileTemplate template = GetTemplate(templateStore.Template);
        float distToTravel = Vector3.Distance(start, end);
        return distToTravel/template.Speed;
    }

    /// <summary>
    /// Create the specified source, target, type and speed.
    /// </summary>
    public static void Create(string templateName, Transform sourceTransform, int targetID, Vector3 targetPos, int lutIndex)
    {
        // The settings entry's Template field names the prefab that GetTemplate loads.
        if(!settings.ProjectileTemplate.Templates.ContainsKey(templateName))
        {
            Logger.Crash("no projectile found called " + templateName);
        }
        settings.ProjectileTemplate templateStore = settings.ProjectileTemplate.Templates[templateName];
        ProjectileTemplate template = GetTemplate(templateStore.Template);
        if(template != null)
        {
            // Non-zero settings overwrite fields on the cached template component itself: settings
            // Width sets its Height and Length sets its Width. The change stays on the shared
            // component, so later projectiles of that template keep it until overridden again.
            if(templateStore.Width != 0.0f)
            {
                template.Height = templateStore.Width;
            }
            if(templateStore.Length != 0.0f)
            {
                template.Width = templateStore.Length;
            }
            if(templateStore.Speed != 0.0f)
            {
                template.Speed = templateStore.Speed;
            }
            Projectile retVal = GetProjectileFromPool();
            // Initialize reads the template and spawns the fire effect; AddToBucket then keys the
            // projectile by its material and LUT index.
            retVal.Initialize( template, sourceTransform, targetID, targetPos, lutIndex );
            AddToBucket(retVal);
        }
    }
    
    /// <summary>
    /// Update this instance.
    /// </summary>
    public static void Update( float time )
    {
        // A projectile reaching its target calls RetireProjectile here, which only stages it.
        foreach( List<Projectile> projectiles in m_projectileBucket.Values )
        {
            foreach( Projectile projectile in projectiles )
            {
                projectile.Update( time );
            }
        }
        
        // Strip the expired projectiles and add them to the pool.
        if( m_expiredProjectiles.Count > 0 )
        {
            // RemoveFromBucket clears the template via dispose before the projectile goes back to
            // the pool.
            foreach( Projectile expiredProjectile in m_expiredProjectiles )
            {
                RemoveFromBucket(expiredProjectile);
                m_projectilePool.Push(expiredProjectile);
            }
            m_expiredProjectiles.Clear();
        }
        
        foreach(ExpiredFX fx in m_fxToExpire)
        {
            // E.g. a timeout of 2 with time 0.5 per call expires on the fourth Update.
            fx.Timeout -= time;
            if(fx.Timeout <= 0.0f)
            {
                m_fxToRemove.Add(fx);
            }
        }
        
        if(m_fxToRemove.Count > 0)
        {
            foreach(ExpiredFX fx in m_fxToRemove)
            {
                ObjectPool.ReturnInstance(fx.Obj1, fx.Obj2);
                m_fxToExpire.Remove(fx);
            }
            m_fxToRemove.Clear();
        }
    }
	
	/// <summary>
	/// Stages a projectile to be removed from the active bucket and added to the pool.
	/// </summary>
	public static void RetireProjectile( Projectile expiredProjectile )
	{
		m_expiredProjectiles.Add( expiredProjectile );
	}
    
    /// <summary>
    /// time is the delay before the prefab and instance pair goes back to ObjectPool.
    /// </summary>
    public static void RetireFX(float time, GameObject obj1, GameObject obj2)
    {
        ExpiredFX retVal = new ExpiredFX();
        retVal.Obj1 = obj1;
        retVal.Obj2 = obj2;
        retVal.Timeout = time;
        m_fxToExpire.Add(retVal);
    }

	/// <summary>
	/// Gets the list of active projectiles.
	/// </summary>
	public static Dictionary<string, List<Projectile>> GetProjectiles()
    {
        // Returns the live dictionary itself, so changes made by Update show through it.
        return m_projectileBucket;
    }

    public static void Dispose()
    {
        m_projectileLibrary = null;
        m_projectilePool = null;
        m_expiredProjectiles = null;
        m_fxToExpire = null;
        m_fxToRemove = null;
        m_projectileBucket = null;
        m_invalidTargets = null;
    }
}
