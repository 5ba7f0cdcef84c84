/*
 * Once asset bundles and templates are ready, preloads each prefab and texture in
 * StaticCacheSettings.CacheList through the template and texture caches, then completes at once.
 * Entries of any other type are skipped, and the loaded results are discarded.
 */
using System;

using utils;

public class InitStaticCache : BatchJob 
{
    public InitStaticCache()
    {
        AddDependency(typeof(InitAssetBundles));
		AddDependency(typeof(InitTemplates));
    }

	public override void Perform ()
	{

        foreach (var cacheInfo in settings.StaticCacheSettings.CacheList)
        {
            switch (cacheInfo.Type)
            {
                case settings.StaticCacheSettings.AssetType.Prefab:
                        TemplateCache.getTemplate(cacheInfo.URL);
                break;

                case settings.StaticCacheSettings.AssetType.Texture:
                        TextureCache.getTexture(cacheInfo.URL);

                break;
            }
        }
        
		OnComplete();
	}
}
