// Stand-in for the Unity engine's SceneManager: scenes are built by builders registered under their names (the engine's scene assets are not written).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;

        public string name => SceneManager.NameOf(handle);
        public int buildIndex => SceneManager.IndexOf(name);
        /// <summary>
        /// The path is always built from the name under Assets/Scenes/, while Unity reports where
        /// the scene asset really lies.
        /// </summary>
        public string path => "Assets/Scenes/" + name + ".unity";
        public bool isLoaded => handle != 0 && SceneManager.IsLoaded(handle);
        public bool IsValid() => handle != 0;
        public int rootCount => GetRootGameObjects().Length;
        public int handleId => handle;

        public GameObject[] GetRootGameObjects()
        {
            var h = handle;
            return Stubs.Engine.SceneObjects().Where(g => g.transform.parent == null && g.sceneRef.handle == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        private static readonly List<string> BuildList = new List<string>();
        private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        private static readonly HashSet<int> Loaded = new HashSet<int>();
        private static int _nextHandle = 1;
        private static Scene _active;
        private static Scene _dontDestroy;
        private static readonly List<(string name, AsyncOperation op)> Pending = new List<(string, AsyncOperation)>();
        private static bool _initializersRun;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Stubs.Engine.FrameStartHooks += ProcessPending;
            Stubs.Engine.ResetHooks += ResetState;
            ResetState();
        }

        private static void ResetState()
        {
            Names.Clear();
            Loaded.Clear();
            Pending.Clear();
            _initializersRun = false;
            _active = NewScene("Untitled");
            Loaded.Add(_active.handle);
            _dontDestroy = NewScene("DontDestroyOnLoad");
        }

        private static Scene NewScene(string name)
        {
            var s = new Scene { handle = _nextHandle++ };
            Names[s.handle] = name;
            return s;
        }

        internal static Scene DontDestroyScene => _dontDestroy;
        internal static string NameOf(int handle) => Names.TryGetValue(handle, out var n) ? n : "";
        internal static int IndexOf(string name) => BuildList.IndexOf(name);
        internal static bool IsLoaded(int handle) => Loaded.Contains(handle) || handle == _dontDestroy.handle;

        /// <summary>Registers the builder of a scene, in build order (the host and the tests call this).</summary>
        internal static void Register(string name, Action builder)
        {
            if (!BuildList.Contains(name)) BuildList.Add(name);
            Builders[name] = builder;
        }

        public static int sceneCount => Loaded.Count;
        public static int sceneCountInBuildSettings => BuildList.Count;

        public static Scene GetActiveScene() => _active;

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = _active;
            _active = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var h in Loaded)
                if (Names[h] == name) return new Scene { handle = h };
            return default;
        }

        public static Scene GetSceneAt(int index) => new Scene { handle = Loaded.ElementAt(index) };

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameAt(sceneBuildIndex));

        /// <summary>
        /// The mode is ignored, so an Additive load still destroys the current scene's roots and
        /// replaces the scene, unlike Unity, which keeps loaded scenes when one is added.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Pending.Add((sceneName, null));

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameAt(sceneBuildIndex));

        /// <summary>
        /// Here too the mode is ignored, so every load acts as Single.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Pending.Add((sceneName, op));
            return op;
        }

        /// <summary>
        /// An index outside the build list gives a made-up name that loads an empty scene, while
        /// Unity reports an error and loads nothing.
        /// </summary>
        private static string NameAt(int index) => index >= 0 && index < BuildList.Count ? BuildList[index] : "Scene" + index;

        /// <summary>Runs at the start of each frame: a pending load advances (async ones over a few frames, held at 0.9 while activation is not allowed), then loads.</summary>
        private static void ProcessPending()
        {
            if (Pending.Count == 0) return;
            var (name, op) = Pending[0];
            if (op != null)
            {
                if (op.progress < 0.9f)
                {
                    op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
                    return;
                }
                if (!op.allowSceneActivation) return;
            }
            Pending.RemoveAt(0);
            Load(name);
            op?.Complete();
        }

        private static void Load(string name)
        {
            RunInitializers(RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.SubsystemRegistration,
                RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSceneLoad);
            var old = _active;
            foreach (var go in Stubs.Engine.SceneObjects().Where(g => g.transform.parent == null && g.sceneRef.handle != _dontDestroy.handle).ToArray())
                Stubs.Engine.DestroyNow(go);
            Loaded.Remove(old.handle);
            sceneUnloaded?.Invoke(old);
            _active = NewScene(name);
            Loaded.Add(_active.handle);
            Time._timeSinceLevelLoadStart = Time._time;
            if (Builders.TryGetValue(name, out var builder)) builder();
            else Debug.Log("Scene '" + name + "' has no builder: an empty scene is loaded.");
            activeSceneChanged?.Invoke(old, _active);
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
            if (!_initializersRun)
            {
                RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
                _initializersRun = true;
            }
        }

        /// <summary>Calls the game's [RuntimeInitializeOnLoadMethod] methods of the given kinds, once after each reset.</summary>
        private static void RunInitializers(params RuntimeInitializeLoadType[] kinds)
        {
            if (_initializersRun) return;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only the assembly named Assembly-CSharp is searched, whereas Unity also calls
                // such methods in the game's other assemblies.
                if (asm.GetName().Name != "Assembly-CSharp") continue;
                foreach (var t in asm.GetTypes())
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a == null || Array.IndexOf(kinds, a.loadType) < 0 || m.GetParameters().Length > 0) continue;
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
            }
        }
    }
}
