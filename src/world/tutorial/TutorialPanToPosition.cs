using Engine;
using UnityEngine;

namespace world.tutorial
{
	// Pans the camera to a place of the world (and from zoom x to zoom y when zoom is not zero)
	// over SECONDS, then gives way to the next layer.
	public class TutorialPanToPosition : Layer
	{
		public const float SECONDS = 1.0f;

		private Vector3 m_target;
		private Vector2 m_zoom;
		private Layer m_next;
		private Vector3 m_start;
		private float m_elapsed = 0.0f;

		public TutorialPanToPosition(Vector3 target, Vector2 zoom, Layer next)
		{
			m_target = target;
			m_zoom = zoom;
			m_next = next;
		}

		public override void init()
		{
			m_start = WorldCamera.instance.Position;
		}

		public override void update(float time)
		{
			m_elapsed += time;
			float t = Mathf.Clamp01(m_elapsed / SECONDS);
			WorldCamera.instance.setPosition(Vector3.Lerp(m_start, m_target, t));
			if (m_zoom != Vector2.zero)
			{
				WorldCamera.instance.Zoom = Mathf.Lerp(m_zoom.x, m_zoom.y, t);
			}
			if (t >= 1.0f)
			{
				LayerManager.Current.removeLayer(this);
				if (m_next != null)
				{
					LayerManager.Current.addLayer(m_next);
				}
			}
		}
	}
}
