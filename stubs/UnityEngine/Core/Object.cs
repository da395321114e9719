// Stand-in for the Unity engine's Object base class: names, instance ids, destruction and the engine's null rule.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int _nextId;
        private readonly int _instanceId = --_nextId;
        private string _name;
        internal bool destroyed;
        internal bool destroyPending;

        /// <summary>A component's name is its GameObject's name, as in the engine.</summary>
        public string name
        {
            get => this is Component c && !ReferenceEquals(c._gameObject, null) ? c._gameObject.name : _name ?? "";
            set
            {
                if (this is Component c && !ReferenceEquals(c._gameObject, null)) c._gameObject.name = value;
                else _name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _instanceId;

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull && yNull) return true;
            if (xNull || yNull) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            Stubs.Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored here, so anything alive is destroyed. Unity refuses to
        /// destroy an asset with DestroyImmediate unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            Stubs.Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // The root of the hierarchy is moved even when target sits under a parent. Unity only
            // honours DontDestroyOnLoad for root GameObjects, or components on them, and gives a
            // warning otherwise.
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        internal virtual void OnDestroyInternal()
        {
            destroyed = true;
        }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Stubs.Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Stubs.Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Stubs.Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Stubs.Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Stubs.Cloner.Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Stubs.Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Stubs.Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Stubs.Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Stubs.Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Stubs.Cloner.Clone(original, parent, true, position, rotation);

        // ---- Find ----
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in Stubs.Engine.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                // Asking for Object itself yields components and scriptable objects but no
                // GameObjects here, while Unity's FindObjectsOfType(typeof(Object)) also returns
                // GameObjects.
                if (type.IsAssignableFrom(typeof(GameObject)) && type != typeof(Object)) yield return go;
                foreach (var c in go.ComponentList())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var so in Stubs.Engine.LiveScriptableObjects())
                if (type.IsInstanceOfType(so)) yield return so;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindAll(typeof(T), false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindAll(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindAll(type, false).FirstOrDefault();
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type);
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false).ToArray();
        /// <summary>
        /// sortMode is ignored in both overloads, so the order is whatever the scene walk gives. In
        /// Unity, FindObjectsSortMode.InstanceID returns the objects sorted by instance id.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);
    }

    public class ScriptableObject : Object
    {
        internal bool awoken;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Stubs.Cloner.InitSerializedFields(so);
            so.name = "";
            Stubs.Engine.RegisterScriptableObject(so);
            return so;
        }

        internal override void OnDestroyInternal()
        {
            Stubs.Messages.Send(this, "OnDisable");
            Stubs.Messages.Send(this, "OnDestroy");
            base.OnDestroyInternal();
        }
    }
}
