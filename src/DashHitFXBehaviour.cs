/*
 * Fades out a hit effect by raising its Model material's _Fade from 0 toward 1 over LifeTime, and
 * destroys the object after LifeTime seconds.
 */
using UnityEngine;
using utils;


public class DashHitFXBehaviour : MonoBehaviour 
{
	public float LifeTime = 3f;
    private Material m_material;

	private float m_timer;
	
	// Use this for initialization
	void Start () 
	{
	    m_material = UnityUtils.getTransform(gameObject, "Model").GetComponent<Renderer>().material;
	    m_timer = LifeTime;
		
		Object.Destroy(gameObject, LifeTime);
	}
	
	// Update is called once per frame
	void Update () 
	{
		m_timer -= Time.fixedDeltaTime;
		
		// With LifeTime 3 and 1.5 s left, fade is 0.5.
		float fade = 1f - (m_timer / LifeTime);
        m_material.SetFloat("_Fade", fade);
	}
}
