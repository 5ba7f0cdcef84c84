using System;
using System.Collections.Generic;
using UnityEngine;

namespace utils
{
    // Caches prefabs by URL until clear(). A URL "bundle:path" loads from an asset bundle, any
    // other from Resources. A missing prefab is logged once and cached as null.
    public class TemplateCache
    {
        private static Dictionary<String, GameObject> m_list = new Dictionary<String, GameObject>(64);

        public static GameObject getTemplate(String url)
        {
            if (!m_list.ContainsKey(url))
            {
                m_list[url] = ResourceLoader.Load<GameObject>(url);

                if (m_list[url] == null)
                {
                    Debug.LogError("Template " + url + " not found");
                }
            }

            return m_list[url];
        }

        // Forgets the prefabs; instances already made from them stay in the scene.
        public static void clear()
        {
            m_list.Clear();
        }
    }
}
