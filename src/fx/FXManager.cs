/*
 * Spawns effect prefabs by template name and schedules each one's destruction for when its longest
 * particle system should have finished. A single instance is created by Init and cleared by
 * Dispose, which therefore must not run before Init. disposePooledFX hands GameObjects back to the
 * shared object pool instead of destroying them.
 */
using UnityEngine;

namespace fx
{
    public class FXManager
    {
        public static FXManager instance = null;

        private FXManager()
        {
        }

        public static void Init()
        {
            instance = new FXManager();
        }

        public static void Dispose()
        {
            instance.dispose();
            instance = null;
        }

        public static void disposePooledFX(object data, GameObject template)
        {
            if (data != null)
            {
                GameObject obj = data as GameObject;
                if (obj != null) utils.ObjectPool.ReturnInstance(template, obj);
            }
        }

        private void dispose()
        {
        }

        public static void CreateButtonClickFX(Transform button)
        {
        }

        public GameObject create(string templateName, Vector3 position, Quaternion rotation)
        {
            Object template = utils.TemplateCache.getTemplate(templateName);
            if (template == null) Logger.Crash("Unity resource " + templateName + " not found");
            
            GameObject instance = (GameObject)Object.Instantiate(template, position, rotation);

            float duration = fxDuration(instance);

            // The destruction time is set up front, so callers get an object that removes itself;
            // an effect with no particle system gets 0 and is removed at the end of the frame.
            Object.Destroy(instance, duration);
            return instance;
        }

        public GameObject create(string templateName, Vector3 position, Quaternion rotation, int lutIndex)
        {
            Object template = utils.TemplateCache.getTemplate(templateName);
            if (template == null) Logger.Crash("Unity resource " + templateName + " not found");
            
            GameObject instance = (GameObject)Object.Instantiate(template, position, rotation);

            // Same as the other create, with the lookup-table index applied before the lifetime is
            // measured.
            utils.UnityUtils.SetLUT(instance, lutIndex);

            float duration = fxDuration(instance);

            Object.Destroy(instance, duration);
            return instance;
        }

        /// <summary>
        /// Recursive maximum of startDelay plus duration over the object and all its descendants: a
        /// root at 0.5 plus 1 with a child at 0 plus 2 gives 2. Looping systems get no special
        /// case.
        /// </summary>
        public float fxDuration(GameObject obj)
        {
            float total = 0f;

            if (obj.particleSystem != null)
            {
                total = obj.particleSystem.startDelay + obj.particleSystem.duration;
            }

            foreach (Transform child in obj.transform)
            {
                total = Mathf.Max(total, fxDuration(child.gameObject));
            }

            return total;
        }
    }
}
