// Stand-in for the Unity engine's GameObject: components, active state, tags, layers and lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        private string _tag = "Untagged";
        internal Scene sceneRef;
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var rt = components != null && components.Contains(typeof(RectTransform));
            Transform t = rt ? new RectTransform() : new Transform();
            t.gameObject = this;
            t.name = name;
            _components.Add(t);
            sceneRef = SceneManager.GetActiveScene();
            Stubs.Engine.RegisterGameObject(this);
            if (components != null)
                foreach (var c in components)
                    if (c != typeof(Transform) && c != typeof(RectTransform)) AddComponent(c);
        }

        internal GameObject(bool raw) { }

        internal List<Component> ComponentList() => _components;

        public Transform transform => (Transform)_components[0];

        public GameObject gameObject => this;

        public Scene scene => transform.root.gameObject.sceneRef;

        /// <summary>
        /// Any layer number is stored here, unlike Unity, which only allows 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => _tag;
            // Any string is accepted as a tag here, unlike Unity, which throws a UnityException
            // for a tag that is not defined in the Tag Manager.
            set => _tag = value ?? "Untagged";
        }

        public bool CompareTag(string tag) => _tag == tag;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !_activeSelf) return false;
                var p = transform.parent;
                if (p == null) return !isAsset && !Stubs.Engine.IsPrefabRoot(this);
                return p.gameObject.activeInHierarchy;
            }
        }

        [Obsolete] public bool active { get => activeSelf; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (destroyed || _activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive) Stubs.Engine.ActiveChanged(this, nowActive);
        }

        internal void SetActiveRaw(bool value) => _activeSelf = value;

        internal void MoveToScene(Scene s)
        {
            sceneRef = s;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform))
            {
                if (transform is RectTransform r) return r;
                ReplaceTransform(new RectTransform());
                return transform;
            }
            // Only RequireComponent is honoured here, unlike Unity, which also refuses to add a
            // second component of a type marked DisallowMultipleComponent.
            foreach (var req in componentType.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Stubs.Cloner.InitSerializedFields(c);
            c.gameObject = this;
            c.name = name;
            _components.Add(c);
            Stubs.Engine.ComponentAdded(c);
            return c;
        }

        internal void AddComponentRaw(Component c)
        {
            c.gameObject = this;
            c.name = name;
            _components.Add(c);
        }

        internal void ReplaceTransform(Transform t)
        {
            var old = transform;
            t.gameObject = this;
            t.name = name;
            t.CopyFrom(old);
            _components[0] = t;
        }

        internal void RemoveComponent(Component c) => _components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) => _components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var go in Stubs.Engine.Walk(this))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            foreach (var go in Stubs.Engine.Walk(this))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                list.AddRange(go.GetComponents(type));
            }
            return list.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        // ---- static lookups ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in Stubs.Engine.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
                {
                    if (root.name != parts[0]) continue;
                    var t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Stubs.Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined gives null here (and an empty array for
        /// FindGameObjectsWithTag), unlike Unity, which throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Stubs.Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.CompareTag(tag));

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Stubs.Engine.SceneObjects().Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray();

        internal override void OnDestroyInternal()
        {
            base.OnDestroyInternal();
        }
    }
}
