using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;

namespace tutorial
{
	/// <summary>
	/// Holds the sequence until the player clicks the UI object named "Object". The object's own
	/// click handlers still run; the click also ends a flash on it.
	/// </summary>
	public class WaitForClickOnUI : Action
	{
		private GameObject m_object;
		private bool m_clicked;

		public WaitForClickOnUI( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			m_clicked = false;
			m_object = GameObject.Find( SettingsReader.getPossibleString( m_data, "Object" ) );
			if (m_object != null)
			{
				NGUIUtils.setClick( m_object, onClick, false );
			}
		}

		public override void deinit()
		{
			base.deinit();
			release();
		}

		public override bool update(float time)
		{
			base.update( time );
			return m_clicked;
		}

		private void onClick()
		{
			m_clicked = true;
			if (m_object != null)
			{
				FlashUI.stop( m_object );
			}
			release();
		}

		private void release()
		{
			if (m_object != null)
			{
				UIButton button = m_object.GetComponent<UIButton>();
				if (button != null)
				{
					EventDelegate.Remove( button.onClick, onClick );
				}
				m_object = null;
			}
		}
	}
}
