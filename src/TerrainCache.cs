using System.IO;
using UnityEngine;

/// <summary>
/// Terrain tiles baked at run time are kept on disk under the temporary cache.
/// </summary>
public class TerrainCache
{
    public static string Folder
    {
        get { return Path.Combine(Application.temporaryCachePath, "TerrainCache"); }
    }

    public static void CleanCache()
    {
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
    }
}
