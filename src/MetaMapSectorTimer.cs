/*
 * Shows a two-ring sector clock. The medium ring and hand sweep once per server-time second, and
 * the large ring and hand follow NormalizedTime. Create instantiates the prefab and sets the
 * colour before Start runs, so the colour is available when Start builds both ring meshes with a
 * darker and a brighter tint. Start requires the Glass, MediumHand, LargeHand and Snowflakes
 * children, a FadeBehaviour on the same object, and an existing MetaMapDispatcher. Those
 * dispatcher events fade the clock out when moving from sector to zone and back in when moving
 * from zone to sector.
 */
using metaMap;
using utils;
using UnityEngine;

public class MetaMapSectorTimer : MonoBehaviour
{
    private const float TIMER_MULTIPLIER = 60f;
    private const int ARC_DIVISION = 6;
    private const float COLOR_MULTIPLIER_INCREASE = 1.2f;
    private const float COLOR_MULTIPLIER_DECREASE = 0.8f;

	public float NormalizedTime;
	public bool Paused;

	private MetaMapTimerMesh m_mediumTimer;
    private MetaMapTimerMesh m_largeTimer;
    private Transform m_mediumHandTransform;
    private Transform m_largeHandTransform;
	private FadeBehaviour m_fade;
    private Color m_color;

    private float m_secondTimer;

    public static MetaMapSectorTimer Create(GameObject owner)
    {
        GameObject timer = (GameObject)MonoBehaviour.Instantiate(
                utils.TemplateCache.getTemplate("Meta2/Prefabs/SectorTimer"));
        timer.transform.parent = owner.transform;
        timer.transform.localPosition = Vector3.zero;
        timer.transform.localRotation = Quaternion.identity;
        // Scaled to 0.4 of its parent, centred on the owner with no rotation of its own.
        timer.transform.localScale = Vector3.one * 0.4f;

        MetaMapSectorTimer timerBehaviour = timer.AddComponent<MetaMapSectorTimer>();
        // Called before Start runs, which is what makes m_color available for the mesh tints built
        // in Start.
        timerBehaviour.SetColor(metaMap.SectorState.OWNED_OUTLINE);
        return timerBehaviour;
	}

    void Start()
    {
        m_secondTimer = 0f;

		Transform glassRenderer = UnityUtils.getTransform(gameObject, "Glass");
		// Glass and hands use queue 3004, one above the ring meshes at 3003, so they draw over the
		// rings.
		glassRenderer.renderer.material.renderQueue = 3004;

        // The medium ring is tinted at 0.8 of the colour and the large ring at 1.2. The Color
        // constructor used here leaves alpha at 1.
        m_mediumTimer = new MetaMapTimerMesh(gameObject, "MediumTimerMesh", "Meta2/Materials/AlphaColor", new Color(m_color.r * COLOR_MULTIPLIER_DECREASE, m_color.g * COLOR_MULTIPLIER_DECREASE, m_color.b * COLOR_MULTIPLIER_DECREASE), 3003);
        m_mediumTimer.InnerRadius = 1.1f;
        m_mediumTimer.OuterRadius = 1.6f;
        m_mediumTimer.ArcDivision = ARC_DIVISION;

        m_largeTimer = new MetaMapTimerMesh(gameObject, "LargeTimerMesh", "Meta2/Materials/AlphaColor", new Color(m_color.r * COLOR_MULTIPLIER_INCREASE, m_color.g * COLOR_MULTIPLIER_INCREASE, m_color.b * COLOR_MULTIPLIER_INCREASE), 3003);
        // The large ring begins 0.1 outside the medium ring's outer radius, leaving a gap between
        // them.
        m_largeTimer.InnerRadius = 1.7f;
        m_largeTimer.OuterRadius = 2.2f;
        m_largeTimer.ArcDivision = ARC_DIVISION;

        m_mediumHandTransform = UnityUtils.getTransform(gameObject, "MediumHand");
        m_largeHandTransform = UnityUtils.getTransform(gameObject, "LargeHand");

		UnityUtils.SetRenderQueue(m_mediumHandTransform.gameObject, 3004);
		UnityUtils.SetRenderQueue(m_largeHandTransform.gameObject, 3004);

		m_fade = gameObject.GetComponent<FadeBehaviour>();

        MetaMapDispatcher.Instance.OnSectorToZone += OnSectorToZone;
        MetaMapDispatcher.Instance.OnZoneToSector += OnZoneToSector;
    }

    void Update()
	{
		if (Paused)
		{
			// While paused, both rings and hands show a full turn.
			NormalizedTime = 1f;
            m_secondTimer = 1f;
		}

		else 
		{
			NormalizedTime += 0.000001f;
            // Uses the millisecond part of server time; for example 12345 ms gives 345, then
            // 0.345.
            m_secondTimer = ((long)utils.TimeUtils.getServerTimeMilliseconds() % 1000);
            m_secondTimer /= 1000f;
        }

        m_mediumTimer.Update(m_secondTimer);
        // Mathf.PI times 57.29578 is about 180, so the factor of 2 makes one unit a full 360
        // degree turn; 0.345 rotates the hand about 124 degrees.
        m_mediumHandTransform.localRotation = Quaternion.AngleAxis((m_secondTimer * (Mathf.PI * 57.29578f)) * 2f, Vector3.forward);

        float largeNormalizedTime = NormalizedTime;
        m_largeTimer.Update(largeNormalizedTime);
        m_largeHandTransform.localRotation = Quaternion.AngleAxis((largeNormalizedTime * (Mathf.PI * 57.29578f)) * 2f, Vector3.forward);
    }

    /// <summary>
    /// Changes only the snowflake tint, at alpha 0.25, and the stored colour. When called after
    /// Start, the ring meshes keep the tint they were built with.
    /// </summary>
    public void SetColor(Color color)
    {
        Transform m_snowTransform = UnityUtils.getTransform(gameObject, "Snowflakes");
        Color snowColor = new Color(color.r, color.g, color.b, 0.25f);
        UnityUtils.setColor(m_snowTransform.gameObject, snowColor);
        m_color = color;
    }

    private void OnSectorToZone()
    {
        m_fade.FadeOut();
	}

	private void OnZoneToSector()
	{
		m_fade.FadeIn();
	}
	
	void OnDestroy()
	{
		if (MetaMapDispatcher.Instance != null)
		{
            MetaMapDispatcher.Instance.OnSectorToZone -= OnSectorToZone;
            MetaMapDispatcher.Instance.OnZoneToSector -= OnZoneToSector;
        }
    }
}
