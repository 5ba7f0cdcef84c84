using UnityEngine;
using utils;
using metaMap;

// Base marker class, has the functionality to fade in and out the marker when it is close to the camera.
public class DetailMarkerBehaviour : MonoBehaviour
{
    private const float MIN_FADE_VALUE = 0.75f;
    private const float MAX_FADE_VALUE = 1.0f;
    private const float THROTTLE_TIME = 0.25f;	// Update labels on screen once every 1/4 second.

	// Header label properties.
	public string HeaderText;
	public int FontSize;

	public enum ELabelType
	{
		Rotation,
		RotationX,
		RotationY,
		RotationZ,
		Scale,
		Position,
		TextBody
	}
	public ELabelType LabelType;

	// DEBUG: Transform to read from.
	public Transform TransformFeed;

	// Fade
	protected float m_alpha;

    // For updating of rotation of labels.
    private Vector3 m_lastPosition;

    // Label
    protected UILabel m_labelHeader;
    protected Transform m_labelHeaderAnchor;
	protected float m_throttleTimer;

	private void Start()
	{
        Init();
	}

	protected virtual void Init()
	{
        // Create Label
        GameObject templateLabelHeader = NGUIUtils.Create("Meta2/Prefabs/SchematicHeaderA", 2);
        m_labelHeader = templateLabelHeader.GetComponent<UILabel>();
        m_labelHeader.text = HeaderText;
        m_labelHeader.fontSize = FontSize;

        m_labelHeaderAnchor = UnityUtils.getTransform(gameObject, "LabelHeaderAnchor");

        if (MetaMapDispatcher.Instance != null)
        {
            MetaMapDispatcher.Instance.OnPan += OnCameraPan;
            MetaMapDispatcher.Instance.OnZoom += OnCameraZoom;
        }

        m_throttleTimer = 0f;
	}

	public void Enable(bool value)
	{
		if (m_labelHeader != null)
		{
			m_labelHeader.enabled = value;
        }
	}

	// DEBUG: Used to track and throttle text update of certain transforms that update too frequently.
	public void RegisterTransformForLabel(Transform transform)
	{
		TransformFeed = transform;
	}

    public virtual void SetFade(float fadeValue)
    {
        // Dividing by THROTTLE_TIME reuses 0.25 as the fade width, so the 0.75 to 1.0 input maps
        // to 0 to 1; e.g. 0.875 maps to 0.5 before smoothing.
        m_alpha = (fadeValue - MIN_FADE_VALUE) / THROTTLE_TIME;
        m_alpha = Mathf.SmoothStep(0f, 1f, m_alpha);

        if (renderer != null)
        {
            renderer.material.color = Color.Lerp(new Color(1f, 1f, 1f, 0f), Color.white, m_alpha);
        }

		if (m_labelHeader != null)
        {
			m_labelHeader.alpha = m_alpha;
			// Hides the label object fully at zero alpha, so invisible labels are skipped by NGUI.
			m_labelHeader.gameObject.SetActive((m_alpha > 0 ));
        }
	}

	private void LateUpdate()
	{
        // Turning to face the camera only when the marker has moved, or on pan/zoom events, saves
        // doing it every frame.
        if (m_lastPosition != gameObject.transform.position)
        {
            UpdateRotation();
        }

		UpdateLabels();
    }

	protected virtual void UpdateLabels()
	{
		// Label text is rebuilt at most four times per second, but the overlay position below is
		// updated every frame.
		m_throttleTimer -= Time.deltaTime;

		if (m_throttleTimer <= 0)
		{
			m_throttleTimer = THROTTLE_TIME;

			switch (LabelType)
			{
				case ELabelType.Rotation:
					if (TransformFeed)
					{
						m_labelHeader.text = TransformFeed.localRotation.x + "\n";
						m_labelHeader.text += TransformFeed.localRotation.y + "\n";
						m_labelHeader.text += TransformFeed.localRotation.z + "\n";
					}
					break;
				
				case ELabelType.RotationX:
					if (TransformFeed)
					{
						m_labelHeader.text = TransformFeed.localRotation.x + "";
					}
					break;
					
				case ELabelType.RotationY:
					if (TransformFeed)
					{
						m_labelHeader.text = TransformFeed.localRotation.y + "";
					}
					break;
					
				case ELabelType.RotationZ:
					if (TransformFeed)
					{
						m_labelHeader.text = TransformFeed.localRotation.z + "";
					}
					break;

				default:
					m_labelHeader.text = HeaderText;
					break;
			}
		}

		// Update UILabel to face front of camera and stay at a constant size with changing perspective.
		UpdateLabel(m_labelHeader, m_labelHeaderAnchor);
	}

    // Updates rotation of body and labels on subscription event.
    private void OnCameraPan()
    {
        UpdateRotation();
    }

    private void OnCameraZoom()
    {
        UpdateRotation();
    }

    private void UpdateRotation()
    {
        if (MetaCamera.Instance == null) { return; }

        // Update rotation only when panned, for performance.
        Vector3 cameraDirection = -MetaCamera.Instance.Camera.transform.forward;

        // Faces the marker opposite to the camera's forward direction, which is camera-parallel
        // billboarding rather than pointing at the camera position.
        gameObject.transform.rotation = Quaternion.LookRotation(cameraDirection);
        m_lastPosition = gameObject.transform.position;
    }

    protected void UpdateLabel(UILabel label, Transform transform)
    {
        if (label != null &&
            MetaCamera.Instance != null)
        {
            NGUIMath.OverlayPosition(label.gameObject.transform, transform);
        }
    }

	public virtual void OnDestroy()
	{
        if (m_labelHeader != null)
        {
            Destroy(m_labelHeader.gameObject);
        }

        if (MetaMapDispatcher.Instance != null)
        {
            MetaMapDispatcher.Instance.OnPan -= OnCameraPan;
            MetaMapDispatcher.Instance.OnZoom -= OnCameraZoom;
        }
	}
}
