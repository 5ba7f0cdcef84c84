using System;
using System.Collections.Generic;
using UnityEngine;

namespace utils
{
    // The sound clips kept between plays, emptied by MemoryManager.ReleaseSceneAssets when a
    // scene changes.
    public class AudioCache
    {
        private static Dictionary<String, AudioClip> m_list = new Dictionary<String, AudioClip>(32);

        public static void clear()
        {
            foreach (KeyValuePair<String, AudioClip> kv in m_list)
            {
                if (kv.Value != null)
                {
                    Resources.UnloadAsset(kv.Value);
                }
            }
            m_list.Clear();
        }
    }
}
