/*
 * Clears Unity's asset cache and the terrain, GPU skin and string caches, then passes optional
 * data, as a string or null, to StatsManager.cache_purge.
 */
using utils;

namespace Platform {
	public class DiskSpaceManager {
		public static void CleanCache(object data = null) {
			UnityEngine.Caching.CleanCache();
			TerrainCache.CleanCache();
			GPUSkinManager.CleanCache();
			StringCache.CleanCache();
			
			string targetType = null;
			if(data != null) {
				targetType = data.ToString();
			}
			
			StatsManager.cache_purge(targetType);
		}
	}
}
