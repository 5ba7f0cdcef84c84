using UnityEngine;

namespace metaMap
{
	// The camera of the meta map scene: it orbits the planet (at the origin) at distance
	// CurrentZoom, at longitude CurrentThetaAngle and latitude CurrentPhiAngle (degrees), looking
	// at its centre. While its input is enabled a drag turns it. Zooms under
	// SECTOR_DETAIL_THRESHOLD show a sector's detail, up to WORLD_DETAIL_THRESHOLD its zones,
	// beyond that the whole world.
	public class MetaCamera : MonoBehaviour
	{
		public const float SECTOR_DETAIL_THRESHOLD = 30f;
		public const float WORLD_DETAIL_THRESHOLD = 60f;
		private const float MIN_ZOOM = 15f;
		private const float MAX_ZOOM = 120f;
		private const float MAX_PHI = 80f;
		private const float DRAG_DEGREES_PER_PIXEL = 0.2f;

		public static MetaCamera Instance = null;

		public float CurrentThetaAngle = 0f;
		public float CurrentPhiAngle = 0f;
		public float CurrentZoom = MAX_ZOOM;

		private bool m_inputEnabled = true;
		private bool m_dragging = false;
		private Vector3 m_lastPointer;

		public Camera Camera
		{
			get { return GetComponent<Camera>(); }
		}

		// 0 at the nearest zoom, 1 at the farthest.
		public float CurrentNormalizedZoom
		{
			get { return (CurrentZoom - MIN_ZOOM) / (MAX_ZOOM - MIN_ZOOM); }
		}

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		// Turns the player's control of the camera on or off.
		public void enable(bool active)
		{
			m_inputEnabled = active;
			m_dragging = false;
		}

		void Update()
		{
			if (m_inputEnabled)
			{
				Vector3 pointer = Input.mousePosition;
				bool down = Input.GetMouseButton(0) && UICamera.hoveredObject == null;
				if (down && m_dragging)
				{
					Vector3 delta = pointer - m_lastPointer;
					CurrentThetaAngle = ((CurrentThetaAngle - delta.x * DRAG_DEGREES_PER_PIXEL) % 360f + 360f) % 360f;
					CurrentPhiAngle = Mathf.Clamp(CurrentPhiAngle - delta.y * DRAG_DEGREES_PER_PIXEL, -MAX_PHI, MAX_PHI);
				}
				m_dragging = down;
				m_lastPointer = pointer;
			}
			place();
		}

		private void place()
		{
			Quaternion rotation = Quaternion.Euler(CurrentPhiAngle, -CurrentThetaAngle, 0f);
			transform.position = rotation * (Vector3.back * CurrentZoom);
			transform.rotation = rotation;
		}
	}
}
