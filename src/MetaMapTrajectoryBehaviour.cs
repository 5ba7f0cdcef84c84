/*
 * Builds a thin mesh path between two directions around the world origin and moves an indicator,
 * plus an optional model, along it according to server time. Init converts the endpoints into a
 * few control points with CalculateSpline, densifies them with a Catmull-Rom pass, and builds the
 * mesh from the result. It also samples evenly spaced marker slots and creates a pool of three
 * marker windows. Each frame, Update turns the current server time into a 0..1 progress value,
 * places the indicator and model, and lets UpdateMarkers rotate the three pooled windows through
 * the slots. Init must run before Update, because Update reads the arrays and objects that Init
 * creates; the dispatcher's zone/sector events toggle the indicator fade and the model until
 * OnDestroy tears everything down.
 */
using UnityEngine;
using metaMap;
using settings;
using utils;

// Creates a Trajectory from point A to point B, uses a splined indicator and a detail marker to indicate from fleets starting position.
public class MetaMapTrajectoryBehaviour : MonoBehaviour 
{
    /// <summary>
    /// Dense samples produced by the Catmull-Rom pass; the indicator and model read positions and
    /// rotations from them by normalized time.
    /// </summary>
    private Vector3[] m_trajectoryPositions;
    private Quaternion[] m_trajectoryRotations;
    private GameObject m_trajectory;
    private GameObject m_indicator;
    private GameObject m_model;
    /// <summary>
    /// Exactly three pooled windows; a slot index modulo 3 picks the entry, so entries are reused
    /// as the path advances.
    /// </summary>
    private FadeBehaviour[] m_fadeBehaviours;
    private DetailMarkerBehaviour[] m_markers;
    /// <summary>
    /// One entry per window slot, m_numWindows long, sampled evenly along m_trajectoryPositions.
    /// </summary>
    private Vector3[] m_markerPositions;
    private Quaternion[] m_markerRotations;
    private FadeBehaviour m_indicatorFade;
    private UILabel m_indicatorLabel;
    private bool m_isDisposing = false;

    public Material MaterialTemplate;
    public GameObject IndicatorTemplate;
    public GameObject ModelTemplate;
    public GameObject TrajectoryWindowTemplate;

    /// <summary>
    /// Spacing in world units between marker slots; for example, a path 0.3 long gets 4 slots.
    /// </summary>
    private const float MIN_DISTANCE_BETWEEN_WINDOWS = 0.075f;

    private int m_numWindows;
    /// <summary>
    /// Slot most recently reached; UpdateMarkers compares it with m_previousIndex and only moves
    /// the pool when the two differ.
    /// </summary>
    private int m_currentIndex = 0;
    private int m_previousIndex = 0;
    private float m_numWindowsReciprical;
    private float m_distTraveled;

    /// <summary>
    /// Milliseconds, on the same clock as TimeUtils.getServerTimeMilliseconds.
    /// </summary>
    private long m_startTime = 0;
    private long m_endTime = 0;

	/// <summary>
	/// Initializes this spline to point to and travel from the start time to end time b/t star coords.
	/// </summary>
	/// <param name="sourceSector">Source star.</param>
	/// <param name="destinationSector">Destination star.</param>
	/// <param name="startTime">Start time.</param>
	/// <param name="endTime">End time.</param>
	public void Init(int sourceSector, int destinationSector, long startTime, long endTime)
	{
		// CREATE TRAJECTORY
		MetaMap.Sector sstar = MetaMap.getSector(sourceSector);
		MetaMap.Sector dstar = MetaMap.getSector(destinationSector);
		
		Vector3 startPosition, endPosition;
		Quaternion starMeshRotation;
		MetaMapManager.WorldPositionFromHex((int)sstar.Position.x, (int)sstar.Position.y, out startPosition, out starMeshRotation);
		// Both calls write starMeshRotation; only the positions are passed on, and
		// sector-to-sector paths always use the parabolic arc.
		MetaMapManager.WorldPositionFromHex((int)dstar.Position.x, (int)dstar.Position.y, out endPosition, out starMeshRotation);
		
		Init(startPosition, endPosition, startTime, endTime, true);
	}

    /// <summary>
    /// Initializes this spline to point to and travel from the start time to end time b/t two world positions.
    /// </summary>
    /// <param name="startPosition">Start position.</param>
    /// <param name="endPosition">End position.</param>
    /// <param name="startTime">Start time.</param>
    /// <param name="endTime">End time.</param>
    public void Init(Vector3 startPosition, Vector3 endPosition, long startTime, long endTime, bool isParabolic)
    {
        m_startTime = startTime;
        m_endTime = endTime;

        // Create Trajectory
        m_trajectory = new GameObject("Trajectory" + startPosition + " to " + endPosition);
        m_trajectory.transform.localPosition = Vector3.zero;
        m_trajectory.transform.localRotation = Quaternion.identity;
        m_trajectory.transform.localScale = Vector3.one;

        // Each endpoint becomes a rotation looking from the origin toward it. The angle between
        // the two sets the sample count: an angle of 0.5 gives (int)(0.5 * 60) = 30 samples.
        var startRot = Quaternion.LookRotation(startPosition);
        var endRot = Quaternion.LookRotation(endPosition);
        var angle = UnityUtils.GetQuaternionDistance(startRot, endRot);

        Vector3[] vertices = CalculateSpline(startRot, endRot, isParabolic);

        // Generate trajectory positions from vertices.
        GameUtils.CalculateCatmullRom(vertices, (int)(angle * 60f), out m_trajectoryPositions, out m_trajectoryRotations);
        if (m_trajectoryPositions.Length <= 1)
        {
            Logger.Crash("MetaMapTrajectoryBehaviour m_trajectory positions <= 1");
        }

        MeshFilter meshFilter = m_trajectory.AddComponent<MeshFilter>();
        meshFilter.mesh = MeshUtils.CreateSplineMesh(m_trajectoryPositions, m_trajectoryRotations, 0.0005f, 3);

        MeshRenderer meshRenderer = m_trajectory.AddComponent<MeshRenderer>();
        if (MaterialTemplate != null)
        {
            // The template is copied, so setting the colour changes only this trajectory's
            // material.
            meshRenderer.material = Instantiate(MaterialTemplate) as Material;
            meshRenderer.material.color = Color.white;
        }
        else
        {
            Logger.Crash("MetaMapTrajectoryBehaviour Missing MaterialTemplate on TrajectoryBehaviour!");
        }

        // Create Model.
        if (ModelTemplate != null)
        {
            m_model = Instantiate(ModelTemplate) as GameObject;
            m_model.transform.parent = m_trajectory.transform;
        }

        // Create grid miniatures.
        if (TrajectoryWindowTemplate != null)
        {
            // Calculates how many detail markers should be on the line.
            float totalDist = 0;
            for (int index = 0; index < m_trajectoryPositions.Length - 1; ++index)
            {
                if (index + 1 > m_trajectoryPositions.Length)
                {
                    Logger.Crash("MetaMapTrajectoryBehaviour Invalid Index " + (index + 1) + " in totalDist calculation m_trajectoryPositions.Length " + m_trajectoryPositions.Length);
                }

                totalDist += Vector3.Distance(m_trajectoryPositions[index], m_trajectoryPositions[index + 1]);
            }

            // Truncates toward zero: a length of 0.3 gives 0.3 / 0.075 = 4 slots, and any length
            // under 0.075 gives none.
            m_numWindows = (int)(totalDist / MIN_DISTANCE_BETWEEN_WINDOWS);

            // Custom objects in this instance are initialized near the zero axis because of floating point error cause by set world position
            // of the camera to 0, see metaMap.MetaCamera, Update().
            m_fadeBehaviours = new FadeBehaviour[3];
            m_markers = new DetailMarkerBehaviour[3];
            for (int index = 0; index < 3; ++index)
            {
                m_fadeBehaviours[index] = (Instantiate(TrajectoryWindowTemplate) as GameObject).GetComponentInChildren<FadeBehaviour>();
                m_fadeBehaviours[index].transform.parent = transform;
                m_markers[index] = m_fadeBehaviours[index].GetComponentInChildren<DetailMarkerBehaviour>();
                m_markers[index].Enable(false);
                m_fadeBehaviours[index].gameObject.SetActive(false);
            }

            if (m_numWindows > m_trajectoryPositions.Length)
            {
                Logger.Crash("MetaMapTrajectoryBehaviour m_numWindows " + m_numWindows + " > m_trajectoryPositions.Length " + m_trajectoryPositions.Length);
            }

            // Position markers.
            m_markerPositions = new Vector3[m_numWindows];
            m_markerRotations = new Quaternion[m_numWindows];
            for (int index = 0; index < m_numWindows; ++index)
            {
                // The fraction index / m_numWindows stays below 1. With 4 slots it samples 0,
                // 0.25, 0.5 and 0.75, so no slot sits at the destination.
                m_markerPositions[index] = GameUtils.CalculateSplinePosition(m_trajectoryPositions, (float)index / m_numWindows);
                m_markerRotations[index] = GameUtils.CalculateSplineRotation(m_trajectoryRotations, (float)index / m_numWindows);
            }

            m_currentIndex = 0;
            m_previousIndex = 0;
        }

        // Create Indicator and position at sourcePosition.
        if (IndicatorTemplate != null)
        {
            m_indicator = Instantiate(IndicatorTemplate) as GameObject;
            m_indicator.transform.parent = m_trajectory.transform;
            m_indicator.transform.localPosition = Vector3.zero;
            m_indicator.transform.localScale = Vector3.one * 0.05f;
            m_indicator.transform.localRotation = Quaternion.identity;

            m_indicatorLabel = m_indicator.GetComponentInChildren<UILabel>();
            m_indicatorFade = m_indicator.GetComponentInChildren<FadeBehaviour>();
        }

        // SHOW INDICATOR IF SECTOR ZOOM LEVEL
        bool isSectorMode = (MetaCamera.Instance.CurrentZoom > MetaCamera.SECTOR_DETAIL_THRESHOLD ? false : true);
        m_indicator.GetComponent<FadeBehaviour>().SetValue((isSectorMode ? 0f : 1f));
        
        // Calculate Normalized time
        long totalTime = m_endTime - m_startTime;
        long currentTime = TimeUtils.getServerTimeMilliseconds();
        currentTime -= m_startTime;
        float normalizedTime = (float)currentTime / (float)totalTime;
        normalizedTime = Mathf.Clamp01(normalizedTime);

        // Set m_currentIndex for FadeBehaviours, to move from previous fade position to current fade position.
        m_currentIndex = GameUtils.CalculateSplineIndex(m_markerPositions, normalizedTime);
        if (m_currentIndex > 0)
        {
            int prevIndex = m_currentIndex - 1;
            if (prevIndex >= 0 &&
                prevIndex < m_markerPositions.Length)
            {
                m_fadeBehaviours[2].gameObject.SetActive(true);

                m_markers[2].Enable(true);
                m_fadeBehaviours[2].FadeIn();
                m_fadeBehaviours[2].transform.position = m_markerPositions[prevIndex];
                m_fadeBehaviours[2].transform.rotation = m_markerRotations[prevIndex];
            }
        }

        MetaMapDispatcher.Instance.OnZoneToSector += OnZoneToSector;
        MetaMapDispatcher.Instance.OnSectorToZone += OnSectorToZone;
    }

    private Vector3[] CalculateSpline(Quaternion startRot, Quaternion endRot, bool isParabolic)
    {
        // Maps the quaternion dot product into 0..1: a dot of 1 gives 0 and 3 control points, and
        // a dot of -1 gives 1 and 12 control points.
        var normalizedDot = 1f - (Quaternion.Dot(startRot, endRot) * 0.5f + 0.5f);
        var numVertices = (int) Mathf.Lerp(3f, 12f, normalizedDot);
        // The loop runs from -1 to numVertices + 1, which is numVertices + 3 points. That puts one
        // extra point beyond each end, stored at index + 1, for the Catmull-Rom end tangents.
        Vector3[] spline = new Vector3[numVertices + 3];

        // wiggle
        for (int index = -1; index <= numVertices + 1; index++)
        {
            float wiggle = 1f;
            if (isParabolic)
            {
                // The radius scale is 1 + 0.125 * sin(pi * t): 1 at both ends and 1.125 at the
                // midpoint.
                float t = index / ((float) numVertices);
                float val = Mathf.Sin(t * Mathf.PI);
                wiggle = 1f + val * 0.125f;
            }
            else
            {
                // w falls from 1 at the start to 0 at the end. The scale 1 + (1 - (1 - w)^12) *
                // 0.125 stays near 1.125 for most of the path and drops to 1 only close to the
                // destination.
                wiggle = ((float) numVertices - index) / numVertices;
                wiggle = 1f + (1f - Mathf.Pow(1f - wiggle, 12f)) * 0.125f;
            }

            // prep
            Quaternion lerp = Quaternion.Slerp(startRot, endRot, (float) index / (float) numVertices);
            // Rotating the unit forward vector gives a point on the unit sphere between the two
            // directions; the wiggle factor then lifts it off the sphere.
            spline[index + 1] = Matrix4x4.TRS(Vector3.zero, lerp, Vector3.one).MultiplyPoint(Vector3.forward);
            spline[index + 1] *= wiggle;
        }

        return spline;
    }

    public void SetTimeLabel(long time)
    {
        if (m_indicatorLabel != null)
        {
            m_indicatorLabel.text = Localizer.lookup("ui", "time_ETA", Localizer.sub("value", TimeUtils.format(time)));
        }
    }

	private void OnSectorToZone()
	{
        // Ignored once OnDestroy has begun tearing the objects down.
        if (m_isDisposing) {return;}
        if (m_indicatorFade)
        {
            m_indicatorFade.FadeIn();
        }
        if (m_model != null)
        {
            m_model.SetActive(false);
        }
    }

	private void OnZoneToSector()
	{
        if (m_isDisposing) {return;}
        if (m_indicatorFade)
        {
            m_indicatorFade.FadeOut();
        }
        if (m_model!= null)
        {
            m_model.SetActive(true);
        }
    }

    private void Update()
    {
        // Set Animation time for Indicator and Model to travel target sectors.
        long totalTime = m_endTime - m_startTime;
        long currentTime = TimeUtils.getServerTimeMilliseconds();
        currentTime -= m_startTime;
        float normalizedTime = (float)currentTime / (float)totalTime;
        normalizedTime = Mathf.Clamp01(normalizedTime);
        Vector3 position = GameUtils.CalculateSplinePosition(m_trajectoryPositions, normalizedTime);
        m_indicator.transform.position = position;
        if (m_model != null)
        {
            m_model.transform.position = position;
            m_model.transform.rotation = GameUtils.CalculateSplineRotation(m_trajectoryRotations, normalizedTime);
        }

        UpdateMarkers(normalizedTime);
    }

    private void UpdateMarkers(float normalizedTime)
    {
        // Fade labels in and out when facing away.
        for (int index = 0; index <= 2; ++index)
        {
            // A positive dot means the marker's direction from the origin points to the camera's
            // side. Only markers that are active and enabled get their distance text refreshed.
            if (Vector3.Dot(Vector3.Normalize(m_markers[index].transform.position), MetaCamera.Instance.Camera.transform.position) > 0)
            {
                if (m_markers[index].isActiveAndEnabled)
                {
                    m_markers[index].Enable(true);
                    m_markers[index].HeaderText = Localizer.lookup("meta", "trajectory_Distance") + ".\n";
                    // World distance times 1000, truncated, followed by the kilometre suffix; for
                    // example, 0.0123 shows as 12.
                    m_markers[index].HeaderText += (int)(Vector3.Distance(m_indicator.transform.position, m_markers[index].transform.position) * 1000) + Localizer.lookup("meta", "navigation_kilometers") + ".";
                }
            }
            else
            {
                m_markers[index].Enable(false);
            }
        }

        // Update fade behaviours.
        m_currentIndex = GameUtils.CalculateSplineIndex(m_markerPositions, normalizedTime);
        // Everything below runs only on frames where the slot index has changed.
        if (m_currentIndex == m_previousIndex)
        {
            return;
        }

        // Can't fade out on the first frame because there is not previous index.
        int oldOldIndex = (m_currentIndex - 2) % 3;
        int oldIndex = (m_currentIndex - 1) % 3;
        int newIndex = m_currentIndex % 3;

        // When the current slot is 1, the fade-out is skipped.
        if (m_currentIndex - 1 != 0)
        {
            // Fade out the oldest detail marker when reaching a new position.
            m_fadeBehaviours[oldOldIndex].FadeOut();
            m_markers[oldOldIndex].Enable(false);
        }

        // Past the last slot, no new marker is placed and m_previousIndex is not advanced.
        if (m_currentIndex > m_markerPositions.Length - 1)
        {
            // Skip rest of work if at max index.
            return;
        }

        // New fading detail marker in when reaching a new position.
        m_markers[newIndex].Enable(true);
        // The alpha is reset to 0 first, so the window fades in from invisible at its new
        // position.
        m_fadeBehaviours[newIndex].SetValue(0);
        m_fadeBehaviours[newIndex].FadeIn();
        m_fadeBehaviours[newIndex].transform.position = m_markerPositions[m_currentIndex];
        m_fadeBehaviours[newIndex].transform.rotation = m_markerRotations[m_currentIndex];

        // Left over detail marker stays in place on oldIndex, we can use transform.position now on resetting our tracking markerIndex.
        m_markers[oldIndex].Enable(true);
        // The middle entry is pinned to the slot reached before this change.
        m_fadeBehaviours[oldIndex].transform.position = m_markerPositions[m_previousIndex];
        m_fadeBehaviours[oldIndex].transform.rotation = m_markerRotations[m_previousIndex];

        m_previousIndex = m_currentIndex;
    }

    private void OnDestroy()
    {
        // Set before the objects are destroyed, so the dispatcher handlers return early from here
        // on.
        m_isDisposing = true;
        Destroy(m_trajectory);
        Destroy(m_indicator);
        if (m_model != null)
        {
            Destroy(m_model);
            m_model = null;
        }

        if (MetaMapDispatcher.Instance != null)
        {
            // Removes the handlers that Init added; this is skipped if the dispatcher no longer
            // exists.
            MetaMapDispatcher.Instance.OnZoneToSector -= OnZoneToSector;
            MetaMapDispatcher.Instance.OnSectorToZone -= OnSectorToZone;
        }

        MaterialTemplate = null;
        IndicatorTemplate = null;

        m_trajectoryPositions = null;
        m_trajectory = null;
        m_indicator = null;
    }
}
