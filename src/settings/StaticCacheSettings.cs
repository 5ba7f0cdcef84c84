/*
 * Reads config["staticCache"] into CacheList, one CacheInfo per entry with its asset type and
 * path; a missing section throws KeyNotFoundException instead of leaving the list empty.
 */
using System;
using System.Collections.Generic;

namespace settings
{
	// Assets fetched once at start-up to warm the caches (InitStaticCache); config["staticCache"]
	// is a list of {"Type": "Prefab" | "Texture", "URL": path}.
	public class StaticCacheSettings : SettingsReader
	{
		public enum AssetType
		{
			Prefab,
			Texture,
			Audio
		}

		public class CacheInfo
		{
			public AssetType Type;
			public string URL;
		}

		public static List<CacheInfo> CacheList = new List<CacheInfo>();

		public static void Init(Dictionary<string, object> config)
		{
			if (!config.ContainsKey("staticCache"))
			{
				throw new KeyNotFoundException("config does not contain staticCache data");
			}
			List<object> entries = (List<object>)config["staticCache"];
			// A new list on each call, so calling Init again drops the earlier entries.
			CacheList = new List<CacheInfo>(entries.Count);
			foreach (object o in entries)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)o;
				CacheInfo info = new CacheInfo();
				// Case is ignored, so "texture" gives Texture; a name matching no member throws
				// ArgumentException.
				info.Type = (AssetType)Enum.Parse(typeof(AssetType), getPossibleString(data, "Type"), true);
				info.URL = getPossibleString(data, "URL");
				CacheList.Add(info);
			}
		}
	}
}
