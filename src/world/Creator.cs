using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using settings;

namespace world
{
    // First step of building a world: loads the prefabs of every structure and wall the world blob
    // names, from the next frame on, a few a frame on the host behaviour, then hands the blob back through onCreated
    // (which builds the world with WorldSerializer.load).
    public class Creator
    {
        public delegate void OnEvent(object worldBlob);

        private const int TEMPLATES_PER_FRAME = 4;

        public static void create(int userId, UserSerialization.ELocation location, OnEvent onCreated, object worldBlob, MonoBehaviour host)
        {
            host.StartCoroutine(load(userId, location, onCreated, worldBlob));
        }

        private static IEnumerator load(int userId, UserSerialization.ELocation location, OnEvent onCreated, object worldBlob)
        {
            int loaded = 0;
            yield return null;
            foreach (string url in templateUrls(worldBlob as Dictionary<string, object>))
            {
                utils.TemplateCache.getTemplate(url);
                if (++loaded % TEMPLATES_PER_FRAME == 0) yield return null;
            }
            Logger.Log("world of user " + userId + " (" + location + "): " + loaded + " templates loaded");
            onCreated(worldBlob);
        }

        private static List<string> templateUrls(Dictionary<string, object> blob)
        {
            List<string> urls = new List<string>();
            if (blob == null) return urls;
            foreach (string key in new string[] { WorldSerializer.KEY_STRUCTURES, WorldSerializer.KEY_WALLS })
            {
                if (!blob.ContainsKey(key)) continue;
                foreach (object entry in (List<object>)blob[key])
                {
                    ObjectTemplate template;
                    string id = (string)((Dictionary<string, object>)entry)[WorldSerializer.KEY_TEMPLATE];
                    if (ObjectTemplate.Templates.TryGetValue(id, out template) && template.Template != null && !urls.Contains(template.Template))
                    {
                        urls.Add(template.Template);
                    }
                }
            }
            return urls;
        }
    }
}
