using Engine;
using UnityEngine;

namespace world.tutorial
{
	// Pans the camera to a structure of the base (zooming in to the nearest when zoom is set), then
	// gives way to the next layer; with no structure it gives way at once.
	public class TutorialPanToStructure : Layer
	{
		private GameObject m_structure;
		private Layer m_next;
		private bool m_zoom;

		public TutorialPanToStructure(GameObject structure, Layer next, bool zoom)
		{
			m_structure = structure;
			m_next = next;
			m_zoom = zoom;
		}

		public override void update(float time)
		{
			LayerManager.Current.removeLayer(this);
			if (m_structure == null)
			{
				LayerManager.Current.addLayer(m_next);
				return;
			}
			Vector2 zoom = m_zoom ? new Vector2(WorldCamera.instance.Zoom, 0.0f) : Vector2.zero;
			LayerManager.Current.addLayer(new TutorialPanToPosition(m_structure.transform.position, zoom, m_next));
		}
	}
}
