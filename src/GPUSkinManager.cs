using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Draws the scene's GPU skins: the manager is started with each world or combat scene, and its
/// LateUpdate sets up each skin it has not seen once the skin's Start has switched it off (its
/// meshes bound by material, its own Update switched back on to follow its object; a skin made
/// during a frame is seen before its Start), and draws each one set up in an earlier frame, once its
/// Update has placed it. Skins baked for the GPU are kept on disk under the temporary cache.
/// </summary>
public class GPUSkinManager
{
    private static bool m_initialized = false;
    private static HashSet<GPUSkin> m_skins = new HashSet<GPUSkin>();

    public static string Folder
    {
        get { return Path.Combine(Application.temporaryCachePath, "GPUSkinCache"); }
    }

    public static void Initialize()
    {
        m_skins.Clear();
        m_initialized = true;
    }

    public static void LateUpdate()
    {
        if (!m_initialized)
        {
            Initialize();
        }
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
        {
            foreach (GPUSkin skin in go.GetComponents<GPUSkin>())
            {
                if (m_skins.Contains(skin))
                {
                    skin.Draw();
                }
                else if (!skin.enabled && m_skins.Add(skin))
                {
                    skin.SetActive(true);
                    skin.enabled = true;
                }
            }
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
