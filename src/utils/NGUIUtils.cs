using System.Collections.Generic;
using System.Reflection;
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

        // The layer of the mechs, which picking can be limited to.
        public static readonly int LAYER_MECH = LayerMask.NameToLayer("mech");

        // The layers of the UI. LayerMask names 0-2, 4, 5 (UI), 8 (mech) and 9 (excludeFromBlur);
        // these take free user layers: the windows over a blurred scene, the 3D items on their
        // cards, and the 3D models shown in the other windows.
        public static readonly int LAYER_UI = LayerMask.NameToLayer("UI");
        public static readonly int LAYER_FOREGROUND = 10;
        public static readonly int LAYER_FOREGROUND_OBJECT = 11;
        public static readonly int LAYER_UI_OBJECT = 12;

        // The layer of the UI objects that follow the world (markers, health bars), hidden while a
        // screen is open.
        public static GameObject DynamicLayer = null;

        // The virtual screen of the UI root is 768 units tall, its width following the aspect.
        private const float UI_HALF_HEIGHT = 384f;

        // The looks of a floating text: one for each resource, and one for a repair pick-up.
        public enum FloatingTextType
        {
            Plasma,
            Credits,
            Influence,
            HealthPickup
        }

        // The floating text of each resource, indexed as the player's resources are.
        public static FloatingTextType[] ResourceFloatingTexts = new FloatingTextType[]
        {
            FloatingTextType.Plasma,
            FloatingTextType.Credits,
            FloatingTextType.Influence
        };

        private const float FLOATING_TEXT_TIME = 1.5f;
        private const float FLOATING_TEXT_RISE = 2f;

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
            DynamicLayer = UnityUtils.getTransform(root, "Dynamic").gameObject;
        }

        public static void Dispose()
        {
            UiCam = null;
            HUD = null;
            Windows = null;
            DynamicLayer = null;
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

        public static GameObject Create(string path)
        {
            return Create(path, 0);
        }

        // Shows or hides the object named name under go.
        public static void setEnabled(GameObject go, string name, bool enabled)
        {
            UnityUtils.getTransform(go, name).gameObject.SetActive(enabled);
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
            getLabel(go, name).text = text;
        }

        // Sets the text and colour of the label named name under go.
        public static void setLabel(this GameObject go, string name, string text, Color color)
        {
            UILabel label = getLabel(go, name);
            label.text = text;
            label.color = color;
        }

        private static UILabel getLabel(GameObject go, string name)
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
            return label;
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

        // Makes onClick a handler of the button named name under go; with replace, its one handler.
        public static void setClick(this GameObject go, string name, EventDelegate.Callback onClick, bool replace)
        {
            setClick(UnityUtils.getTransform(go, name).gameObject, onClick, replace);
        }

        // Enables or disables the button named name under go.
        public static void setButtonEnable(GameObject go, string name, bool enabled)
        {
            getWidget<UIButton>(go, name).isEnabled = enabled;
        }

        // Turns on or off the camera that draws the 3D items of a window: with foreground, that of
        // the store cards (LAYER_FOREGROUND_OBJECT), else that of the models (LAYER_UI_OBJECT).
        public static void enableItemCamera(bool foreground, bool enable)
        {
            GameObject root = GameObject.Find(UI_ROOT);
            if (root == null)
            {
                return;
            }
            Camera cam = getWidget<Camera>(root, foreground ? "Foreground Item Camera" : "Item Camera");
            cam.cullingMask = 1 << (foreground ? LAYER_FOREGROUND_OBJECT : LAYER_UI_OBJECT);
            cam.enabled = enable;
        }

        // The layers that a tap on the UI can hit.
        public static int TheLayerMask()
        {
            return (1 << LAYER_UI) | (1 << LAYER_FOREGROUND);
        }

        // The world point pos in the UI root's space, as the main camera shows it (z is 0).
        public static Vector3 convertToScreen(Vector3 pos)
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return Vector3.zero;
            }
            Vector3 local = cam.transform.InverseTransformPoint(pos);
            float depth = Mathf.Abs(local.z) < 0.0001f ? 0.0001f : local.z;
            Matrix4x4 projection = cam.projectionMatrix;
            return new Vector3(projection.m00 * local.x / depth * UI_HALF_HEIGHT * cam.aspect, projection.m11 * local.y / depth * UI_HALF_HEIGHT, 0f);
        }

        // An angle on the planet in degrees and minutes with its hemisphere: E/W for a longitude,
        // N/S for a latitude (12°30'N).
        public static string FormatPlanetCoord(float degrees, bool longitude)
        {
            float angle = ((degrees + 180f) % 360f + 360f) % 360f - 180f;
            string hemisphere = longitude ? (angle < 0f ? "W" : "E") : (angle < 0f ? "S" : "N");
            angle = Mathf.Abs(angle);
            int whole = (int)angle;
            int minutes = (int)((angle - whole) * 60f);
            return string.Format("{0}\u00b0{1:00}'{2}", whole, minutes, hemisphere);
        }

        // The markers of the defensive rewards shown over the world (UnityUtils.createUIObject of
        // UI/Game/ResourceBar).
        public static List<GameObject> GetDefensiveRewards()
        {
            List<GameObject> rewards = new List<GameObject>();
            if (DynamicLayer == null)
            {
                return rewards;
            }
            foreach (Transform child in DynamicLayer.transform)
            {
                if (child.name == DEFENSIVE_REWARD && child.gameObject.activeSelf)
                {
                    rewards.Add(child.gameObject);
                }
            }
            return rewards;
        }

        private const string DEFENSIVE_REWARD = "ResourceBar";

        // Points the widgets under go that send their events as messages (NGUI's button messages,
        // popup lists and inputs, through their target or eventReceiver) at target.
        public static void setTarget(GameObject go, GameObject target)
        {
            foreach (Component widget in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                foreach (string receiver in new string[] { "target", "eventReceiver" })
                {
                    FieldInfo field = widget.GetType().GetField(receiver, BindingFlags.Public | BindingFlags.Instance);
                    if (field != null && field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(widget, target);
                    }
                }
            }
        }

        // A text at the world point pos that rises and fades out, then is gone: under parent, or
        // on its own when parent is null; depth 0 leaves the label's own depth. Its name tells its
        // type.
        public static GameObject FloatingText(string text, Transform parent, int depth, Color color, Vector3 pos, FloatingTextType type)
        {
            GameObject go = new GameObject("FloatingText " + type);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.position = pos;

            UILabel label = go.AddComponent<UILabel>();
            label.text = text;
            label.color = color;
            if (depth != 0)
            {
                label.depth = depth;
            }

            TweenPosition rise = go.AddComponent<TweenPosition>();
            rise.from = go.transform.localPosition;
            rise.to = rise.from + Vector3.up * FLOATING_TEXT_RISE;
            rise.duration = FLOATING_TEXT_TIME;

            TweenAlpha fade = go.AddComponent<TweenAlpha>();
            fade.from = 1f;
            fade.to = 0f;
            fade.duration = FLOATING_TEXT_TIME;
            fade.method = UITweener.Method.EaseIn;
            fade.AddOnFinished(new EventDelegate(delegate { Object.Destroy(go); }));
            return go;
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
