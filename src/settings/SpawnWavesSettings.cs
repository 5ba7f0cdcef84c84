/*
 * Init fills a new Templates dictionary from the spawnWaves section, one entry per key with the
 * key as Id; it throws through getSection if the section is missing.
 */
using System.Collections.Generic;

namespace settings
{
	// Enemy spawn waves: the enemy templates and the delay between waves; config["spawnWaves"], keyed by id.
	public class SpawnWavesSettings : SettingsReader
	{
		public static Dictionary<string, SpawnWavesSettings> Templates;

		public string Id;
		public string[] Enemies;
		public float Delay;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "spawnWaves");
			Templates = new Dictionary<string, SpawnWavesSettings>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				SpawnWavesSettings t = new SpawnWavesSettings();
				t.Id = entry.Key;
				// Null when Enemies is absent or not a list; null entries in the list stay null.
				t.Enemies = getPossibleStringArray(data, "Enemies");
				// A missing Delay reads as 0.
				t.Delay = getPossibleFloat(data, "Delay");
				Templates[entry.Key] = t;
			}
		}
	}
}
