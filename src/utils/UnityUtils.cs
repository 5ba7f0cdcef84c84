using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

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
        /// else made blank under go, so that the code that fills it in runs. A clone ("(Clone)") is
        /// made by the game as it runs, never prefab content: with none there, there is none (null).
        /// </summary>
        public static Transform getTransform(this GameObject go, string name)
        {
            Transform found = findChild(go.transform, name);
            if (found != null || name.EndsWith("(Clone)"))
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

        // Clicks the button named name under go from code: as NGUI does on a tap, the button gets
        // OnClick and runs its onClick handlers.
        public static void clickButton(GameObject go, string name)
        {
            getTransform(go, name).gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }

        // Replaces each label text under go (inactive ones included) that names a localised
        // string, as "section:label", by that string; with a section, a bare label is looked up
        // there too. Texts that name no string are left as they are.
        public static void convertStrings(this GameObject go, string section = null)
        {
            foreach (UILabel label in go.GetComponentsInChildren<UILabel>(true))
            {
                string symbol = label.text;
                if (string.IsNullOrEmpty(symbol))
                {
                    continue;
                }
                if (symbol.Contains(":"))
                {
                    if (Localizer.exists(symbol))
                    {
                        label.text = Localizer.lookup(symbol);
                    }
                }
                else if (section != null && Localizer.exists(section, symbol))
                {
                    label.text = Localizer.lookup(section, symbol);
                }
            }
        }

        // A copy of go (a table row, a bar segment) under the same parent, placed as go is, after
        // the parent's last child and under go's name.
        public static GameObject copy(GameObject go)
        {
            GameObject clone = (GameObject)Object.Instantiate(go);
            clone.name = go.name;
            clone.transform.SetParent(go.transform.parent, false);
            clone.transform.localPosition = go.transform.localPosition;
            clone.transform.localRotation = go.transform.localRotation;
            clone.transform.localScale = go.transform.localScale;
            return clone;
        }

        // Sets the material colour of the renderers under go; with a name, only of those whose
        // object name holds it ("icon"), and never of those named in ignoreNames.
        public static void setColor(GameObject go, Color color, string name = null, List<string> ignoreNames = null)
        {
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                string rendererName = renderer.gameObject.name;
                if (name != null && !rendererName.ToLower().Contains(name.ToLower()))
                {
                    continue;
                }
                if (ignoreNames != null && ignoreNames.Contains(rendererName))
                {
                    continue;
                }
                renderer.material.color = color;
            }
        }

        // Gives the materials of the renderers under go the colour table lutIndex of their shader.
        public static void SetLUT(this GameObject go, int lutIndex)
        {
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                renderer.material.SetFloat("_LUTIndex", lutIndex);
            }
        }

        // The same with the share blend of the colour table: 0 keeps the material's own colours, 1
        // gives the table's in full.
        public static void SetLUT(this GameObject go, int lutIndex, float blend)
        {
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                renderer.material.SetFloat("_LUTIndex", lutIndex);
                renderer.material.SetFloat("_LUTBlend", blend);
            }
        }

        private static Dictionary<Camera, int> s_pausedCameras = new Dictionary<Camera, int>();

        // Pauses the drawing of the scene's cameras (their culling masks are emptied) or resumes
        // it; the NGUI cameras keep drawing, so a window over a frozen scene still shows.
        public static void pauseRendering(bool pause)
        {
            if (pause)
            {
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                {
                    if (cam.GetComponent<UICamera>() == null && !s_pausedCameras.ContainsKey(cam))
                    {
                        s_pausedCameras.Add(cam, cam.cullingMask);
                        cam.cullingMask = 0;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<Camera, int> paused in s_pausedCameras)
                {
                    if (paused.Key != null)
                    {
                        paused.Key.cullingMask = paused.Value;
                    }
                }
                s_pausedCameras.Clear();
            }
        }

        // A new scene starts with no paused cameras of the last one.
        public static void SceneInit()
        {
            s_pausedCameras.Clear();
        }

        // Ends the scene: cameras that pauseRendering emptied get their masks back.
        public static void SceneDispose()
        {
            pauseRendering(false);
        }

        // Adds to renderers those under go (inactive ones included) whose object name holds none of
        // the words ignores (any case; an empty word ignores nothing), and those named in keepNames
        // whatever their names hold.
        public static void getRenderers(GameObject go, ref List<Renderer> renderers, List<string> keepNames, params string[] ignores)
        {
            if (renderers == null)
            {
                renderers = new List<Renderer>();
            }
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                string rendererName = renderer.gameObject.name;
                bool keep = keepNames != null && keepNames.Contains(rendererName);
                if (!keep && nameHoldsAny(rendererName, ignores))
                {
                    continue;
                }
                if (!renderers.Contains(renderer))
                {
                    renderers.Add(renderer);
                }
            }
        }

        // The first descendant of go, depth first, whose name holds part; as with getTransform, a
        // part that the prefab would hold is made blank under go when the tree has none.
        public static Transform getTransformContainsName(GameObject go, string part)
        {
            Transform found = findChildContaining(go.transform, part);
            if (found != null)
            {
                return found;
            }
            found = new GameObject(part).transform;
            found.SetParent(go.transform, false);
            return found;
        }

        // Adds to list the descendants of go whose names start with name ("Card", "Card 1", ...), in
        // the order of their names. Where go holds none, those numbered 1 to 6 are looked up ("Card 1"
        // ...): a window whose prefab is not written holds them blank.
        public static void getTransforms(this GameObject go, string name, List<Transform> list)
        {
            List<Transform> found = new List<Transform>();
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                if (t != go.transform && t.name.StartsWith(name, StringComparison.Ordinal))
                {
                    found.Add(t);
                }
            }
            for (int i = 1; found.Count == i - 1 && i <= 6; i++)
            {
                Transform numbered = go.transform.Find(name + " " + i);
                if (numbered != null) found.Add(numbered);
            }
            found.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            list.AddRange(found);
        }

        // Turns off the colliders under go: it is no longer hit nor picked.
        public static void disableCollisions(GameObject go)
        {
            foreach (Collider collider in go.GetComponentsInChildren<Collider>(true))
            {
                collider.enabled = false;
            }
        }

        // Plays the clip name of the animation on go (or under it).
        public static void playAnimation(this GameObject go, string name)
        {
            playAnimation(go, name, false);
        }

        // Plays the clip name; with rewind it starts again from its first frame if it was playing.
        public static void playAnimation(this GameObject go, string name, bool rewind)
        {
            Animation animation = findAnimation(go);
            if (animation == null)
            {
                return;
            }
            animation.enabled = true;
            if (rewind)
            {
                animation[name].time = 0f;
            }
            animation.Play(name);
        }

        // Plays the clip name from its start at the given speed (0 holds it on its first frame).
        public static void playAnimation(this GameObject go, string name, float speed)
        {
            Animation animation = findAnimation(go);
            if (animation == null)
            {
                return;
            }
            animation.enabled = true;
            animation[name].speed = speed;
            animation[name].time = 0f;
            animation.Play(name);
        }

        // Plays the clip name at the given speed, then the clip next once it has run through.
        public static void playAnimation(this GameObject go, string name, string next, float speed)
        {
            playAnimation(go, name, speed);
            Animation animation = findAnimation(go);
            if (animation == null)
            {
                return;
            }
            float delay = speed > 0f ? animation[name].length / speed : 0f;
            if (delay <= 0f)
            {
                animation.Play(next);
                return;
            }
            QueuedAnimation queued = animation.gameObject.GetComponent<QueuedAnimation>();
            if (queued == null)
            {
                queued = animation.gameObject.AddComponent<QueuedAnimation>();
            }
            queued.Clip = next;
            queued.Timeout = delay;
        }

        // Stops the animation on go (or under it); the next playAnimation starts it again.
        public static void stopAnimation(GameObject go)
        {
            Animation animation = findAnimation(go);
            if (animation == null)
            {
                return;
            }
            QueuedAnimation queued = animation.gameObject.GetComponent<QueuedAnimation>();
            if (queued != null)
            {
                queued.Clip = null;
            }
            animation.enabled = false;
        }

        // Plays the clip name from a random point of it, so that like objects do not move in step.
        public static void setRandomAnimationFrame(GameObject go, string name)
        {
            Animation animation = findAnimation(go);
            if (animation == null)
            {
                return;
            }
            animation.enabled = true;
            animation.Play(name);
            animation[name].normalizedTime = Random.Range(0f, 1f);
        }

        // Shows the model of go in the state mode ("Pristine", "Destroyed"): the child of that name
        // is shown and the other state children are hidden.
        public static void setMode(GameObject go, string mode)
        {
            foreach (string other in MODES)
            {
                if (other == mode)
                {
                    continue;
                }
                Transform t = findChild(go.transform, other);
                if (t != null)
                {
                    t.gameObject.SetActive(false);
                }
            }
            getTransform(go, mode).gameObject.SetActive(true);
        }

        private static readonly string[] MODES = new string[] { "Pristine", "Destroyed" };

        // Shows the upgrade level on the model of go: of its children named "Number" and a level
        // ("Number1", "Number2" ...), only the one of that level shows.
        public static void setNumber(GameObject go, int level)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                int number;
                if (t.name.StartsWith("Number", StringComparison.Ordinal) && int.TryParse(t.name.Substring("Number".Length), out number))
                {
                    t.gameObject.SetActive(number == level);
                }
            }
        }

        // Puts go and everything under it on layer.
        public static void SetLayer(this GameObject go, int layer)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }
        }

        // Tags go and everything under it.
        public static void SetTag(this GameObject go, string tag)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.tag = tag;
            }
        }

        // Draws the renderers under go with material (one shared instance), but for those whose
        // object name holds a word of ignores.
        public static void setMaterial(this GameObject go, Material material, string[] ignores)
        {
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                if (!nameHoldsAny(renderer.gameObject.name, ignores))
                {
                    renderer.material = material;
                }
            }
        }

        // Sets the draw order of the materials under go.
        public static void SetRenderQueue(GameObject go, int queue)
        {
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                renderer.material.renderQueue = queue;
            }
        }

        // The angle between two rotations, in radians.
        public static float GetQuaternionDistance(Quaternion a, Quaternion b)
        {
            return Quaternion.Angle(a, b) * Mathf.Deg2Rad;
        }

        // Destroys what the renderers under go made for themselves alone: their material
        // instances and mesh copies. Shared materials and meshes of the caches are left.
        public static void destroyEverything(GameObject go)
        {
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                Material material = renderer.sharedMaterial;
                if (material != null && material.name.EndsWith("(Instance)", StringComparison.Ordinal))
                {
                    Object.Destroy(material);
                }
            }
            foreach (MeshFilter filter in go.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = filter.mesh;
                if (mesh != null && mesh.name.EndsWith("Instance", StringComparison.Ordinal))
                {
                    Object.Destroy(mesh);
                }
            }
        }

        // The UI object of the prefab at path (under Resources) in the UI layer of the objects that
        // follow the world (markers, health bars), named as the prefab.
        public static GameObject createUIObject(string path)
        {
            GameObject prefab = Resources.Load(path, typeof(GameObject)) as GameObject;
            GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
            go.name = path.Substring(path.LastIndexOf('/') + 1);
            if (NGUIUtils.DynamicLayer != null)
            {
                go.transform.SetParent(NGUIUtils.DynamicLayer.transform, false);
            }
            return go;
        }

        // The model of the template at url under parent, at the uniform scale, to be shown in a window.
        public static GameObject createDisplayObject(Transform parent, string url, float scale)
        {
            GameObject template = TemplateCache.getTemplate(url);
            GameObject go = template != null ? (GameObject)Object.Instantiate(template) : new GameObject();
            go.name = template != null ? template.name : url;
            go.transform.parent = parent;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = new Vector3(scale, scale, scale);
            return go;
        }

        // The power cell icon on the sprite child name of parent, which then shows.
        public static void addPowerCellIcon(Transform parent, string name)
        {
            UISprite sprite = NGUIUtils.getWidget<UISprite>(parent.gameObject, name);
            sprite.spriteName = POWER_CELL_SPRITE;
            sprite.gameObject.SetActive(true);
        }

        private const string POWER_CELL_SPRITE = "icon_PowerCell";

        // Gives the tab label its toggled-on look from the start: its tweens play forward.
        public static void startToggled(Transform label)
        {
            foreach (UITweener tween in label.GetComponents<UITweener>())
            {
                tween.PlayForward();
            }
        }

        // A copy of go under parent, placed as go is, with only the components of types and only
        // the children whose tag is one of tags (with recursive, their children likewise, all the
        // way down). Materials and meshes are shared with go's.
        public static GameObject DeepClone(this GameObject go, Transform parent, Type[] types, string[] tags, bool recursive)
        {
            GameObject clone = new GameObject(go.name);
            clone.layer = go.layer;
            clone.tag = go.tag;
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = go.transform.localPosition;
            clone.transform.localRotation = go.transform.localRotation;
            clone.transform.localScale = go.transform.localScale;
            foreach (Type type in types)
            {
                foreach (Component source in go.GetComponents(type))
                {
                    copyComponent(source, clone.AddComponent(source.GetType()));
                }
            }
            foreach (Transform child in go.transform)
            {
                if (Array.IndexOf(tags, child.gameObject.tag) >= 0)
                {
                    DeepClone(child.gameObject, clone.transform, types, recursive ? tags : new string[0], recursive);
                }
            }
            clone.SetActive(go.activeSelf);
            return clone;
        }

        private static void copyComponent(Component source, Component target)
        {
            if (source is Renderer)
            {
                ((Renderer)target).sharedMaterial = ((Renderer)source).sharedMaterial;
                ((Renderer)target).enabled = ((Renderer)source).enabled;
                return;
            }
            if (source is MeshFilter)
            {
                ((MeshFilter)target).mesh = ((MeshFilter)source).mesh;
                return;
            }
            foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(target, field.GetValue(source));
            }
        }

        // How high the meshes under go reach above go's origin, in go's own space.
        public static float renderHeight(this GameObject go)
        {
            float height = 0f;
            foreach (MeshFilter filter in go.GetComponentsInChildren<MeshFilter>(true))
            {
                Bounds bounds = filter.mesh.bounds;
                Vector3 min = bounds.min, max = bounds.max;
                for (int corner = 0; corner < 8; ++corner)
                {
                    Vector3 p = new Vector3((corner & 1) == 0 ? min.x : max.x, (corner & 2) == 0 ? min.y : max.y, (corner & 4) == 0 ? min.z : max.z);
                    Vector3 local = go.transform.InverseTransformPoint(filter.transform.TransformPoint(p));
                    height = Mathf.Max(height, local.y);
                }
            }
            return height;
        }

        private static Animation findAnimation(GameObject go)
        {
            Animation animation = go.GetComponent<Animation>();
            return animation != null ? animation : go.GetComponentInChildren<Animation>();
        }

        private static bool nameHoldsAny(string name, string[] words)
        {
            if (words == null)
            {
                return false;
            }
            foreach (string word in words)
            {
                if (!string.IsNullOrEmpty(word) && name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static Transform findChildContaining(Transform parent, string part)
        {
            foreach (Transform child in parent)
            {
                if (child.name.Contains(part))
                {
                    return child;
                }
                Transform found = findChildContaining(child, part);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // Plays the clip Clip on its object's animation once Timeout has run out.
        private class QueuedAnimation : MonoBehaviour
        {
            public string Clip;
            public float Timeout;

            private void Update()
            {
                if (Clip == null)
                {
                    return;
                }
                Timeout -= Time.deltaTime;
                if (Timeout <= 0f)
                {
                    Animation animation = GetComponent<Animation>();
                    if (animation != null)
                    {
                        animation.Play(Clip);
                    }
                    Clip = null;
                }
            }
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
