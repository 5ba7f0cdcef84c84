/*
 * Loads Unity objects either from an asset bundle or from Resources, choosing by whether the url
 * contains a colon. A "bundle:asset" url goes to AssetBundles, and anything else goes to
 * Resources.Load. The callback overload leaves bundle loads to AssetBundles but calls back at once
 * for Resources.
 */
using UnityEngine;

using assets;

using utils;

public class ResourceLoader
{
    public delegate void OnAssetLoaded<T>(T asset, object data);

    public class LoadData<T>
    {
        public string Url;
        public OnAssetLoaded<T> onAssetLoaded;
        public object UserData;
    }

    public static T Load<T> (string url) where T : UnityEngine.Object
    {
        if (url.IndexOf(':') >= 0)
        {
            // For example, "ui:button" splits into bundle "ui" and asset "button"; any text after
            // a second colon is ignored.
            string[] tmp = url.Split(':');
            return (T) AssetBundles.Instance.getObject(tmp[0], tmp[1], typeof(T));
        }
        else
        {
			return (T) Resources.Load<T>(url);
        }
    }

    public static void Load<T>(string url, OnAssetLoaded<T> onAssetLoaded, object userData) where T : UnityEngine.Object
    {
        if (url.IndexOf(':') >= 0)
        {
            string[] tmp = url.Split(':');
            AssetBundles.Instance.getObject<T>(tmp[0], tmp[1], onAssetLoaded, userData);
        }
        else
        {
            T asset = UnityEngine.Resources.Load<T>(url);
            onAssetLoaded(asset, userData);
        }
    }
}
