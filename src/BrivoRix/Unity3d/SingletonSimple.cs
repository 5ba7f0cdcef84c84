/*
 * Lazily finds or creates one instance of T for static access through Instance.
 */
using UnityEngine;

namespace BrivoRix.Unity3d
{

    public class SingletonSimple<T> : MonoBehaviour where T : MonoBehaviour
    {

        protected static T instance;
        /// <summary>
        /// Set only when the getter itself created the object, never when an existing one was
        /// found.
        /// </summary>
        private static bool instantiated = false;

        public static T Instance
        {
            get
            {

                if (instance == null)
                {
                    // After an object created by this getter has been destroyed, Instance returns
                    // null instead of creating another.
                    if (instantiated)
                        return null;

                    instance = (T)FindObjectOfType(typeof(T));

                    if (instance == null)
                    {
                        instance = new GameObject { name = typeof(T).ToString() }.AddComponent<T>();
                        instantiated = true;
                    }
                }

                // In the editor outside play mode, the instance is destroyed and the getter
                // returns null.
                if (Application.isEditor && !Application.isPlaying)
                {
                    Destroy(instance);
                    instance = null;
                }

                return instance;
            }
        }
    }
}
