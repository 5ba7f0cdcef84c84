using Engine;
using UnityEngine;
using utils;

namespace world
{
	/// <summary>
	/// Points the player at one object of the base: the pointer window shows the line menuItem (a
	/// localizer symbol) until the player taps it or the object is gone; the layer then gives way to
	/// next, when there is one.
	/// </summary>
	public class ShowMe : Layer
	{
		private const string POINTER = "ShowMePointer";

		private GameObject m_target;
		private Layer m_next;
		private string m_menuItem;
		private GameObject m_pointer;

		public ShowMe(GameObject target, Layer next, string menuItem)
		{
			m_target = target;
			m_next = next;
			m_menuItem = menuItem;
		}

		public override void init()
		{
			m_pointer = UnityUtils.getTransform(NGUIUtils.Windows, POINTER).gameObject;
			m_pointer.SetActive(true);
			if (!string.IsNullOrEmpty(m_menuItem) && Localizer.exists(m_menuItem))
			{
				NGUIUtils.setLabel(m_pointer, "Label", Localizer.lookup(m_menuItem, null));
			}
			NGUIUtils.setClick(m_pointer, close, true);
		}

		public override void update(float time)
		{
			if (m_target == null)
			{
				close();
			}
		}

		public override void deinit()
		{
			NGUIUtils.setClick(m_pointer, null, true);
			m_pointer.SetActive(false);
		}

		private void close()
		{
			LayerManager.Current.removeLayer(this);
			if (m_next != null)
			{
				LayerManager.Current.addLayer(m_next);
			}
		}
	}
}
