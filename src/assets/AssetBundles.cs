using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;

namespace assets
{
    // The asset bundles that InitAssetBundles downloaded, by name. Transient bundles are not kept:
    // each load from one fetches it again (WWW's cache answers) and unloads it afterwards.
    public class AssetBundles
    {
        // Bundles used only now and then, e.g. the tutorial's commander art.
        private static readonly string[] TRANSIENT = { "ftue" };

        private static AssetBundles s_instance;

        // Set by InitAssetBundles once every bundle has loaded.
        public static bool ready = false;

        // The URL that getURL gave for each bundle name, to fetch transient bundles again.
        private static Dictionary<string, string> s_urls = new Dictionary<string, string>();

        private Dictionary<string, AssetBundle> m_bundles = new Dictionary<string, AssetBundle>();

        private class TransientLoad<T> where T : Object
        {
            public string Bundle;
            public string Asset;
            public ResourceLoader.OnAssetLoaded<T> OnAssetLoaded;
            public object UserData;
        }

        // Fetches one bundle as AssetDownloadModule does, then destroys its host object; a failed
        // fetch hands on null.
        private class TransientDownload : MonoBehaviour
        {
            private string m_url;
            private Action<AssetBundle> m_onDone;

            public void Begin(string url, Action<AssetBundle> onDone)
            {
                m_url = url;
                m_onDone = onDone;
            }

            void Start()
            {
                StartCoroutine(Download());
            }

            private IEnumerator Download()
            {
                using (WWW www = WWW.LoadFromCacheOrDownload(m_url, 1))
                {
                    while (!www.isDone)
                    {
                        yield return null;
                    }

                    if (www.error != null)
                    {
                        Debug.LogError("[AssetBundles] " + m_url + " failed: " + www.error);
                    }

                    m_onDone(www.error == null ? www.assetBundle : null);
                }

                Destroy(gameObject);
            }
        }

        public static AssetBundles Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new AssetBundles();
                }
                return s_instance;
            }
        }

        // "ui" at version "12" gives ASSET_CDN_URL + "ui.12.unity3d": the name ends at the first
        // dot and the version sits between the last two, as InitAssetBundles and
        // AssetDownloadModule read it back.
        public static string getURL(string name, string version)
        {
            string url = Global.ASSET_CDN_URL + name + "." + version + ".unity3d";
            s_urls[name] = url;
            return url;
        }

        public static bool transient(string name)
        {
            return Array.IndexOf(TRANSIENT, name) >= 0;
        }

        // A second bundle under the same name replaces the first, which is unloaded.
        public void addBundle(string name, AssetBundle bundle)
        {
            if (bundle == null)
            {
                return;
            }

            AssetBundle old;
            if (m_bundles.TryGetValue(name, out old) && old != bundle)
            {
                old.Unload(false);
            }

            m_bundles[name] = bundle;
        }

        // The asset of that name and type, from a kept bundle only; null, and a log line, for a
        // bundle not loaded or transient.
        public Object getObject(string bundleName, string assetName, Type type)
        {
            AssetBundle bundle;
            if (!m_bundles.TryGetValue(bundleName, out bundle))
            {
                Debug.LogError("[AssetBundles] bundle " + bundleName + " not loaded, asked for " + assetName);
                return null;
            }

            Object asset = bundle.Load(assetName, type);
            if (asset == null)
            {
                Debug.LogError("[AssetBundles] " + assetName + " not found in " + bundleName);
            }
            return asset;
        }

        // A kept bundle calls back before this returns; a transient bundle calls back once it has
        // downloaded again. A failed load calls back with null.
        public void getObject<T>(string bundleName, string assetName, ResourceLoader.OnAssetLoaded<T> onAssetLoaded, object userData) where T : Object
        {
            AssetBundle bundle;
            if (m_bundles.TryGetValue(bundleName, out bundle))
            {
                onAssetLoaded(loadAsset<T>(bundle, bundleName, assetName), userData);
            }
            else if (transient(bundleName) && s_urls.ContainsKey(bundleName))
            {
                TransientLoad<T> load = new TransientLoad<T>();
                load.Bundle = bundleName;
                load.Asset = assetName;
                load.OnAssetLoaded = onAssetLoaded;
                load.UserData = userData;

                GameObject go = new GameObject("TransientBundle " + bundleName);
                Object.DontDestroyOnLoad(go);
                go.AddComponent<TransientDownload>().Begin(s_urls[bundleName], delegate(AssetBundle bundle) { onTransientLoaded<T>(bundle, load); });
            }
            else
            {
                Debug.LogError("[AssetBundles] bundle " + bundleName + " not loaded, asked for " + assetName);
                onAssetLoaded(null, userData);
            }
        }

        private void onTransientLoaded<T>(AssetBundle bundle, TransientLoad<T> load) where T : Object
        {
            if (bundle == null)
            {
                Debug.LogError("[AssetBundles] transient bundle " + load.Bundle + " failed to load");
                load.OnAssetLoaded(null, load.UserData);
                return;
            }

            T asset = loadAsset<T>(bundle, load.Bundle, load.Asset);

            // Unload(false) drops the bundle but leaves the asset just taken from it.
            bundle.Unload(false);

            load.OnAssetLoaded(asset, load.UserData);
        }

        private static T loadAsset<T>(AssetBundle bundle, string bundleName, string assetName) where T : Object
        {
            T asset = bundle.Load(assetName, typeof(T)) as T;
            if (asset == null)
            {
                Debug.LogError("[AssetBundles] " + assetName + " not found in " + bundleName);
            }
            return asset;
        }
    }
}
