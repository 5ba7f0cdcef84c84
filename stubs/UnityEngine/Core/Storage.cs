// Stand-in for Unity's PlayerPrefs (a file under the data folder), Resources (files under the
// game's data/Resources where they exist, texts, PNG textures and prefabs listed as their components,
// else blank placeholders under the path asked for),
// TextAsset, AssetBundle (blank placeholders, or a prefab that data/Resources ships) and Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        static string FilePath { get { return Path.Combine(Application.Home, "playerprefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) s_values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return s_values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
        static string Unescape(string s) { return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\"); }

        internal static void Reload() { s_values = null; }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
        }

        /// <summary>
        /// Each set writes the whole file at once, unlike Unity, which writes to disk only on Save
        /// or on quitting.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }
        internal TextAsset(string text, byte[] bytes) { this.text = text; this.bytes = bytes; }
        public string text { get; private set; } = "";
        public byte[] bytes { get; private set; } = new byte[0];
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        // The game's shipped resources: STANDIN_RESOURCES, else the first data/Resources found above the program.
        public static string Folder
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("STANDIN_RESOURCES");
                if (env != null) return env;
                for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                {
                    string p = Path.Combine(d.FullName, "data", "Resources");
                    if (Directory.Exists(p)) return p;
                }
                return null;
            }
        }

        internal static void Clear() { s_loaded.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (s_loaded.TryGetValue(key, out Object found) && !found.m_destroyed) return found;
            string file = FindFile(path);
            Object asset;
            // Any shipped file asked for as Object comes back as a TextAsset of its bytes,
            // whatever it holds, unlike Unity, which gives the asset's own type.
            if (file != null && (type == typeof(Object) || type == typeof(TextAsset)))
            {
                byte[] bytes = File.ReadAllBytes(file);
                asset = new TextAsset(System.Text.Encoding.UTF8.GetString(bytes), bytes);
            }
            else if (file != null && type == typeof(Texture2D))
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                asset = texture;
            }
            else if (file != null && type == typeof(GameObject))
            {
                // A prefab whose parts the code reads ships as the list of its components, one a line;
                // after a component's class come the assets its fields hold (Material=Materials/Bolt).
                GameObject prefab = (GameObject)Placeholder(type, path.Substring(path.LastIndexOf('/') + 1));
                foreach (string[] line in File.ReadAllLines(file).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length > 0))
                {
                    Component component = prefab.AddComponent(line[0]);
                    foreach (string[] pair in line.Skip(1).Select(f => f.Split('=')))
                    {
                        System.Reflection.FieldInfo field = component.GetType().GetField(pair[0]);
                        field.SetValue(component, Load(pair[1], field.FieldType));
                    }
                }
                asset = prefab;
            }
            else if (type == typeof(TextAsset)) return null;
            else asset = Placeholder(type, path.Substring(path.LastIndexOf('/') + 1));
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            s_loaded[key] = asset;
            return asset;
        }

        internal static string FindFile(string path)
        {
            string folder = Folder;
            if (folder == null) return null;
            string dir = Path.GetDirectoryName(Path.Combine(folder, path));
            string leaf = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileName(f) == leaf || Path.GetFileNameWithoutExtension(f) == leaf);
        }

        // A blank asset of the type asked for: a GameObject outside the scene (a prefab) for GameObject or Object.
        internal static Object Placeholder(Type type, string name)
        {
            if (type == typeof(Object) || type == typeof(GameObject)) return new GameObject(name, true) { m_blank = true };
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        public static void UnloadAsset(Object asset)
        {
            // Only the cache entry is dropped and the object itself stays live, unlike Unity,
            // which frees the asset's memory.
            foreach (var kv in s_loaded.Where(kv => kv.Value == (object)asset).ToArray()) s_loaded.Remove(kv.Key);
        }

        /// <summary>
        /// Nothing is unloaded, unlike Unity, which frees assets no longer referenced; the returned
        /// operation is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();

        public Object mainAsset { get { return Load(name); } }

        public Object Load(string assetName) { return Load(assetName, typeof(Object)); }

        public Object Load(string assetName, Type type)
        {
            string key = type.FullName + ":" + assetName;
            // A prefab shipped under data/Resources at the asset's path is that prefab.
            if (!m_assets.TryGetValue(key, out Object o))
                m_assets[key] = o = type == typeof(GameObject) && Resources.FindFile(assetName) != null ? Resources.Load(assetName, type) : Resources.Placeholder(type, assetName);
            return o;
        }

        public T LoadAsset<T>(string assetName) where T : Object { return (T)Load(assetName, typeof(T)); }
        public Object LoadAsset(string assetName, Type type) { return Load(assetName, type); }
        /// <summary>
        /// Any name counts as present, and Load gives a placeholder for it, where Unity answers
        /// false and null.
        /// </summary>
        public bool Contains(string assetName) { return true; }
        /// <summary>
        /// The argument is ignored and loaded objects live on, while Unity destroys them when it is
        /// true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { m_assets.Clear(); }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static int expirationDelay { get; set; }
        public static bool CleanCache() { return true; }
    }
}
