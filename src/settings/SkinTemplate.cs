namespace settings
{
	// A skin component: the colour templates (SkinColors ids) it offers.
	public class SkinTemplate : ComponentTemplate
	{
		public string[] ColorTemplateIDs;
	}
}
