using System.Collections.Generic;
using UnityEngine;
using utils;

namespace UI
{
	// The portrait textures of mechs, loaded once per template (and skin) and kept until the
	// scene resets the cache.
	public class PortraitCache
	{
		private static Dictionary<string, Texture> s_portraits = new Dictionary<string, Texture>();

		public static Texture GetPortrait(world.Mech mech, bool large)
		{
			string url = "textures/portraits/" + mech.Template.Id + (large ? "_large" : "");
			Texture texture;
			if (!s_portraits.TryGetValue(url, out texture) || texture == null)
			{
				texture = TextureCache.getTexture(url);
				s_portraits[url] = texture;
			}
			return texture;
		}

		public static void Reset()
		{
			s_portraits.Clear();
		}
	}
}
