using System;
using System.Collections.Generic;
using UnityEngine;

namespace utils
{
    // Caches textures by URL until clear(), as MaterialCache does materials. Null results are
    // cached too, so a missing texture is logged once.
    public class TextureCache
    {
        private static Dictionary<String, Texture> m_list = new Dictionary<String, Texture>(32);

        // Resources and kept bundles answer at once. A texture of a transient bundle arrives
        // later: this returns null and the cache holds it once it has loaded.
        public static Texture getTexture(String url)
        {
            if (!m_list.ContainsKey(url))
            {
                ResourceLoader.Load<Texture>(url, assetLoaded, new ResourceLoader.LoadData<Texture> { Url = url });
            }

            Texture texture;
            m_list.TryGetValue(url, out texture);
            return texture;
        }

        // A cached hit calls back synchronously; otherwise the callback runs when the texture has
        // loaded, later for a transient bundle.
        public static void getTexture(ResourceLoader.LoadData<Texture> loadData)
        {
            if (m_list.ContainsKey(loadData.Url))
            {
                loadData.onAssetLoaded(m_list[loadData.Url], loadData);
            }
            else
            {
                ResourceLoader.Load<Texture>(loadData.Url, assetLoaded, loadData);
            }
        }

        public static void clear()
        {
            foreach (KeyValuePair<String, Texture> kv in m_list)
            {
                if (kv.Value != null)
                {
                    Resources.UnloadAsset(kv.Value);
                }
            }
            m_list.Clear();
        }

        private static void assetLoaded(Texture asset, object userData)
        {
            ResourceLoader.LoadData<Texture> loadData = userData as ResourceLoader.LoadData<Texture>;
            if (asset == null)
            {
                Debug.LogError("Texture " + loadData.Url + " not found");
            }
            m_list[loadData.Url] = asset;

            if (loadData.onAssetLoaded != null)
            {
                loadData.onAssetLoaded(asset, loadData);
            }
        }
    }
}
