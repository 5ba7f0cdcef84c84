using UnityEngine;
using settings;
using utils;
using world;

namespace UI.mfd
{
	// A resource: the amount held against the storage cap.
	public class ResourceTooltip : Tooltip
	{
		private int m_resource;

		public ResourceTooltip(Transform root, int resource) : base(root)
		{
			m_resource = resource;
		}

		protected override string getText(Player player)
		{
			int[] caps = Settings.calculateResourceCaps();
			return Localizer.lookup("ui", "tooltip_resource", new System.Collections.Generic.Dictionary<string, string> {
				{ "name", TextUtils.getResourceName(m_resource) },
				{ "value", TextUtils.getResourceString(m_resource, player.getResource(m_resource)) },
				{ "max", TextUtils.getResourceString(m_resource, caps[m_resource]) } });
		}
	}
}
