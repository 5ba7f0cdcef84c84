using System.Collections.Generic;

namespace settings
{
	// A beam reflector: the share (0 to 1) of an incoming beam's damage that it sends on.
	public class BeamReflectorObjectTemplate : ObjectTemplate
	{
		public float Percent;

		protected override void init(Dictionary<string, object> data)
		{
			base.init(data);
			Percent = getPossibleFloat(data, "Percent");
		}
	}
}
