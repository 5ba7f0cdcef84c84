using System.IO;
using UnityEngine;

/// <summary>
/// Skins baked for the GPU are kept on disk under the temporary cache; the manager is started
/// with each world or combat scene.
/// </summary>
public class GPUSkinManager
{
    private static bool m_initialized = false;

    public static string Folder
    {
        get { return Path.Combine(Application.temporaryCachePath, "GPUSkinCache"); }
    }

    public static void Initialize()
    {
        m_initialized = true;
    }

    public static void LateUpdate()
    {
        if (!m_initialized)
        {
            Initialize();
        }
    }

    public static void CleanCache()
    {
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
    }
}
