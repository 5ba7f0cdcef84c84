using UnityEngine;

public class PositionRandomizer : MonoBehaviour 
{
    // Speed to run the smooth step at
    public float Speed;

    // Min and max position on all axis'
    public Vector3 MinPosition;
    public Vector3 MaxPosition;

    // The amount of time to rest before animating again.
    public float RestTime;

    // Use smooth step
    public bool SmoothStep;

    // Calculated from closest distance only!
    private float m_travelTime;
    private float m_timeToTarget;
    private Vector3 m_direction;

    // Set on init and after once cycle completed.
    private Vector3 m_positionInitial;
    private Vector3 m_positionTarget;

    // Timer
    private float m_timer;
	
	private void Start()
	{
        // Set m_initialPosition, as object's velocity, to see when to reset from max to min position.
        m_positionInitial = gameObject.transform.localPosition;
	}

    private void Update()
    {
        // See if randomizer is currentingly at rest or moving.
        if (transform.localPosition == m_positionTarget)
        {
            m_timer -= Time.deltaTime;
            if (m_timer <= 0)
            {
                m_timer = RestTime;

                // Get new position, will be called after rest timer has completed.
                GetNewPosition();
            }
        }
        else
        {
            UpdatePosition();
        }
    }

    // Get a new position to travel too.
    private void GetNewPosition()
    {
        // Set target position.
        m_positionTarget = new Vector3(Random.Range(MinPosition.x, MaxPosition.x),
            Random.Range(MinPosition.y, MaxPosition.y), Random.Range(MinPosition.z, MaxPosition.z));

        // Set timer to rest once it reaches target position.
        m_positionInitial = transform.localPosition;
        // Travel time is distance divided by Speed; a Speed of 0 makes this infinite, and the
        // object would then stay at its start.
        m_timeToTarget = Vector3.Distance(m_positionTarget, m_positionInitial) * (1f / Speed);
        if (m_timeToTarget == 0) { m_timeToTarget = 0.001f; }	// Avoid divide by zero error.
        m_travelTime = 0f;
    }

    // Moves the object towards the target position.
    private void UpdatePosition()
    {

        m_travelTime += Time.deltaTime;

        // Normalize position.
        float normalizedPosition = m_travelTime / m_timeToTarget;
        normalizedPosition = Mathf.Clamp01(normalizedPosition);

        // Apply smooth step to smooth out the transition.
        Vector3 value;
        if (SmoothStep)
        {
            float smoothStep = Mathf.SmoothStep(0f, 1f, normalizedPosition);
            value = Vector3.Lerp(m_positionInitial, m_positionTarget, smoothStep);
        }
        else
        {
            value = Vector3.Lerp(m_positionInitial, m_positionTarget, normalizedPosition);
        }

        // Set actual position value.
        gameObject.transform.localPosition = value;
    }
}
