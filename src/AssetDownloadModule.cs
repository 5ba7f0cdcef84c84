/*
 * Downloads an asset bundle through Unity's cache on a throwaway GameObject and reports the result
 * through a callback. Load creates a GameObject that survives scene loads, adds this component to
 * it and stores the URL, user data and callback; Unity then calls Start, which runs the coroutine.
 * The coroutine waits for the cache, reports progress each frame, and then either registers the
 * bundle under a name parsed from the URL or passes null to the callback. In both cases it then
 * destroys its own GameObject.
 */
using UnityEngine;
using System.Collections;
using utils;
using UI;

public class AssetDownloadModule : MonoBehaviour
{
	private static bool logStats = true;

	string m_url;
	public delegate void onDownloadComplete(AssetBundle assetBundle, object userData);
	onDownloadComplete m_onDownloadComplete;
	object m_userData;

	public static void Load(string url, onDownloadComplete callback, object userData)
	{
		GameObject go = new GameObject();
		DontDestroyOnLoad(go);
		AssetDownloadModule dl = go.AddComponent<AssetDownloadModule>();
		dl.m_url = url;
		dl.m_userData = userData;
		// The callback is added with += onto a delegate field that starts empty, so each download
		// holds exactly the one callback passed here.
		dl.m_onDownloadComplete += callback;
	}

	void Start()
	{
		StartCoroutine(DownloadAndCache());
	}

	IEnumerator DownloadAndCache()
	{
		while (!Caching.ready)
		{
			yield return null;
		}

		if (logStats)
		{
			logStats = false;
		}

		// The version is fixed at 1, so a bundle already cached for this URL is loaded from the
		// cache instead of being downloaded again.
		using (WWW www = WWW.LoadFromCacheOrDownload(m_url, 1 /*Version*/))
		{
			while (!www.isDone)
			{
				title.ProgressBar.onProgress(www.progress, m_userData);
				yield return null;
			}

			if (www.error != null)
			{
				if (www.error.Contains("already loaded"))
				{
					// WWW fails if the assetbundle is already loaded.
					m_onDownloadComplete(www.assetBundle, m_userData);
				}
				else
				{
					Logger.Crash("WWW download had an error: " + www.error);
					if (m_userData is InitAssetBundles.StreamData)
					{
						(m_userData as InitAssetBundles.StreamData).Error = www.error;
					}

					// On failure the callback receives a null bundle, and it runs before the
					// no-network fatal is raised.
					m_onDownloadComplete(null, m_userData);

					if (www.error.Contains("request timed out") ||
						www.error.Contains("connection was lost") ||
						www.error.Contains("hostname could not be found") ||
						www.error.Contains("appears to be offline"))
					{
						// Let the user know we cannot access the network
						Fatals.NoNetworkAccess();
					}
				}
			}
			else
			{
				// Parse out the bundle name
				string name = m_url;

				// Strips two extensions and the path, e.g. ".../bundles/ships.unity3d.bundle"
				// becomes ".../bundles/ships.unity3d", then ".../bundles/ships", then "ships". The
				// URL needs at least two dots, or LastIndexOf returns -1 and Remove throws.
				int index = name.LastIndexOf(".");
				name = name.Remove(index);

				index = name.LastIndexOf(".");
				name = name.Remove(index);

				index = name.LastIndexOf("/");
				name = name.Remove(0, index + 1);

				if (assets.AssetBundles.transient(name))
				{
					// Don't keep the asset bundle in memory
				}
				else
				{
					// Add the asset to our collection.
					assets.AssetBundles.Instance.addBundle(name, www.assetBundle);
				}

				m_onDownloadComplete(www.assetBundle, m_userData);
			}

			// The object is destroyed after the callback on both the success and the error path.
			Destroy(this.gameObject);
		}
	}
}
