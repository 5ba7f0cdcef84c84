using UnityEngine;
using settings;
using utils;
using world;

namespace UI.mfd
{
	// A resource: the amount held against the storage cap, and what the base's buildings make of it
	// an hour (each home building adds its rate, WorldDispatcher.OnGetResourcesPerHour).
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
			object perHour = 0f;
			if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnGetResourcesPerHour != null)
			{
				WorldDispatcher.instance.OnGetResourcesPerHour(m_resource, ref perHour);
			}
			return Localizer.lookup("ui", "tooltip_resource", new System.Collections.Generic.Dictionary<string, string> {
				{ "name", TextUtils.getResourceName(m_resource) },
				{ "value", TextUtils.getResourceString(m_resource, player.getResource(m_resource)) },
				{ "max", TextUtils.getResourceString(m_resource, caps[m_resource]) },
				{ "rate", TextUtils.getResourceString(m_resource, (float)perHour) } });
		}
	}
}
