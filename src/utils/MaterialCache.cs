/*
 * Caches materials by URL so each one is loaded once, with a synchronous lookup and a
 * callback-based lookup for LoadData requests. When high-detail shaders are off, the synchronous
 * path can swap a material's shader for a registered one. RegisterShaderReplacement must run
 * before that material's first synchronous load, because the swap happens only then. clear unloads
 * every cached material but keeps the replacement table.
 */
using System;
using System.Collections.Generic;
using assets;
using UnityEngine;

namespace utils
{
    public class MaterialCache
    {
        private static Dictionary<String, Material> m_list = new Dictionary<String, Material>(32);

        private static Dictionary<String, String> m_lookupList = new Dictionary<string, string>(8);

        /// <summary>
        /// A cache hit calls back at once, inside this call. Otherwise, the URL part before the
        /// first colon names the bundle. Transient bundles load through ResourceLoader's callback
        /// form, others load synchronously, and both paths finish in assetLoaded. This path applies
        /// no shader replacement.
        /// </summary>
        public static void getMaterial(ResourceLoader.LoadData<Material> loadData)
        {
            if (m_list.ContainsKey(loadData.Url))
            {
                loadData.onAssetLoaded(m_list[loadData.Url], loadData);
            }
            else 
            {
                string[] bundleBreakDown = loadData.Url.Split(new char[] { ':' });
                if (AssetBundles.transient(bundleBreakDown[ 0 ]))
                {
                    ResourceLoader.Load<Material>(loadData.Url, assetLoaded, loadData);
                }
                else
                {
                    Material loadedAsset = ResourceLoader.Load<Material>(loadData.Url);
                    assetLoaded(loadedAsset, loadData);
                }
            }
        }

        /// <summary>
        /// The last registration for a URL wins.
        /// </summary>
        public static void RegisterShaderReplacement(String materialURL, String shaderURL)
        {
            if (m_lookupList.ContainsKey(materialURL))
            {
                m_lookupList[materialURL] = shaderURL;
            }
            else
            {
                m_lookupList.Add(materialURL, shaderURL);
            }
        }

        public static Material getMaterial(String url)
        { 
            return getMaterial(url, false);
        }
        public static Material getMaterial(String url, bool suppressLog)
        {
            if (!m_list.ContainsKey(url))
            {
                // The result is stored before the null check, so a missing material is cached as
                // null and logged only on its first request.
                m_list[url] = ResourceLoader.Load<Material>(url);

                if (!InitQualitySettings.UseHighDetailShaders && m_lookupList.ContainsKey(url))
                {
                    Shader lowDetailShader = Shader.Find(m_lookupList[url]);
                    if (lowDetailShader != null)
                    {
                        m_list[url].shader = lowDetailShader;
                    }
                    else
                    {
                        Logger.Crash("Shader replacement " + url + " not found! Material:" + url);
                    }
                }

                if (m_list[url] == null && !suppressLog)
                {
                    Logger.Crash("Material " + url + " not found");
                }
            }

            return m_list[url];
        }

        public static void clear()
        {
            foreach (KeyValuePair<String, Material> kv in m_list)
            {
                Resources.UnloadAsset(kv.Value);
            }
            m_list.Clear();
        }

        /// <summary>
        /// The asset is cached even when it is null, so later requests for this URL hit the cache
        /// and receive null without logging again.
        /// </summary>
        private static void assetLoaded(Material asset, object userData)
        {
            ResourceLoader.LoadData<Material> loadData = userData as ResourceLoader.LoadData<Material>;
            if (asset == null)
            {
                Logger.Crash("Material " + loadData.Url + " not found");
            }
            m_list[loadData.Url] = asset;

            loadData.onAssetLoaded(m_list[loadData.Url], loadData);
        }
    }
}
