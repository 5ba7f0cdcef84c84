using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;

namespace tutorial
{
	/// <summary>
	/// Shows a localized line in the tutorial text box ("Text", a localizer symbol) and waits for a
	/// tap on the box, or for "Seconds" when given. Consecutive texts share the box, which stays open
	/// between them.
	/// </summary>
	public class ShowText : Action
	{
		private const string TEXT_BOX = "TutorialText";

		private GameObject m_box;
		private float m_seconds;
		private float m_elapsed;
		private bool m_clicked;
		private bool m_keepOpen;

		public ShowText( Dictionary<string, object> data ) : base( data )
		{}

		protected virtual string getText()
		{
			string text = SettingsReader.getPossibleString( m_data, "Text" );
			return Localizer.lookup(text, null);
		}

		public override void init()
		{
			base.init();
			m_seconds = SettingsReader.getPossibleFloat( m_data, "Seconds" );
			m_elapsed = 0;
			m_clicked = false;
			m_keepOpen = false;
			m_box = UnityUtils.getTransform( NGUIUtils.Windows, TEXT_BOX ).gameObject;
			m_box.SetActive(true);
			NGUIUtils.setLabel( m_box, "Label", getText() );
			NGUIUtils.setClick( m_box, onClick, true );
			// the text holds the screen: the back key brings no popup
			NGUIUtils.TUTORIAL_SINGULAR = m_box;
		}

		public override void deinit()
		{
			base.deinit();
			if (m_box != null)
			{
				NGUIUtils.setClick( m_box, null, true );
				if (!m_keepOpen)
				{
					m_box.SetActive(false);
					if (NGUIUtils.TUTORIAL_SINGULAR == m_box)
					{
						NGUIUtils.TUTORIAL_SINGULAR = null;
					}
				}
				m_box = null;
			}
		}

		public override bool update(float time)
		{
			base.update( time );
			m_elapsed += time;
			return m_clicked || (m_seconds > 0 && m_elapsed >= m_seconds);
		}

		// A text that follows keeps the box open; it still runs as its own action.
		public override bool use(Action other)
		{
			m_keepOpen = other is ShowText;
			return false;
		}

		private void onClick()
		{
			m_clicked = true;
		}
	}
}
