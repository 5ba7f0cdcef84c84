/*
 * Reads the config's "terrainTiles" section into a static map from each entry's key to its texture
 * and size. Init must run before Templates is read, and a later call replaces the whole map.
 */
using System.Collections.Generic;

namespace settings
{
	// Terrain tiles: atlas texture and size; config["terrainTiles"], keyed by id.
	public class TerrainTileTemplate : SettingsReader
	{
		public static Dictionary<string, TerrainTileTemplate> Templates;

		public string Id;
		public string Texture;
		public int Size;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "terrainTiles");
			Templates = new Dictionary<string, TerrainTileTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				// Each entry's value must be a dictionary, or this cast throws and Init stops
				// partway.
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				TerrainTileTemplate t = new TerrainTileTemplate();
				t.Id = entry.Key;
				t.Texture = getPossibleString(data, "Texture");
				t.Size = getPossibleInt(data, "Size");
				Templates[entry.Key] = t;
			}
		}
	}
}
