using System.Collections.Generic;

namespace settings
{
	// The command ship structure: the ship model over it, the ship children hidden at its level
	// and the strength of its shield in battle.
	public class CommandShipObjectTemplate : ObjectTemplate
	{
		public string ShipTemplate;
		public string[] Hide = new string[0];
		public float Shield;

		protected override void init(Dictionary<string, object> data)
		{
			base.init(data);
			ShipTemplate = getPossibleString(data, "ShipTemplate");
			Hide = getPossibleStringArray(data, "Hide") ?? new string[0];
			Shield = getPossibleFloat(data, "Shield");
		}
	}
}
