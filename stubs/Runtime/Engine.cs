// Stand-in for the Unity engine's runtime core: the object registry, lifecycle messages, destruction and the player loop phases.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Stubs
{
    /// <summary>
    /// Keeps the registry of live game objects, scripts, scriptable objects and coroutines, and
    /// sends their lifecycle messages (found by reflection) as objects are added, activated,
    /// enabled and destroyed. Each loop phase runs in a set order: FixedStep runs FixedUpdate, then
    /// hooks, then fixed-phase coroutines; Update runs Update, then invokes, then update-phase
    /// coroutines, then hooks; LateUpdate runs LateUpdate, then hooks, then OnGUI, then
    /// end-of-frame coroutines. Destroy requests wait in a pending list until FlushDestroy carries
    /// out those that are due. Clear destroys everything and then calls the reset hooks.
    /// </summary>
    public enum Phase { Fixed, Update, EndOfFrame }

    internal sealed class Invocation
    {
        public readonly string method;
        public float at;
        public readonly float repeat;
        public Invocation(string method, float at, float repeat) { this.method = method; this.at = at; this.repeat = repeat; }
    }

    /// <summary>Finds and calls the engine's message methods by name, private ones too.</summary>
    public static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (Cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
            {
                var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition).ToArray();
                m = candidates.FirstOrDefault(x => x.GetParameters().Length == 0) ?? candidates.FirstOrDefault();
            }
            Cache[(type, name)] = m;
            return m;
        }

        public static bool Has(object target, string name) => Find(target.GetType(), name) != null;

        /// <summary>Calls the method and returns its result; exceptions are logged as the engine does.</summary>
        public static object Call(object target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        public static void Send(object target, string name, object arg = null)
        {
            var r = Call(target, name, arg);
            if (r is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
        }

        /// <summary>Sends a message to every active MonoBehaviour on the object.</summary>
        public static void SendToObject(GameObject go, string name, object arg = null)
        {
            if (go == null) return;
            foreach (var c in go.ComponentList().ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && Find(mb.GetType(), name) != null) Send(mb, name, arg);
        }
    }

    /// <summary>The engine's object registry and lifecycle.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> PendingDestroy = new List<(Object, float)>();
        internal static readonly HashSet<GameObject> prefabs = new HashSet<GameObject>();

        /// <summary>Hooks other stand-ins add to the loop (physics, tweens, UI, web requests).</summary>
        public static event Action FixedStepHooks;
        public static event Action UpdateHooks;
        public static event Action LateUpdateHooks;
        public static event Action FrameStartHooks;
        public static event Action ResetHooks;

        internal static void RegisterGameObject(GameObject go) => objects.Add(go);

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            scriptables.Add(so);
            if (!so.awoken)
            {
                so.awoken = true;
                Messages.Send(so, "Awake");
                Messages.Send(so, "OnEnable");
            }
        }

        internal static IEnumerable<ScriptableObject> LiveScriptableObjects() => scriptables.Where(s => !s.destroyed).ToArray();

        /// <summary>Loaded scene objects (not prefabs, not destroyed), in creation order.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed) continue;
                var root = go.transform.root.gameObject;
                if (root.isAsset || prefabs.Contains(root)) continue;
                yield return go;
            }
        }

        internal static bool IsPrefabRoot(GameObject go) => prefabs.Contains(go);

        /// <summary>The object and its descendants, parents first.</summary>
        internal static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.m_Children.ToArray())
                foreach (var g in Walk(c.gameObject))
                    yield return g;
        }

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (var g in SceneObjects())
            {
                if (g.transform.parent != null) continue;
                if (g == go) return i;
                i++;
            }
            return 0;
        }

        // ---- lifecycle ----
        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (mb.gameObject.activeInHierarchy) AwakeAndEnable(mb);
            }
            else if (c is Behaviour b) ComponentHooks.Added?.Invoke(b);
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Messages.Send(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var g in Walk(go).ToArray())
            {
                if (g.destroyed || (g != go && !g.activeSelf)) continue;
                foreach (var c in g.ComponentList().ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        if (nowActive)
                        {
                            if (g.activeInHierarchy) AwakeAndEnable(mb);
                        }
                        else
                        {
                            Disable(mb);
                            mb.StopAllCoroutines();
                        }
                    }
                    else if (c is Behaviour b) ComponentHooks.ActiveChanged?.Invoke(b, nowActive);
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool value)
        {
            if (!mb.gameObject.activeInHierarchy) return;
            if (value) AwakeAndEnable(mb);
            else Disable(mb);
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj.destroyPending && t <= 0) return;
            if (t <= 0) obj.destroyPending = true;
            PendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.OnDestroyInternal();
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            Teardown(c);
            c.gameObject?.RemoveComponent(c);
        }

        /// <summary>A script is disabled (again, if another's OnDisable enabled it), stopped and sent OnDestroy; then the component is gone.</summary>
        private static void Teardown(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                mb.StopAllCoroutines();
                if (mb.awoken) Messages.Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.OnDestroyInternal();
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = Walk(go).ToArray();
            foreach (var g in all)
                if (g.activeInHierarchy)
                    foreach (var c in g.ComponentList().OfType<MonoBehaviour>().ToArray())
                    {
                        Disable(c);
                        c.StopAllCoroutines();
                    }
            foreach (var g in all)
                foreach (var c in g.ComponentList().ToArray())
                    Teardown(c);
            var t = go.transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            foreach (var g in all)
            {
                g.OnDestroyInternal();
                objects.Remove(g);
            }
            prefabs.Remove(go);
        }

        internal static void FlushDestroy(bool all = false)
        {
            var now = Time.time;
            var due = PendingDestroy.Where(p => all || p.at <= now).ToArray();
            foreach (var p in due) PendingDestroy.Remove(p);
            foreach (var p in due) DestroyNow(p.obj);
        }

        // ---- loop phases ----
        internal static void RunStarts()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Messages.Send(mb, "Start");
            }
        }

        /// <summary>Scripts run in their DefaultExecutionOrder (0 without one), then in creation order.</summary>
        private static int ExecutionOrder(MonoBehaviour mb)
        {
            var type = mb.GetType();
            if (!Orders.TryGetValue(type, out var order))
                Orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        private static readonly Dictionary<Type, int> Orders = new Dictionary<Type, int>();

        private static void CallAll(string name)
        {
            foreach (var mb in behaviours.OrderBy(ExecutionOrder).ToArray())
            {
                if (!mb.started || !mb.isActiveAndEnabled) continue;
                if (Messages.Find(mb.GetType(), name) == null) continue;
                Messages.Call(mb, name);
            }
        }

        internal static void ResumeCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.finished) { coroutines.Remove(co); continue; }
                if (co.owner.destroyed) { co.Stop(); coroutines.Remove(co); continue; }
                if (co.WaitPhase != phase || !co.Ready()) continue;
                co.Advance();
                if (co.finished) coroutines.Remove(co);
            }
        }

        private static void RunInvokes()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.invokes.Count == 0 || !mb.gameObject.activeInHierarchy) continue;
                foreach (var inv in mb.invokes.ToArray())
                {
                    if (Time.time < inv.at || !mb.invokes.Contains(inv)) continue;
                    if (inv.repeat > 0) inv.at += inv.repeat;
                    else mb.invokes.Remove(inv);
                    Messages.Send(mb, inv.method);
                }
            }
        }

        internal static void FixedStep()
        {
            CallAll("FixedUpdate");
            FixedStepHooks?.Invoke();
            ResumeCoroutines(Phase.Fixed);
        }

        internal static void FrameStart() => FrameStartHooks?.Invoke();

        internal static void Update()
        {
            CallAll("Update");
            RunInvokes();
            ResumeCoroutines(Phase.Update);
            UpdateHooks?.Invoke();
        }

        internal static void LateUpdate()
        {
            CallAll("LateUpdate");
            LateUpdateHooks?.Invoke();
            // OnGUI is called once a frame here with no GUI event, unlike Unity, which calls OnGUI
            // several times a frame, at least once for layout and once for repaint.
            CallAll("OnGUI");
            ResumeCoroutines(Phase.EndOfFrame);
        }

        internal static void SendAll(string name, object arg = null)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed && Messages.Find(mb.GetType(), name) != null) Messages.Send(mb, name, arg);
        }

        /// <summary>Destroys every object, prefab and asset, and forgets them.</summary>
        internal static void Clear()
        {
            PendingDestroy.Clear();
            // An OnDestroy may create objects (a singleton asked for again): those go too.
            for (int pass = 0; pass < 4 && objects.Any(g => !g.destroyed); pass++)
                foreach (var go in objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            foreach (var so in scriptables.ToArray()) if (!so.destroyed) DestroyNow(so);
            objects.Clear();
            behaviours.Clear();
            scriptables.Clear();
            coroutines.Clear();
            prefabs.Clear();
            ResetHooks?.Invoke();
        }
    }

    /// <summary>Lets the other stand-ins (physics, UI, audio) follow their components' lifecycle.</summary>
    public static class ComponentHooks
    {
        public static Action<Behaviour> Added;
        public static Action<Behaviour, bool> ActiveChanged;
    }
}
