// The host example: it plays Unity's part and no more. It builds a scene by name with the root
// behaviour the game's code expects there, runs frames, and reads typed commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
    // The scenes: the root behaviours that the game's code expects in each, by type name.
    static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
    {
        { "Loading", new[] { "LoadingInstance", "loading.IntroController" } },
        { "TitleScene", new[] { "TitleInstance", "UI.SplashScreenController" } },
        { "LoadScene", new[] { "LoadSceneInstance" } },
        { "WorldScene", new[] { "WorldInstance" } },
        { "CombatScene", new[] { "CombatInstance", "CombatUI" } },
        { "MetaScene2", new[] { "metaMap.MetaMapInstance", "MetamapNavigationBehaviour", "MetaMapTrajectoryBehaviour" } },
        { "Fatal", new[] { "fatal.FatalInstance" } },
        { "ZoneWarSandbox", new[] { "ZoneWarSandboxManager" } },
    };

    // Objects that the game creates itself, not scene content: GameObject.Find must not make them up.
    static readonly string[] CreatedByTheGame =
    {
        "SDKu3dCallbackObj", "GMBridgeCallbackObj", "MemoryManager", "ProcessManager", "FullScreenFade", "NotificationsManager",
    };

    // The scenes whose UI Root holds a HUD (the world's and the battle's).
    static readonly string[] ScenesWithHud = { "WorldScene", "CombatScene" };

    // The buttons that a scene file wires by message (NGUI's UIButtonMessage) to the scene's root
    // object: path under the UI Root, and the message.
    static readonly Dictionary<string, string[][]> SceneButtons = new Dictionary<string, string[][]>
    {
        { "WorldScene", new[] {
            new[] { "HUD/Button Attack", "OnAttack" }, new[] { "HUD/Button Shop", "OnShop" },
            new[] { "HUD/Popup List/0 Main", "OnSocialWidget" }, new[] { "HUD/Popup List/1 Social", "OnSocial" },
            new[] { "HUD/Popup List/2 Log", "OnLog" } } },
        { "CombatScene", new[] {
            new[] { "HUD/Button Quit", "OnQuitClicked" }, new[] { "HUD/Button Pause", "OnPauseClicked" }, new[] { "HUD/Button Speed", "OnChangeSpeed" } } },
    };

    static readonly Assembly Game = typeof(global::Global).Assembly;

    // Builds the scene as Unity loads one: its objects first, inactive, then the references that
    // the scene file would set (blank placeholders: scenes and art are not written), then Awake.
    public static void BuildScene(string name)
    {
        if (!Scenes.TryGetValue(name, out string[] behaviours))
        {
            Debug.LogWarning("[host] no scene named " + name);
            return;
        }
        // The scene's root object, named as the code finds it (GameObject.Find("Instance")).
        GameObject root = new GameObject("Instance");
        root.SetActive(false);
        EngineLoop.SceneContent(root);
        // Each scene's NGUI root; the world's and the battle's hold a HUD.
        GameObject ui = new GameObject("UI Root", typeof(UIRoot));
        EngineLoop.SceneContent(ui);
        if (ScenesWithHud.Contains(name))
        {
            new GameObject("HUD").transform.SetParent(ui.transform, false);
            // The 3D scene's own camera, which the world's camera (Camera.main) moves; the battle's
            // draws the projectiles in flight.
            GameObject camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            if (name == "CombatScene") camera.AddComponent(Game.GetType("ProjectileRenderer"));
        }
        if (name == "CombatScene") ui.transform.Find("HUD/Timer/Label TimerHeader");
        if (name == "ZoneWarSandbox")
        {
            // The sandbox's camera, the list of a sector's enemies, and the ground that a press off
            // the sectors meets.
            new GameObject("ZoneWarCamera", typeof(Camera)) { tag = "MainCamera" }.AddComponent(Game.GetType("ZoneWarSandboxCamera"));
            ui.transform.Find("EnemyList").gameObject.AddComponent(Game.GetType("ZoneWarSandboxEnemyList"));
            root.AddComponent<BoxCollider>().size = new Vector3(100f, 0f, 100f);
        }
        if (SceneButtons.TryGetValue(name, out string[][] buttons))
            foreach (string[] button in buttons)
            {
                UIButtonMessage message = ui.transform.Find(button[0]).gameObject.AddComponent<UIButtonMessage>();
                message.target = root;
                message.functionName = button[1];
            }
        foreach (string typeName in behaviours)
        {
            Type type = Game.GetType(typeName);
            if (type == null) { Debug.LogWarning("[host] " + typeName + " is not in the build"); continue; }
            Component c = root.AddComponent(type);
            if (typeName == "loading.IntroController") AddIntros(c);
        }
        foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true)) SetReferences(behaviour);
        root.SetActive(true);
    }

    // The scene's references of a behaviour that are unset: a blank child for an object or a
    // component, a blank asset for the rest.
    static void SetReferences(MonoBehaviour behaviour)
    {
        for (Type t = behaviour.GetType(); t != null && t.Assembly == Game; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                if (f.GetValue(behaviour) as UnityEngine.Object != null) continue;
                Transform child = behaviour.transform.Find(f.Name);
                object value = f.FieldType == typeof(GameObject) ? child.gameObject
                    : typeof(Component).IsAssignableFrom(f.FieldType) ? child.GetComponent(f.FieldType)
                    : Resources.Load(f.Name, f.FieldType);
                f.SetValue(behaviour, value);
            }
    }

    // The loading scene's IntroController plays a LogoController, a SWIntro and a LanralioIntro.
    static void AddIntros(Component controller)
    {
        var intros = (System.Collections.IList)controller.GetType().GetField("Intros").GetValue(controller);
        foreach (string typeName in new[] { "loading.LogoController", "loading.SWIntro", "loading.LanralioIntro" })
        {
            Type type = Game.GetType(typeName);
            if (type == null) { Debug.LogWarning("[host] " + typeName + " is not in the build"); continue; }
            GameObject go = new GameObject(type.Name);
            go.transform.parent = controller.transform;
            intros.Add(go.AddComponent(type));
        }
    }

    // The object of that name; a path (Row 2/Button04) names its parents too.
    static GameObject FindObject(string name)
    {
        string[] path = name.Split('/');
        return UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => IsAt(t, path))?.gameObject;
    }

    static bool IsAt(Transform t, string[] path)
    {
        for (int i = path.Length - 1; i >= 0; i--, t = t.parent) if (t == null || t.name != path[i]) return false;
        return true;
    }

    // A widget's name, with its parents' where the name alone says little ("Label", a button's "Badge").
    static string Named(Component widget)
    {
        string name = widget.name;
        for (Transform t = widget.transform; (t.name == "Label" || t.name == "Badge") && t.parent != null; t = t.parent)
            name = t.parent.name + "/" + name;
        return name;
    }

    static void Show()
    {
        Console.WriteLine("--- screen: " + Application.loadedLevelName);
        foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            if (!string.IsNullOrEmpty(label.text)) Console.WriteLine("  [" + Named(label) + "] " + label.text);
        foreach (UIProgressBar bar in UnityEngine.Object.FindObjectsOfType<UIProgressBar>())
            Console.WriteLine("  [" + bar.name + "] " + Mathf.RoundToInt(bar.value * 100) + "%");
        foreach (UIButton button in UnityEngine.Object.FindObjectsOfType<UIButton>())
            Console.WriteLine("  (button) " + button.name);
        foreach (UIButtonMessage button in UnityEngine.Object.FindObjectsOfType<UIButtonMessage>())
            Console.WriteLine("  (button) " + button.name);
        Camera cam = Camera.main;
        if (cam != null && cam.CompareTag("MainCamera")) Console.WriteLine("  (camera) " + cam.transform.position);
        foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            if (b.GetType().Assembly == Game && b.GetType().Namespace != null && b.transform.parent != null && b.transform.parent.parent == null && b.isActiveAndEnabled)
                Console.WriteLine("  (playing) " + b.GetType().Name);
        Console.WriteLine("---");
    }

    // Runs one command; false ends the host.
    static bool Run(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "tap":
                GameObject target = words.Length > 1 ? FindObject(line.Trim().Substring(4)) : null;
                if (target == null) Console.WriteLine("[host] nothing named that on the screen");
                else UICamera.Tap(target);
                return true;
            case "type":
                // The longest name of an input field on the screen that the words begin with; the rest is the text (none: the
                // field is emptied). No field of that name: nothing is typed.
                string[] all = line.Trim().Split(' ');
                UIInput[] fields = UnityEngine.Object.FindObjectsOfType<UIInput>();
                UIInput input = null;
                int n = all.Length - 1;
                for (; n >= 1 && input == null; n--) input = fields.FirstOrDefault(f => IsAt(f.transform, string.Join(" ", all, 1, n).Split('/')));
                if (input == null) Console.WriteLine("[host] no input field named that: nothing typed");
                else { input.value = string.Join(" ", all, n + 2, all.Length - n - 2); input.Submit(); }
                return true;
            case "escape": Input.PressKey(KeyCode.Escape); return true;
            case "menu": Input.PressKey(KeyCode.Menu); return true;
            case "drag":
                float[] at = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)
                    .Select(w => float.TryParse(w, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
                if (at.Length != 4 || at.Any(float.IsNaN)) Console.WriteLine("[host] drag X1 Y1 X2 Y2");
                else Drag(new Vector3(at[0], at[1]), new Vector3(at[2], at[3]));
                return true;
            case "press":
                // press X Y SECONDS: holds the pointer at a screen point for that long, then lets go.
                string[] p = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (p.Length != 4) { Console.WriteLine("[host] press X Y SECONDS"); return true; }
                Vector3 at1 = new Vector3(float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(p[2], System.Globalization.CultureInfo.InvariantCulture));
                UICamera.hoveredObject = null;
                Input.SetPointer(at1, true);
                Wait(float.Parse(p[3], System.Globalization.CultureInfo.InvariantCulture));
                Input.SetPointer(at1, false);
                Frame();
                return true;
            case "wait": Wait(words.Length > 1 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s) ? s : 1f); return true;
            case "show": Show(); return true;
            case "quit": return false;
            default: Console.WriteLine("[host] commands: tap NAME, type NAME TEXT, escape, menu, drag X1 Y1 X2 Y2, press X Y SECONDS, wait SECONDS, show, quit"); return true;
        }
    }

    const float FRAME = 1f / 30f;

    // STANDIN_SPEED runs the frames that many times faster than real time (game time still
    // advances FRAME a frame).
    static readonly float Speed = float.TryParse(Environment.GetEnvironmentVariable("STANDIN_SPEED"),
        System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) && v > 0 ? v : 1f;

    // Presses the pointer on the world (no widget under it) at one screen point, moves it to the
    // other over a few frames, and lets go.
    static void Drag(Vector3 from, Vector3 to)
    {
        const int STEPS = 8;
        UICamera.hoveredObject = null;
        for (int i = 0; i <= STEPS; i++)
        {
            Input.SetPointer(Vector3.Lerp(from, to, (float)i / STEPS), true);
            Frame();
        }
        Input.SetPointer(to, false);
        Frame();
    }

    static void Wait(float seconds)
    {
        for (float t = 0; t < seconds; t += FRAME) Frame();
    }

    static void Frame()
    {
        EngineLoop.Frame(FRAME);
        Thread.Sleep((int)(FRAME * 1000 / Speed));
    }

    // The first scene to build: the loading scene, or the one named (ZoneWarSandbox, which no code loads).
    public static void Main(string[] args)
    {
        foreach (string name in CreatedByTheGame) EngineLoop.NotInScenes.Add(name);
        EngineLoop.SceneBuilder = BuildScene;
        Application.LoadLevel(args.Length > 0 ? args[0] : "Loading");

        BlockingCollection<string> commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!Application.quitRequested)
        {
            if (commands.TryTake(out string command))
            {
                if (!Run(command)) break;
            }
            else if (commands.IsCompleted) break;
            else Frame();
        }
    }
}
