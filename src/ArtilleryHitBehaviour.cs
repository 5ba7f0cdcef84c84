/*
 * Spawns a timed series of pooled hit effects at random points around the object, then removes the
 * object itself. Update calls CreateFX every DelayBetweenHits seconds until the shot count passes
 * NumHits, and then schedules its own destruction once. Each spawned effect is handed back to the
 * pool by a ProcessManager callback DeathDelay seconds later.
 */
using UnityEngine;
using Engine;
using utils;

public class ArtilleryHitBehaviour : MonoBehaviour 
{
	public float Radius = 5f;
	public float DelayBetweenHits = 0.1f;
	public float DeathDelay = 3f;
	public int NumHits = 1;
	public int LutIndex = 3;
	
	public GameObject HitFXTemplate;
	
	private float m_nextSpawnTime;
	private float m_delay;
	private int m_shotsFired;
	private bool m_flaggedForDispose;
	
	// Use this for initialization
	void Start () 
	{
		// The first hit waits one full interval after start instead of firing at once.
		m_nextSpawnTime = Time.fixedTime + DelayBetweenHits;
		useGUILayout = false;
	}
	
	// Update is called once per frame
	void Update () 
	{      	
        if (m_shotsFired <= NumHits)
        {		
			if (Time.fixedTime > m_nextSpawnTime)
			{
				CreateFX();
				m_nextSpawnTime = Time.fixedTime + DelayBetweenHits;
			}
		}
		else
		{
			if(!m_flaggedForDispose)
			{
				Destroy(gameObject, DeathDelay);
				m_flaggedForDispose = true;
			}
		}
    }
	
	private void CreateFX()
	{	
		// The shot is counted before the slot check, so a hit skipped for lack of a free callback
		// slot is not retried.
		m_shotsFired++;

        if (ProcessManager.instance.callbackAvailable())
        {	
			//A little variance around the radius
			float ang = Random.Range(0.0f, 2f * Mathf.PI);
			Vector3 randVec = new Vector3(Mathf.Sin(ang), 0f, Mathf.Cos(ang));
			// The offset lies on the XZ plane, between a quarter of Radius and Radius from the
			// centre; with Radius 5 that is 1.25 to 5 units.
			randVec *= Random.Range(Radius * 0.25f, Radius);
			
			var hit = ObjectPool.GetInstance(HitFXTemplate, randVec + transform.position, Quaternion.identity);
			utils.UnityUtils.SetLUT(hit, LutIndex);
            // The pooled instance is passed as callback data, and destroyFX receives it back after
            // DeathDelay to return it to the pool.
            ProcessManager.instance.addCallback(DeathDelay, destroyFX,hit);
		}
	}

    private void destroyFX(object data)
    {
        fx.FXManager.disposePooledFX(data,HitFXTemplate);
        
    }
}
