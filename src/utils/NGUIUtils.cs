using UnityEngine;

namespace utils
{
    /// <summary>
    /// The scene's NGUI objects (the UI camera, the HUD, the window layer) and helpers that find a
    /// widget under a UI object by name and fill it in. The helpers are also extension methods on
    /// GameObject.
    /// </summary>
    public static class NGUIUtils
    {
        private const string UI_ROOT = "UI Root";

        public static Camera UiCam = null;

        /// <summary>
        /// The scene's heads-up display, if it has one.
        /// </summary>
        public static GameObject HUD = null;

        /// <summary>
        /// The layer that windows made by Create go under.
        /// </summary>
        public static GameObject Windows = null;

        /// <summary>
        /// Set while a tutorial step holds the screen to itself; the back key then brings no popup.
        /// </summary>
        public static GameObject TUTORIAL_SINGULAR = null;

        private static bool s_appInit = false;

        /// <summary>
        /// Once per run, before the first scene's UI is used.
        /// </summary>
        public static void AppInit()
        {
            if (s_appInit)
            {
                return;
            }
            s_appInit = true;
            UICamera.selectedObject = null;
        }

        /// <summary>
        /// First thing in a scene (from its root behaviour's Awake): forgets the last scene's UI.
        /// </summary>
        public static void Awake()
        {
            Dispose();
        }

        /// <summary>
        /// Finds the scene's UI: the camera under the UI root, the HUD if there is one, and the window layer.
        /// </summary>
        public static void SceneInit()
        {
            GameObject root = GameObject.Find(UI_ROOT);
            UiCam = getWidget<Camera>(root, "Camera");
            if (UiCam.GetComponent<UICamera>() == null)
            {
                UiCam.gameObject.AddComponent<UICamera>();
            }
            Transform hud = findChild(root.transform, "HUD");
            HUD = hud != null ? hud.gameObject : null;
            Windows = UnityUtils.getTransform(root, "Windows").gameObject;
        }

        public static void Dispose()
        {
            UiCam = null;
            HUD = null;
            Windows = null;
            TUTORIAL_SINGULAR = null;
            UICamera.hoveredObject = null;
            UICamera.selectedObject = null;
        }

        /// <summary>
        /// Makes a window from the prefab at path (under Resources) in the window layer.
        /// Nothing is drawn in this build, so depth orders nothing.
        /// </summary>
        public static GameObject Create(string path, int depth)
        {
            GameObject prefab = Resources.Load(path, typeof(GameObject)) as GameObject;
            GameObject go = (GameObject)Object.Instantiate(prefab);
            if (Windows != null)
            {
                go.transform.SetParent(Windows.transform, false);
            }
            return go;
        }

        /// <summary>
        /// The widget T on the descendant of go named name; a widget that the prefab would carry is
        /// added where the placeholder lacks it.
        /// </summary>
        public static T getWidget<T>(this GameObject go, string name) where T : Component
        {
            GameObject target = UnityUtils.getTransform(go, name).gameObject;
            T widget = target.GetComponent<T>();
            if (widget == null)
            {
                widget = target.AddComponent<T>();
            }
            return widget;
        }

        /// <summary>
        /// Sets the text of the label named name under go (or of the label on that object's children,
        /// as a button's label sits under it).
        /// </summary>
        public static void setLabel(this GameObject go, string name, string text)
        {
            GameObject target = UnityUtils.getTransform(go, name).gameObject;
            UILabel label = target.GetComponent<UILabel>();
            if (label == null)
            {
                label = target.GetComponentInChildren<UILabel>();
            }
            if (label == null)
            {
                label = target.AddComponent<UILabel>();
            }
            label.text = text;
        }

        /// <summary>
        /// Makes onClick the one handler of the button named name under go; null leaves it with none.
        /// </summary>
        public static void setClick(this GameObject go, string name, EventDelegate.Callback onClick)
        {
            setClick(UnityUtils.getTransform(go, name).gameObject, onClick, true);
        }

        /// <summary>
        /// Adds onClick to the button on go; with replace, it becomes the button's one handler.
        /// </summary>
        public static void setClick(this GameObject go, EventDelegate.Callback onClick, bool replace)
        {
            UIButton button = go.GetComponent<UIButton>();
            if (button == null)
            {
                button = go.AddComponent<UIButton>();
            }
            if (replace)
            {
                EventDelegate.Set(button.onClick, onClick);
            }
            else
            {
                EventDelegate.Add(button.onClick, onClick);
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
                Transform found = findChild(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
