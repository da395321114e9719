// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: lookups, enabled state, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject
        {
            get => _gameObject;
            internal set => _gameObject = value;
        }

        public Transform transform => _gameObject?.transform;

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => _gameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => _gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => _gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => _gameObject.GetComponentsInChildren(includeInactive, result);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => _gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => _gameObject.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) Stubs.Engine.EnabledChanged(mb, value);
                else OnEnabledChanged(value);
            }
        }

        internal void SetEnabledRaw(bool value) => _enabled = value;

        internal virtual void OnEnabledChanged(bool value) { }

        public bool isActiveAndEnabled => _enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Stubs.Invocation> invokes = new List<Stubs.Invocation>();

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var r = Stubs.Messages.Call(this, methodName, value) as IEnumerator;
            if (r == null) return null;
            var co = StartCoroutine(r);
            if (co != null) co.methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
                if (co.routine == routine) StopCoroutine(co);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in coroutines.ToArray())
                if (co.methodName == methodName) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) co.Stop();
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => invokes.Add(new Stubs.Invocation(methodName, Time.time + time, -1));

        /// <summary>
        /// Any repeat rate is accepted here, unlike Unity, which throws a UnityException when the
        /// repeat rate is not larger than 0.00001.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            invokes.Add(new Stubs.Invocation(methodName, Time.time + time, repeatRate));

        public void CancelInvoke() => invokes.Clear();

        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);

        public bool IsInvoking() => invokes.Count > 0;

        public bool IsInvoking(string methodName) => invokes.Exists(i => i.method == methodName);
    }
}
