// Stand-in for the Unity engine's Resources: assets registered by the host or a test, and files under the game's Resources/ folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text => System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');
        public byte[] bytes => _bytes;
        public long dataSize => _bytes.Length;
        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<(string, Type), Object> Loaded = new Dictionary<(string, Type), Object>();
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".md" };

        /// <summary>Loaders for file kinds that other stand-ins read (for example .uxml views): extension, asset type, reader.</summary>
        public static readonly List<(string ext, Type type, Func<string, Type, Object> load)> FileLoaders =
            new List<(string, Type, Func<string, Type, Object>)>();

        static Resources()
        {
            Stubs.Engine.ResetHooks += () => { Registered.Clear(); Loaded.Clear(); };
        }

        internal static void Register(string path, Object asset) => Registered[path] = asset;

        private static string _foldersRoot;
        private static List<string> _folders;

        /// <summary>Every folder named Resources under the game's root, looked up once per root.</summary>
        internal static IEnumerable<string> Folders()
        {
            var root = Application.dataPath;
            if (_folders != null && _foldersRoot == root) return _folders;
            _foldersRoot = root;
            _folders = new List<string>();
            if (!Directory.Exists(root)) return _folders;
            var stack = new Stack<string>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var dir = stack.Pop();
                foreach (var sub in Directory.GetDirectories(dir))
                {
                    var n = Path.GetFileName(sub);
                    if (n == "bin" || n == "obj" || n.StartsWith(".") || n == "tests" || n == "stubs") continue;
                    if (n == "Resources") _folders.Add(sub);
                    stack.Push(sub);
                }
            }
            return _folders;
        }

        private static string FindFile(string path, IEnumerable<string> extensions)
        {
            foreach (var folder in Folders())
            foreach (var ext in extensions)
            {
                var f = Path.Combine(folder, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (Registered.TryGetValue(path, out var reg) && Object.IsAlive(reg))
            {
                if (type.IsInstanceOfType(reg)) return reg;
                if (reg is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                return null;
            }
            if (Loaded.TryGetValue((path, type), out var cached) && Object.IsAlive(cached)) return cached;
            var asset = LoadFile(path, type);
            if (asset != null)
            {
                asset.name = Path.GetFileName(path);
                Loaded[(path, type)] = asset;
            }
            return asset;
        }

        private static Object LoadFile(string path, Type type)
        {
            foreach (var (ext, t, load) in FileLoaders)
            {
                if (!type.IsAssignableFrom(t) && !t.IsAssignableFrom(type)) continue;
                var f = FindFile(path, new[] { ext });
                if (f != null) return load(f, type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
            {
                var f = FindFile(path, new[] { ".json", ".asset" });
                if (f == null) return null;
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(f), so);
                return so;
            }
            if (type == typeof(Texture2D) || type == typeof(Sprite) || type == typeof(Texture) || type == typeof(Object))
            {
                var f = FindFile(path, new[] { ".png", ".jpg", ".jpeg" });
                if (f != null)
                {
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(File.ReadAllBytes(f));
                    // Any image that is found becomes a Sprite covering the whole texture with a
                    // centred pivot. In Unity, what a path yields depends on the file's import
                    // settings.
                    if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    return tex;
                }
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var f = FindFile(path, TextExtensions);
                if (f != null) return new TextAsset(File.ReadAllBytes(f));
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type type)
        {
            var result = new List<Object>();
            var prefix = string.IsNullOrEmpty(path) ? "" : path.TrimEnd('/') + "/";
            foreach (var kv in Registered)
                if (kv.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && type.IsInstanceOfType(kv.Value)) result.Add(kv.Value);
            foreach (var folder in Folders())
            {
                var dir = Path.Combine(folder, path ?? "");
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.GetFiles(dir))
                {
                    var rel = prefix + Path.GetFileNameWithoutExtension(f);
                    var asset = Load(rel, type);
                    if (asset != null && !result.Contains(asset)) result.Add(asset);
                }
            }
            return result.ToArray();
        }

        private static readonly Dictionary<string, Object> Builtin = new Dictionary<string, Object>();

        /// <summary>The engine's built-in assets by file name (such as the font "LegacyRuntime.ttf"): one blank asset a name.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Any name yields a new blank asset of T. Unity returns the engine's real built-in
            // asset, and gives null with an error for a name it does not have.
            if (!Builtin.TryGetValue(path, out var asset) || !Object.IsAlive(asset) || !(asset is T))
            {
                asset = (T)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileNameWithoutExtension(path);
                Builtin[path] = asset;
            }
            return (T)asset;
        }

        /// <summary>
        /// Frees nothing and hands back an operation that is already complete. Unity unloads
        /// unreferenced assets over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        /// <summary>
        /// Only drops this asset's cached entries, so a later Load of its path reads the file
        /// again. Unity frees the asset's memory instead.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var key in Loaded.Where(kv => kv.Value == assetToUnload).Select(kv => kv.Key).ToArray()) Loaded.Remove(key);
        }
    }
}
