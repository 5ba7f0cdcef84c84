using UnityEngine;

public class RotationRandomizer : MonoBehaviour
{
	public bool IgnoreTimeScale;

    // No min or max angle, just continuous rotation.
    public bool Simple;

	public enum EAxis
    {
        X,
		Y,
		Z
    }
	public EAxis Axis;
    public float Speed;

	// Min and max angle the object will reach before changing direction.
    public float MinAngle;
    public float MaxAngle;

    public float RestTime;
    public bool SmoothStep;

	// Track current and target angles.
	private float m_angle;
	/// <summary>
	/// Start angle of the current sweep, needed to normalise progress for smooth step.
	/// </summary>
	private float m_angleInitial;
	private float m_angleTarget;

	// Rest timer for smooth step when not using simple rotation
	private float m_timer;

    // Initial rotation to base angle calculations off of.
    private Quaternion m_initialRotation;
	
	private void Start()
	{
        m_initialRotation = gameObject.transform.localRotation;
	}
	
	private void Update ()
	{
		float deltaTime = Time.deltaTime;

		if ( IgnoreTimeScale )
		{
			deltaTime = Time.unscaledDeltaTime;
		}

		if ( Simple )
		{
			m_angle += Speed * deltaTime;
			SetRotation(m_angle);
		}
		else if(m_angle == m_angleTarget)
		{
			m_timer -= deltaTime;
			if ( m_timer <= 0 )
			{
				m_timer = RestTime;
				GetNewAngle();
			}
		}
		else
		{
			UpdateSmoothRotation();
		}
	}

    // Generates a new angle to rotate to use in the Update method.
    private void GetNewAngle()
    {
        // Pick a target angle.
        m_angleTarget = Random.Range(MinAngle, MaxAngle);
        m_angleInitial = m_angle;
    }

    // Updates rotation tracking angle to use smooth step to set final rotation.
    private void UpdateSmoothRotation()
    {
        // Get orientation vector from target angle and initial point.
        float val = (m_angle > m_angleTarget) ? -Speed : Speed;

		if ( IgnoreTimeScale )
		{
			val *= Time.unscaledDeltaTime;
		}
		else
		{
			val *= Time.deltaTime;
		}

		// Smaller increments overshoot target rotations, clamp in this case.
        if (Mathf.Abs(m_angleTarget - m_angle) <= Mathf.Abs(val))
        {
            m_angle = m_angleTarget;
        }
        else
        {
            m_angle += val;
        }

        float mappedValue;
        // Smooth step from start angle to end angle.
		// Source: http://unity3d.com/support/documentation/ScriptReference/Mathf.SmoothStep.html
		if (SmoothStep)
        {
            // Progress from 0 to 1 through the current sweep; if the new target equals the start
            // this becomes 0/0, so it is only reached when the two differ.
            float smoothStep = (m_angle - m_angleInitial) / (m_angleTarget - m_angleInitial);
            mappedValue = Mathf.SmoothStep(m_angleInitial, m_angleTarget, smoothStep);
        }
        else
        {
            mappedValue = m_angle;
        }

        // Apply mapped angle.
        SetRotation(mappedValue);
    }

    // Last function used to set the actual rotation, called from above two functions.
    private void SetRotation(float actualAngle)
    {
        // Z is the default axis; only X and Y override it.
        Vector3 axis = Vector3.forward;

        switch (Axis)
        {
			case EAxis.X:

				axis = Vector3.right;
				break;
				
			case EAxis.Y:
				
				axis = Vector3.up;
				break;
	    }

        // The offset is applied in front of the starting rotation, so the angle turns around the
        // parent's axis rather than the object's own.
        gameObject.transform.localRotation = Quaternion.AngleAxis(actualAngle, axis) * m_initialRotation;
    }
}
