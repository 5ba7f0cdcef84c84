/*
 * Animates a single beam shot: after a random start delay it plays a muzzle flash, grows the beam
 * from zero scale to full over GrowTime, holds it, and destroys the object ShotTime seconds after
 * the start. Start computes every timestamp once from Time.fixedTime. Update compares against
 * those timestamps each frame and reapplies the LUT index to both materials.
 */
using UnityEngine;


public class BeamBehaviour : MonoBehaviour 
{
    private const float BEAM_BASE_LENGTH = 20f;
    private const float BEAM_BASE_WIDTH = 1f;
    
    public float BeamLength = 20f;
    public float GrowTime = 0.5f;
    public float StartVariation = 1f;
    public float ShotTime = 2f;
    public int LUTIndex = 0;
    
    private float m_actualScaleAmount = 1f;
    
    private Material m_additiveMaterial;
    private Material m_muzzleFlashMaterial;
    private ParticleSystem m_muzzleFlash;
    
    private float m_startTime;
    private float m_endGrowTime;
    private float m_startDelay;
    private float m_startFireFX;
    private float m_deathTime;
	private bool m_startFX;
	
	// Use this for initialization
	void Start () 
	{
		m_muzzleFlash = transform.FindChild("MuzzleFlash").GetComponent<ParticleSystem>();
		m_additiveMaterial = transform.FindChild("Additive").renderer.material;
		m_muzzleFlashMaterial = m_muzzleFlash.renderer.material;
		
		m_startDelay = Random.Range(0f, StartVariation);
		// The muzzle flash starts halfway through the random delay, ahead of the beam itself.
		m_startFireFX = Time.fixedTime + (m_startDelay * 0.5f);
		m_startTime = Time.fixedTime + m_startDelay;
		m_endGrowTime = m_startTime + GrowTime;
		m_deathTime = m_startTime + ShotTime;
		
		// Length is relative to a 20-unit base, so BeamLength 40 gives a Z scale of 2.
		m_actualScaleAmount = (BeamLength/BEAM_BASE_LENGTH);
		
		// Zero scale keeps the beam invisible until the delayed start.
		transform.localScale = Vector3.zero;
		
		// A random scroll offset keeps beams fired together from looking identical.
		m_additiveMaterial.SetFloat("_ScrollOffset", Random.Range(0f, 1f));
		
		SetLut();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!m_startFX)
		{
			if(Time.fixedTime > m_startFireFX)
			{
				m_muzzleFlash.Play();
				m_startFX = true;
			}
		}
	
		if(Time.fixedTime < m_startTime)
		{
			return;
		}
	
		SetLength();
		SetLut();
		
		if(Time.fixedTime > m_deathTime)
		{
			Destroy(gameObject);
		}
	}
	
	private void SetLength()
	{
		if(Time.fixedTime > m_endGrowTime)
		{
			transform.localScale = new Vector3(1f, 1f, m_actualScaleAmount);
		}
		else
		{
			// t runs from 0 to -1 while growing, and the negations make the scale positive. For
			// example, 0.25 s into a 0.5 s grow, t is -0.5 and the scale is (0.5, 1, 0.5 times the
			// length factor).
			float t = (m_startTime - Time.fixedTime) / GrowTime;
			transform.localScale = new Vector3(-(t * BEAM_BASE_WIDTH), 1f, -(t * m_actualScaleAmount));
		}
	}
	
	private void SetLut()
	{
		m_additiveMaterial.SetInt("_LUTIndex", LUTIndex);
		m_muzzleFlashMaterial.SetInt("_LUTIndex", LUTIndex);
	}
}
