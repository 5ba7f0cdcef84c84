using UnityEngine;
using Engine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The info window of a structure or unit template: its name and description. ACTIVE is true
	/// while one is open, so the tutorial waits for it to close.
	/// </summary>
	public class ObjectTemplateInfoLayer : Layer
	{
		public static bool ACTIVE = false;

		private ObjectTemplate m_template;
		private GameObject m_window;

		public ObjectTemplateInfoLayer(ObjectTemplate template)
		{
			m_template = template;
		}

		public override void init()
		{
			base.init();
			ACTIVE = true;
			m_window = NGUIUtils.Create("UI/Game/ObjectInfo", 1);
			string name = m_template.Name;
			bool pristine = false;
			ObjectTemplate.getTemplateDisplayName(m_template, ref name, ref pristine);
			NGUIUtils.setLabel(m_window, "Label Header", name);
			NGUIUtils.setLabel(m_window, "Label Body", Localizer.lookup("objects", m_template.Id + "_desc"));
			NGUIUtils.setClick(m_window, "Button Close", onClose);
		}

		public override void deinit()
		{
			if (m_window != null)
			{
				Object.Destroy(m_window);
				m_window = null;
			}
			ACTIVE = false;
			base.deinit();
		}

		private void onClose()
		{
			LayerManager.Current.removeLayer(this);
		}
	}
}
