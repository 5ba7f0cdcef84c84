// Stand-in for Unity's GameObject: components, activation, Find (a blank placeholder under the
// name looked up when the scene holds no such object), and SendMessage/BroadcastMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_keepOnLoad;
        internal bool m_isAsset;
        // A blank object stands for scene or prefab content that is not written: asked for a
        // component it lacks, it gets one, and children made under it are blank too.
        internal bool m_blank;
        internal bool m_sceneContent;
        readonly Transform m_transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_isAsset = asset;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (!asset) EngineLoop.Register(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here. Unity gives an error for a tag not defined in its
        /// tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform p = m_transform.parent;
                return p == null ? !m_isAsset : p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// This compares strings only, so an undefined tag just gives false. Unity also logs an
        /// error for it.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.ActivationChanged(this, now);
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// A RequireComponent attribute on the type is not honoured, so no required component is
        /// added alongside it, unlike Unity.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            c.name = name;
            m_components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.Added(mb);
            return c;
        }

        public Component AddComponent(string className)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className) ?? a.GetType("UnityEngine." + className)).FirstOrDefault(t => t != null);
            return type == null ? null : AddComponent(type);
        }

        public Component GetComponent(Type type)
        {
            Component found = m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed);
            if (found == null && m_blank && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform))
                found = AddComponent(type);
            return found;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(string type)
        {
            return m_components.FirstOrDefault(c => !c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        }

        public Component[] GetComponents(Type type) { return m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray(); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

        public Component GetComponentInChildren(Type type)
        {
            // A blank object that holds none stands for prefab content that would: it gets one.
            return GetComponentsInChildren(type, false).FirstOrDefault() ?? (m_blank ? GetComponent(type) : null);
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            Collect(this, type, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.m_activeSelf) return;
            found.AddRange(go.GetComponents(type));
            foreach (Transform child in go.m_transform.m_children.ToArray()) Collect(child.gameObject, type, includeInactive, found);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) received |= EngineLoop.Call(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored and each level is sent with DontRequireReceiver.
            // When nothing receives the message, no error is logged, unlike Unity with
            // RequireReceiver.
            for (Transform t = m_transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // Each level is sent with DontRequireReceiver, so RequireReceiver never produces the
            // missing-receiver error that Unity logs.
            if (!activeInHierarchy) return;
            SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in m_transform.m_children.ToArray()) child.gameObject.BroadcastMessage(methodName, value, options);
        }

        // The scene's objects by name or path; a name the scene does not hold gives a blank
        // placeholder under that name, the same one each time: in the window (a blank prefab's
        // clone) whose own Awake or Start looks it up, which its prefab would hold. Names of objects
        // that the game creates itself (EngineLoop.NotInScenes) are not scene content: for those
        // Find returns null.
        public static GameObject Find(string name)
        {
            GameObject found = FindInScene(name);
            // Unity's Find gives null for any name it doesn't find. Here only names in NotInScenes
            // do.
            if (found != null || EngineLoop.NotInScenes.Contains(name)) return found;
            string leaf = name.Substring(name.LastIndexOf('/') + 1);
            GameObject blank = new GameObject(leaf) { m_blank = true };
            Transform window = EngineLoop.Starting != null ? EngineLoop.Starting.transform : null;
            while (window != null && !(window.gameObject.m_blank && window.name.EndsWith("(Clone)"))) window = window.parent;
            if (window != null) blank.transform.SetParent(window, false);
            return blank;
        }

        internal static GameObject FindInScene(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = path.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == path[i];
                }
                if (match && (name[0] != '/' || t.parent == null)) return go;
            }
            return null;
        }

        /// <summary>
        /// An undefined tag gives null here. Unity throws a UnityException for it.
        /// </summary>
        public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = CloneTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (object o in map.Values) if (o is Component c) Remap(c, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (object o in map.Values)
                if (o is MonoBehaviour mb) EngineLoop.Added(mb);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(original.name);
            map[original] = copy;
            copy.layer = original.layer;
            copy.tag = original.tag;
            copy.m_activeSelf = original.m_activeSelf;
            copy.m_blank = original.m_blank;
            Transform src = original.transform, dst = copy.transform;
            map[src] = dst;
            dst.localPosition = src.localPosition;
            dst.localRotation = src.localRotation;
            dst.localScale = src.localScale;
            foreach (Component c in original.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component cc = (Component)CloneMembers(c);
                cc.m_gameObject = copy;
                if (cc is MonoBehaviour mb) mb.ResetLifeCycle();
                copy.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.m_children)
                CloneTree(child.gameObject, map).transform.SetParent(dst, false);
            return copy;
        }

        static void Remap(Component c, Dictionary<object, object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v != null && !f.FieldType.IsValueType && map.TryGetValue(v, out object nv)) f.SetValue(c, nv);
                }
        }
    }
}
