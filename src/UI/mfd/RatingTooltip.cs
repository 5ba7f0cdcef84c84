/*
 * Supplies the tooltip text for the player's rating, putting Rating into the value slot of the
 * localized tooltip_rating string.
 */
using UnityEngine;
using world;

namespace UI.mfd
{
	// The rating won in battles.
	public class RatingTooltip : Tooltip
	{
		public RatingTooltip(Transform root) : base(root)
		{
		}

		protected override string getText(Player player)
		{
			return Localizer.lookup("ui", "tooltip_rating", Localizer.sub("value", player.Rating.ToString()));
		}
	}
}
