using UnityEngine;

public class ScaleRandomizer : MonoBehaviour 
{
    public RotationRandomizer.EAxis Axis;
    public float Speed;

	// Min and max scale the object will reach before changing direction.
    public float MinScale;
    public float MaxScale;

    public float RestTime;
    public bool SmoothStep;

	// Track current and target scales.
	private float m_scale;
	private float m_scaleInitial;
	private float m_scaleTarget;

	// Rest timer between scale changes.
	private float m_timer;
	
    // Initial scale to base off.
	private Vector3 m_initialScale;
	
	private void Start()
	{
        m_initialScale = gameObject.transform.localScale;
        
		// Initial m_scale tracker in case GetNewScale() is overriden.
        GetNewScale();
        m_scale = m_scaleTarget;
		}
	
	private void Update()
	{
		// Exact comparison holds because UpdateScale clamps onto the target when the remaining gap
		// is within one step.
		if(m_scale == m_scaleTarget)
		{
			m_timer -= Time.deltaTime;
			if ( m_timer <= 0 )
			{
				m_timer = RestTime;
				GetNewScale();
			}
		}
		else
		{
			UpdateScale();
		}
	}
	
    // Generates a new scale to use in the Update method.
    private void GetNewScale()
    {
        // Pick a target scale.
        m_scaleTarget = Random.Range(MinScale, MaxScale);
        m_scaleInitial = m_scale;
    }
	
    // Updates tracking scale to use smooth step to set final scale.
    private void UpdateScale()
    {
        // Get direction from target scale and current scale.
        float val = (m_scale > m_scaleTarget) ? -Speed : Speed;
		val *= Time.deltaTime;
		
		// Smaller increments overshoot target scales, clamp in this case.
        if (Mathf.Abs(m_scaleTarget - m_scale) <= Mathf.Abs(val))
        {
            m_scale = m_scaleTarget;
        }
        else
        {
            m_scale += val;
        }
        
        float mappedValue;
        // Smooth step from start scale to end scale.
		// Source: http://unity3d.com/support/documentation/ScriptReference/Mathf.SmoothStep.html
		if (SmoothStep)
        {
            // Progress through the current scale change, from 0 to 1; the two ends differ whenever
            // this runs because equality sends Update to the rest branch.
            float smoothStep = (m_scale - m_scaleInitial) / (m_scaleTarget - m_scaleInitial);
            mappedValue = Mathf.SmoothStep(m_scaleInitial, m_scaleTarget, smoothStep);
        }
        else
        {
            mappedValue = m_scale;
        }

        // Apply mapped scale.
        Vector3 axis;
        switch (Axis)
        {
            case RotationRandomizer.EAxis.X:
                axis = new Vector3(mappedValue, m_initialScale.y, m_initialScale.z);
                break;
            case RotationRandomizer.EAxis.Y:
                axis = new Vector3(m_initialScale.x, mappedValue, m_initialScale.z);
                break;
            // Any axis other than X or Y, which is Z, scales along z.
            default:
                axis = new Vector3(m_initialScale.x, m_initialScale.y, mappedValue);
                break;
        }
        gameObject.transform.localScale = axis;
    }
}
