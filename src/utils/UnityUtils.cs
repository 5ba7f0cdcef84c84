using UnityEngine;

namespace utils
{
    /// <summary>
    /// Helpers on the Unity object tree. They are also extension methods on GameObject.
    /// </summary>
    public static class UnityUtils
    {
        /// <summary>
        /// The descendant of go named name, searched depth first.
        /// Scenes and prefabs are not part of this build: a child that the prefab would hold is taken
        /// from the blank placeholder that GameObject.Find made up for that name (moved under go), or
        /// else made blank under go, so that the code that fills it in runs.
        /// </summary>
        public static Transform getTransform(this GameObject go, string name)
        {
            Transform found = findChild(go.transform, name);
            if (found != null)
            {
                return found;
            }

            found = findPlaceholder(go.transform, name);
            if (found == null)
            {
                found = new GameObject(name).transform;
            }
            found.SetParent(go.transform, false);
            return found;
        }

        private static Transform findChild(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (child.name == name)
                {
                    return child;
                }
            }
            foreach (Transform child in parent)
            {
                Transform found = findChild(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // An object of that name under a blank top-level object (one with nothing but its
        // Transform, as GameObject.Find makes up), outside go's own tree.
        private static Transform findPlaceholder(Transform parent, string name)
        {
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
            {
                if (t.name != name || t.root == parent.root)
                {
                    continue;
                }
                GameObject top = t.root.gameObject;
                if (top.GetComponents<Component>().Length == 1 && !top.name.EndsWith("(Clone)"))
                {
                    return t;
                }
            }
            return null;
        }
    }
}
