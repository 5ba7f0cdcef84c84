/*
 * Init replaces Templates with one SoundTemplate per key of the sounds section, storing the key as
 * Id; getSection throws first if the section is absent.
 */
using System.Collections.Generic;

namespace settings
{
	// Sound effects and music by id; config["sounds"], keyed by id.
	public class SoundTemplate : SettingsReader
	{
		/// <summary>
		/// Null until Init has run.
		/// </summary>
		public static Dictionary<string, SoundTemplate> Templates;

		public string Id;
		public string File;
		public float Volume;
		public bool Loop;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "sounds");
			Templates = new Dictionary<string, SoundTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				SoundTemplate t = new SoundTemplate();
				t.Id = entry.Key;
				t.File = getPossibleString(data, "File");
				// A missing Volume reads as 0, not full volume.
				t.Volume = getPossibleFloat(data, "Volume");
				// Loop is false unless it is given.
				t.Loop = getPossibleBool(data, "Loop");
				Templates[entry.Key] = t;
			}
		}
	}
}
