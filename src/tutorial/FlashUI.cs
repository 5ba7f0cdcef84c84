using System.Collections.Generic;
using settings;
using UnityEngine;

namespace tutorial
{
	/// <summary>
	/// Flashes the UI object named "Object" for "Seconds" to draw the player's eye to it. The
	/// sequence goes on at once; a click on the object (WaitForClickOnUI) ends the flash early.
	/// </summary>
	public class FlashUI : Action
	{
		/// <summary>
		/// Pulses the alpha of the widgets under its object until its time runs out, then puts
		/// their alpha back.
		/// </summary>
		public class Flash : MonoBehaviour
		{
			private const float PERIOD = 1.0f;

			public float Seconds;
			private float m_elapsed = 0;
			private UIWidget[] m_widgets;
			private float[] m_alphas;

			void Start()
			{
				m_widgets = GetComponentsInChildren<UIWidget>();
				m_alphas = new float[m_widgets.Length];
				for (int i = 0; i < m_widgets.Length; i++)
				{
					m_alphas[i] = m_widgets[i].alpha;
				}
			}

			void Update()
			{
				m_elapsed += Time.deltaTime;
				if (m_elapsed >= Seconds)
				{
					Destroy(this);
					return;
				}
				// from full to a third and back once a period
				float scale = 1f - (1f - Mathf.Cos(m_elapsed * Mathf.PI * 2f / PERIOD)) / 3f;
				for (int i = 0; i < m_widgets.Length; i++)
				{
					m_widgets[i].alpha = m_alphas[i] * scale;
				}
			}

			void OnDestroy()
			{
				if (m_widgets == null)
				{
					return;
				}
				for (int i = 0; i < m_widgets.Length; i++)
				{
					if (m_widgets[i] != null)
					{
						m_widgets[i].alpha = m_alphas[i];
					}
				}
			}
		}

		public FlashUI( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			GameObject target = GameObject.Find( SettingsReader.getPossibleString( m_data, "Object" ) );
			if (target == null)
			{
				return;
			}
			// flashing the same object again restarts its flash
			stop( target );
			Flash flash = target.AddComponent<Flash>();
			flash.Seconds = SettingsReader.getPossibleFloat( m_data, "Seconds" );
		}

		/// <summary>
		/// Ends the flash on target, if any.
		/// </summary>
		public static void stop(GameObject target)
		{
			Flash flash = target.GetComponent<Flash>();
			if (flash != null)
			{
				Object.DestroyImmediate(flash);
			}
		}
	}
}
