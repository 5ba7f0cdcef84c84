using UnityEngine;
using settings;
using world;

namespace UI.mfd
{
	// The battle XP: the tier points against the cap of the storage.
	public class XPTooltip : Tooltip
	{
		public XPTooltip(Transform root) : base(root)
		{
		}

		protected override string getText(Player player)
		{
			int[] caps;
			int battleXPCap;
			Settings.getResourceCaps(out caps, out battleXPCap);
			return Localizer.lookup("ui", "tooltip_xp", new System.Collections.Generic.Dictionary<string, string> {
				{ "value", Localizer.formatNumber((float)player.Tier.Points, "N0") },
				{ "max", Localizer.formatNumber((float)battleXPCap, "N0") } });
		}
	}
}
