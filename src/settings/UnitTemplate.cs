/*
 * Unit settings record. The ObjectTemplate constructor copies the id, template, death effects, XP
 * and the LOS and dev-only flags, and leaves Name unset.
 */
using utils;

namespace settings
{
	public class UnitTemplate : SettingsReader
	{
		public string Id;
		public string Name;
		public string Template;
		public string DeathFX;
		public string DeathSFX;
		public int XP;
		public bool NeedsLOS;
		public bool DevOnly;
		
		public UnitTemplate() {}

		public UnitTemplate(ObjectTemplate template)
		{
			Id = template.Id;
			Template = template.Template;
			DeathFX = template.DeathFX;
			DeathSFX = template.DeathSFX;
			XP = template.XP;
			NeedsLOS = template.NeedsLOS;
			DevOnly = template.DevOnly;
		}
	}
}
