/*
 * Base for markers that place a screen widget, m_screen, at their world position and reposition it
 * whenever the view changes. Subclasses fill m_screen and may turn clamping off.
 */
using UI;
using UnityEngine;
using utils;

namespace units
{
	public class ObjectMarker : MonoBehaviour
	{
		protected GameObject m_screen;
		protected float m_depth;
		protected float m_width = 450f;
		protected float m_height = 200f;
		
		protected virtual void Start()
		{
			base.useGUILayout = false;
			UIDispatcher.Instance.OnViewChanged += onViewChanged;
		}

		protected virtual void OnDestroy()
		{
			UIDispatcher.Instance.OnViewChanged -= onViewChanged;
		}
		
		protected virtual bool Clamp
		{
			get
			{
				return true;
			}
		}
		
		protected void onViewChanged()
		{
			if (m_screen != null)
			{
				Vector3 vector = NGUIUtils.convertToScreen(base.gameObject.transform.position);
				if (Clamp)
				{
					float halfWidth = 768f * Camera.main.aspect * 0.5f;
					float halfHeight = 384f;
					// The visible area is 768 units high and 768 times the aspect wide, and the
					// widget is kept inside it. At 16:9 with the default 450 by 200 size, x stays
					// within ±457.7 and y within ±284.
					vector.x = Mathf.Clamp(vector.x, -halfWidth + m_width * 0.5f, halfWidth - m_width * 0.5f);
					vector.y = Mathf.Clamp(vector.y, -halfHeight + m_height * 0.5f, halfHeight - m_height * 0.5f);
				}
				vector.z = m_depth;
				m_screen.transform.localPosition = vector;
			}
		}
	}
}
