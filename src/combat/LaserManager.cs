/*
 * Keeps a static list of lasers between Initialize and Dispose; Create builds a laser from a
 * cached template and adds it to the list, and Retire removes it.
 */
using System.Collections.Generic;
using utils;

namespace combat
{
	// The live lasers of the combat scene; an ability retires its lasers when it ends.
	public class LaserManager
	{
		private static List<Laser> s_lasers = null;

		public static void Initialize()
		{
			s_lasers = new List<Laser>();
		}

		public static void Dispose()
		{
			s_lasers = null;
		}

		public static Laser Create(string template, UnityEngine.Vector3 start, UnityEngine.Vector3 end, float scale, float timeout, int lutIndex)
		{
			Laser laser = new Laser();
			laser.Template = TemplateCache.getTemplate(template);
			laser.Scale = scale;
			laser.Timeout = timeout;
			laser.LUTIndex = lutIndex;
			laser.Update(start, end);
			// Before Initialize or after Dispose, the laser is still built and returned but not
			// added to any list.
			if (s_lasers != null)
			{
				s_lasers.Add(laser);
				UnityEngine.Debug.Log("[combat] lasers firing: " + s_lasers.Count);
			}
			return laser;
		}

		public static void Retire(Laser laser)
		{
			if (s_lasers != null)
			{
				s_lasers.Remove(laser);
			}
		}
	}
}
