// The stand-in's scene and asset registry: what the editor's build settings and asset database would hold.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Stubs
{
    public static class Scenes
    {
        /// <summary>Registers a scene's builder under its name; registration order is the build index.</summary>
        public static void Register(string name, Action builder) => SceneManager.Register(name, builder);

        /// <summary>Loads a scene at once (what the engine does for the first scene).</summary>
        public static void Load(string name)
        {
            SceneManager.LoadScene(name);
            Player.Step();
        }
    }

    public static class Assets
    {
        /// <summary>Turns a GameObject into a prefab asset: out of every scene, so nothing on it runs, while its clones are live.</summary>
        public static GameObject Prefab(GameObject go)
        {
            if (go.transform.parent != null) go.transform.SetParent(null, false);
            bool wasActive = go.activeInHierarchy;
            Engine.prefabs.Add(go);
            if (wasActive) Engine.ActiveChanged(go, false);
            return go;
        }

        /// <summary>A new prefab asset with the given name, built before anything on it can run.</summary>
        public static GameObject NewPrefab(string name) => Prefab(new GameObject(name));

        /// <summary>Registers an asset for Resources.Load under the given path (without extension).</summary>
        public static void Register(string path, Object asset) => Resources.Register(path, asset);
    }
}
