/*
 * Drives an indicator's shader intensity and a sampled animation pose from a local timer that
 * ramps between 0 and 0.5 seconds. Map transitions into a zone ramp it up after a short random
 * delay, and transitions out of a zone ramp it down. When it reaches zero the GameObject is
 * deactivated. Start picks the initial state from the camera zoom and hides the indicator whenever
 * a sandbox dispatcher exists.
 */
using metaMap;
using UnityEngine;

public class IndicatorBehaviour : MonoBehaviour
{
	public float Intensity = 1f;

    private Renderer[] m_renderers;
	
	private Animation m_anim;
	private const string CLIP = "IndicatorThreat";
	private const float ANIM_TIME = 0.5f;
	private float m_time;
	private float m_timeTarget;
	private float m_delayTime;

	void Start()
	{
		m_renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in m_renderers)
        {
		    // Queue 3100 places these materials after the standard transparent queue of 3000.
		    r.material.renderQueue = 3100;
        }

        m_anim = GetComponentInChildren<Animation>();
        if (m_anim)
        {
            // Speed 0 keeps the clip from advancing by itself; Set poses it manually by sampling.
            m_anim[CLIP].speed = 0f;
        }

		if (MetaMapDispatcher.Instance != null)
		{
			MetaMapDispatcher.Instance.OnZoneToWorld += Disable;
			MetaMapDispatcher.Instance.OnZoneToSector += Disable;
			MetaMapDispatcher.Instance.OnWorldToZone += Enable;
			MetaMapDispatcher.Instance.OnSectorToZone += Enable;
		}

		m_time = 0f;
		m_timeTarget = 0f;
		if (MetaCamera.Instance != null)
		{
			// Outside the zoom band (at or below the sector threshold, or above the world
			// threshold) the indicator starts hidden; inside the band it ramps in.
			if ((MetaCamera.Instance.CurrentZoom <= MetaCamera.SECTOR_DETAIL_THRESHOLD) ||
				(MetaCamera.Instance.CurrentZoom > MetaCamera.WORLD_DETAIL_THRESHOLD))
			{
				m_timeTarget = 0f;
				Set(0f);
			}
			else
			{
				Enable();
			}
		}

		if (ZoneWarSandboxDispatcher.Instance != null)
		{
			Set(0f);
		}
	}

	public void Disable()
	{
		m_timeTarget = 0f;
	}

	public void Enable()
	{
		m_timeTarget = ANIM_TIME;
		// A random delay of 0 to 0.25 seconds staggers indicators so they don't all appear
		// together.
		m_delayTime = Random.Range(0f, ANIM_TIME * 0.5f);
        gameObject.SetActive(true);
	}

	void Update()
    {
        m_delayTime -= Time.deltaTime;
        if (m_delayTime < 0f)
        {
			if (m_time != m_timeTarget)
			{
				m_time += (m_time <= m_timeTarget) ? Time.deltaTime : -Time.deltaTime;
				// Clamping makes m_time reach 0 or ANIM_TIME exactly, so the update stops once
				// there; for example m_time 0.25 gives a normalised value of 0.5.
				m_time = Mathf.Clamp(m_time, 0f, ANIM_TIME);
				float normalizedValue = m_time / ANIM_TIME;
				Set(normalizedValue);
			}
		}
	}

	private void Set(float normalizedTime)
	{
		foreach (Renderer r in m_renderers)
		{
			// Squaring eases the ramp: a normalised value of 0.5 gives 0.25 times Intensity.
			r.material.SetFloat("_Intensity", (normalizedTime * normalizedTime) * Intensity);
		}

        if (m_anim)
        {
            m_anim[CLIP].time = m_time;
		    m_anim[CLIP].normalizedTime = normalizedTime;
            // The clip is enabled only for the Sample call and then disabled again, so the pose is
            // applied once without the clip playing.
            m_anim[CLIP].enabled = true;
            m_anim[CLIP].weight = 1f;
            m_anim.Sample();
            m_anim[CLIP].enabled = false;
        }

		// Deactivating stops Update, so only Enable can bring the indicator back.
		if (normalizedTime == 0f) gameObject.SetActive(false);
	}

	public void OnDestroy()
	{
		if (MetaMapDispatcher.Instance != null)
		{
			MetaMapDispatcher.Instance.OnZoneToWorld -= Disable;
			MetaMapDispatcher.Instance.OnZoneToSector -= Disable;
			MetaMapDispatcher.Instance.OnWorldToZone -= Enable;
			MetaMapDispatcher.Instance.OnSectorToZone -= Enable;
		}
	}
}
