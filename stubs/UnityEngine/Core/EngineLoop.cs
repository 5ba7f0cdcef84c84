// Part of the Unity stand-in: the frame loop that Unity runs and that the host and the tests drive.
// It calls the MonoBehaviour messages by reflection as Unity does (Awake and OnEnable on
// AddComponent, Start before the first Update, Update, LateUpdate, OnGUI, OnDisable, OnDestroy),
// runs Invoke and coroutines, calls each camera's OnPreCull and OnPostRender (nothing is drawn),
// destroys at the end of the frame and loads scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        class Invocation { public MonoBehaviour Target; public string Method; public float At; public float Repeat; }

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<Object> s_assets = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        static string s_pendingLevel;
        static Action s_nextFrame;
        static GameObject s_mouseDown;

        // Builds the named scene: set by whoever plays Unity's part (the host, a test).
        public static Action<string> SceneBuilder;

        // Marks an object that the host builds as a scene's content: the children the code asks
        // for under it are blank placeholders, as the scene's own would be.
        public static void SceneContent(GameObject go) { go.m_sceneContent = true; }

        // Names of objects the game creates itself: GameObject.Find gives no placeholder for them.
        public static readonly HashSet<string> NotInScenes = new HashSet<string>();

        internal static IEnumerable<GameObject> SceneObjects() { return s_objects.Where(g => !g.m_destroyed).ToArray(); }
        internal static IEnumerable<Object> LoadedAssets() { return s_assets.ToArray(); }
        internal static void RegisterAsset(Object asset) { s_assets.Add(asset); }
        internal static void Register(GameObject go) { s_objects.Add(go); }

        internal static void Added(MonoBehaviour mb)
        {
            s_behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy) Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake", null); }
            if (mb.enabled && !mb.m_onEnableCalled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_onEnableCalled = true;
                Call(mb, "OnEnable", null);
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Call(mb, "OnDisable", null); }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!s_behaviours.Contains(mb)) continue;
                if (active && mb.gameObject.activeInHierarchy) Activate(mb);
                else if (!active)
                {
                    Deactivate(mb);
                    StopCoroutines(mb, c => true);
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!s_behaviours.Contains(mb)) return;
            if (mb.enabled && mb.gameObject.activeInHierarchy) Activate(mb);
            else if (!mb.enabled) Deactivate(mb);
        }

        static MethodInfo Find(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            s_methods[(type, name)] = m;
            return m;
        }

        // The behaviour whose Awake or Start runs now.
        internal static MonoBehaviour Starting;

        // Calls a message on one behaviour; true if it has such a method. Exceptions are logged, as Unity does.
        internal static bool Call(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null) return false;
            MonoBehaviour outer = Starting;
            if (name == "Awake" || name == "Start") Starting = mb;
            object r;
            try { r = Invoke(mb, m, arg); }
            finally { Starting = outer; }
            if (r is IEnumerator e) StartCoroutine(mb, e);
            return true;
        }

        internal static object Invoke(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = Find(mb.GetType(), name);
            return m == null ? null : Invoke(mb, m, arg);
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object arg)
        {
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                return m.Invoke(mb, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
                return null;
            }
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            s_invokes.Add(new Invocation { Target = mb, Method = method, At = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            s_invokes.RemoveAll(i => i.Target == (object)mb && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return s_invokes.Any(i => i.Target == (object)mb && i.Method == method);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            Coroutine c = new Coroutine { m_owner = mb, Routine = routine };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_coroutines.Where(c => c.m_owner == (object)mb && which(c)).ToArray())
            {
                c.m_done = true;
                s_coroutines.Remove(c);
            }
        }

        static bool Waiting(Coroutine c)
        {
            switch (c.m_waitFor)
            {
                case WWW www: return !www.isDone;
                case Coroutine other: return !other.m_done;
                case float until: return Time.time < until;
                case AsyncOperation op: return !op.isDone;
                // A WaitForEndOfFrame falls to this default case, so the routine resumes in the
                // next frame's coroutine pass after Update. Unity resumes it at the end of the
                // same frame, after rendering.
                default: return false;
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); more = false; c.m_stack.Clear(); }
                if (!more)
                {
                    if (c.m_stack.Count > 0) c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { c.m_done = true; s_coroutines.Remove(c); }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_stack.Push(nested); continue; }
                c.m_waitFor = y is WaitForSeconds w ? (object)(Time.time + w.m_seconds) : y;
                return;
            }
        }

        internal static void QueueDestroy(Object obj, float at) { s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, at)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_components.ToArray()) DestroyNow(c);
                go.transform.SetParent(null, false);
                go.m_destroyed = true;
                s_objects.Remove(go);
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    bool awoken = mb.m_awoken;
                    Deactivate(mb);
                    StopCoroutines(mb, c => true);
                    CancelInvoke(mb, null);
                    s_behaviours.Remove(mb);
                    if (awoken) Call(mb, "OnDestroy", null);
                }
                comp.m_destroyed = true;
                if (!(comp is Transform)) comp.gameObject.m_components.Remove(comp);
            }
            else
            {
                obj.m_destroyed = true;
                s_assets.Remove(obj);
            }
        }

        internal static void LoadLevel(string name) { s_pendingLevel = name; }

        internal static void NextFrame(Action action) { s_nextFrame += action; }

        // Runs one frame of deltaTime seconds.
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            GL.Drawn.Clear(); Graphics.Drawn.Clear(); GUI.Drawn.Clear();
            Action next = s_nextFrame;
            s_nextFrame = null;
            next?.Invoke();
            List<MonoBehaviour> started = new List<MonoBehaviour>();
            for (int pass = 0; pass < 4; pass++)
            {
                MonoBehaviour[] toStart = s_behaviours.Where(mb => !mb.m_started && mb.isActiveAndEnabled).ToArray();
                if (toStart.Length == 0) break;
                foreach (MonoBehaviour mb in toStart)
                {
                    if (mb.m_destroyed || mb.m_started || !mb.isActiveAndEnabled) continue;
                    mb.m_started = true;
                    Call(mb, "Start", null);
                }
            }
            MouseEvents();
            // No FixedUpdate is ever sent and no physics step runs in this loop, unlike Unity,
            // which calls FixedUpdate at its fixed time step before Update.
            Broadcast("Update");
            foreach (Invocation inv in s_invokes.Where(i => i.At <= Time.time).ToArray())
            {
                if (inv.Repeat > 0) inv.At += inv.Repeat; else s_invokes.Remove(inv);
                if (!inv.Target.m_destroyed) Call(inv.Target, inv.Method, null);
            }
            foreach (Coroutine c in s_coroutines.ToArray())
                if (!c.m_done && !Waiting(c)) Step(c);
            Broadcast("LateUpdate");
            // Of the camera messages only OnPreCull and OnPostRender are sent. Unity also sends
            // OnPreRender, OnRenderObject and OnRenderImage, which this loop never calls.
            foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                foreach (string message in new[] { "OnPreCull", "OnPostRender" })
                    foreach (MonoBehaviour mb in cam.GetComponents<MonoBehaviour>())
                        if (cam.isActiveAndEnabled && mb.m_started && mb.isActiveAndEnabled) Call(mb, message, null);
            // OnGUI runs once per frame here. Unity calls it several times a frame: for the layout
            // and repaint events and for each input event.
            Broadcast("OnGUI");
            foreach (var entry in s_destroyQueue.Where(e => e.Value <= Time.time).ToArray())
            {
                s_destroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }
            Input.EndFrame();
            if (s_pendingLevel != null)
            {
                string level = s_pendingLevel;
                s_pendingLevel = null;
                // The scene's objects go newest first: what the scene made at run time before its root.
                foreach (GameObject go in s_objects.Where(g => g.transform.parent == null && !g.m_keepOnLoad).Reverse().ToArray()) DestroyNow(go);
                Application.loadedLevelName = level;
                Time.LevelLoaded();
                Debug.Log("[engine] scene " + level);
                SceneBuilder?.Invoke(level);
            }
        }

        // Unity's mouse events, before Update: a press sends OnMouseDown to the object whose collider
        // is under the pointer (seen by the main camera), the release OnMouseUp to the same object.
        static void MouseEvents()
        {
            // Only OnMouseDown and OnMouseUp are sent. Unity's OnMouseEnter, OnMouseOver,
            // OnMouseExit, OnMouseDrag and OnMouseUpAsButton never reach a behaviour here.
            if (Input.GetMouseButtonDown(0) && Camera.main != null)
            {
                s_mouseDown = Physics.Pick(Camera.main.ScreenPointToRay(Input.mousePosition))?.gameObject;
                s_mouseDown?.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
            }
            else if (!Input.GetMouseButton(0) && s_mouseDown != null)
            {
                GameObject up = s_mouseDown;
                s_mouseDown = null;
                if (!up.m_destroyed) up.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled) Call(mb, message, null);
        }

        // Sends a message such as OnApplicationPause to every live behaviour.
        public static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray()) if (!mb.m_destroyed) Call(mb, message, arg);
        }

        // Runs frames of the given length until the condition holds or the seconds (of real time) run out.
        public static bool RunUntil(Func<bool> condition, float seconds, float frame = 1f / 30f)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Frame(frame);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        // Destroys every object and forgets every pending call: a fresh start, for tests.
        public static void Reset()
        {
            foreach (GameObject go in s_objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            s_objects.Clear(); s_behaviours.Clear(); s_invokes.Clear(); s_coroutines.Clear(); s_destroyQueue.Clear(); s_assets.Clear();
            s_pendingLevel = null;
            s_nextFrame = null;
            Application.loadedLevelName = "";
            Resources.Clear();
        }
    }
}
