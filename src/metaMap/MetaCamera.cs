using UnityEngine;

namespace metaMap
{
	// The camera of the meta map scene: it orbits the planet (at the origin) at distance
	// CurrentZoom, at longitude CurrentThetaAngle and latitude CurrentPhiAngle (degrees), looking
	// at its centre. While its input is enabled a drag turns it; moveTo turns and zooms it to a
	// sector. The dispatcher hears of each turn and zoom. Zooms under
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

		private const float TURN_SPEED = 90f;
		private const float ZOOM_SPEED = 60f;

		private bool m_inputEnabled = true;
		// Where a move (moveTo) takes the camera, while it is under way.
		private bool m_moving = false;
		private float m_targetTheta, m_targetPhi, m_targetZoom;
		private float m_lastTheta = float.NaN, m_lastPhi, m_lastZoom;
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

		// Turns to the hex (column x, row y; MetaMapManager.WorldPositionFromHex) and zooms in to
		// its sector's detail.
		public void moveTo(Vector2 hex)
		{
			m_targetTheta = (hex.x + (((int)hex.y & 1) != 0 ? 0.5f : 0f)) * 6f;
			m_targetPhi = hex.y * 6f * 0.866f;
			m_targetZoom = SECTOR_DETAIL_THRESHOLD;
			m_moving = true;
		}

		void Update()
		{
			if (m_moving)
			{
				float step = TURN_SPEED * Time.deltaTime;
				CurrentThetaAngle = toward(CurrentThetaAngle, m_targetTheta, step);
				CurrentPhiAngle = toward(CurrentPhiAngle, m_targetPhi, step);
				CurrentZoom = toward(CurrentZoom, m_targetZoom, ZOOM_SPEED * Time.deltaTime);
				m_moving = CurrentThetaAngle != m_targetTheta || CurrentPhiAngle != m_targetPhi || CurrentZoom != m_targetZoom;
			}
			else if (m_inputEnabled)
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

		private static float toward(float from, float to, float step)
		{
			return Mathf.Abs(to - from) <= step ? to : (to > from ? from + step : from - step);
		}

		private void place()
		{
			Quaternion rotation = Quaternion.Euler(CurrentPhiAngle, -CurrentThetaAngle, 0f);
			transform.position = rotation * (Vector3.back * CurrentZoom);
			transform.rotation = rotation;
			dispatch();
		}

		// The dispatcher hears of each turn and zoom, and of the detail thresholds crossed.
		private void dispatch()
		{
			MetaMapDispatcher d = MetaMapDispatcher.Instance;
			if (d == null || (CurrentThetaAngle == m_lastTheta && CurrentPhiAngle == m_lastPhi && CurrentZoom == m_lastZoom))
			{
				return;
			}
			bool first = float.IsNaN(m_lastTheta);
			if ((first || CurrentThetaAngle != m_lastTheta || CurrentPhiAngle != m_lastPhi) && d.OnPan != null) d.OnPan();
			if ((first || CurrentZoom != m_lastZoom) && d.OnZoom != null) d.OnZoom();
			if (!first)
			{
				if (m_lastZoom > WORLD_DETAIL_THRESHOLD && CurrentZoom <= WORLD_DETAIL_THRESHOLD && d.OnWorldToZone != null) d.OnWorldToZone();
				if (m_lastZoom <= WORLD_DETAIL_THRESHOLD && CurrentZoom > WORLD_DETAIL_THRESHOLD && d.OnZoneToWorld != null) d.OnZoneToWorld();
				if (m_lastZoom > SECTOR_DETAIL_THRESHOLD && CurrentZoom <= SECTOR_DETAIL_THRESHOLD && d.OnZoneToSector != null) d.OnZoneToSector();
				if (m_lastZoom <= SECTOR_DETAIL_THRESHOLD && CurrentZoom > SECTOR_DETAIL_THRESHOLD && d.OnSectorToZone != null) d.OnSectorToZone();
			}
			m_lastTheta = CurrentThetaAngle;
			m_lastPhi = CurrentPhiAngle;
			m_lastZoom = CurrentZoom;
		}
	}
}
