// Stand-in for the Unity engine's Instantiate: deep-clones a GameObject hierarchy, copying serialized fields and pointing references inside the clone at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Stubs
{
    internal static class Cloner
    {
        private static readonly Assembly StubAssembly = typeof(Cloner).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go, parent, worldStays, pos, rot, out _);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, worldStays, pos, rot, out var map);
                    return map[c];
                default:
                    return CloneAsset(original);
            }
        }

        private static Object CloneAsset(Object original)
        {
            var type = original.GetType();
            var copy = (Object)Activator.CreateInstance(type, true);
            var map = new Dictionary<Object, Object> { { original, copy } };
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) Engine.RegisterScriptableObject(so);
            return copy;
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot,
            out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var pairs = new List<(GameObject src, GameObject dst)>();
            foreach (var src in Engine.Walk(source))
            {
                var dst = new GameObject(true) { name = src.name, layer = src.layer, tag = src.tag };
                dst.SetActiveRaw(src.activeSelf);
                map[src] = dst;
                foreach (var c in src.ComponentList())
                {
                    if (c.destroyed) continue;
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    dst.AddComponentRaw(cc);
                    map[c] = cc;
                }
                pairs.Add((src, dst));
            }

            foreach (var (src, dst) in pairs)
            {
                var st = src.transform;
                var dt = dst.transform;
                dt.m_LocalPosition = st.m_LocalPosition;
                dt.m_LocalRotation = st.m_LocalRotation;
                dt.m_LocalScale = st.m_LocalScale;
                if (src != source) dt.m_Parent = (Transform)map[st.m_Parent];
                foreach (var child in st.m_Children) dt.m_Children.Add((Transform)map[child]);
            }

            foreach (var (src, dst) in pairs)
            {
                var srcComps = src.ComponentList().Where(c => !c.destroyed).ToList();
                for (int i = 0; i < srcComps.Count; i++)
                {
                    var s = srcComps[i];
                    var d = (Component)map[s];
                    CopyFields(s, d, map);
                    if (s is Behaviour sb) ((Behaviour)d).SetEnabledRaw(sb.enabled);
                }
            }

            var root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            foreach (var (_, dst) in pairs)
            {
                Engine.RegisterGameObject(dst);
                foreach (var c in dst.ComponentList())
                    if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
            }

            var rt = root.transform;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
            }
            root.MoveToScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            if (pos.HasValue)
            {
                rt.rotation = rot ?? Quaternion.identity;
                rt.position = pos.Value;
            }
            else if (worldStays && parent != null)
            {
                rt.rotation = source.transform.rotation;
                rt.position = source.transform.position;
            }

            if (root.activeInHierarchy) Engine.ActiveChanged(root, true);
            return root;
        }

        /// <summary>
        /// As the engine's serializer does for a new component or asset: null serialized fields of the game's
        /// types get empty values (strings "", arrays and lists empty, [Serializable] classes a new instance).
        /// </summary>
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            if (target == null || depth > 7 || target.GetType().Assembly == StubAssembly) return;
            foreach (var f in Fields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                var t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || t.IsAbstract) continue;
                else if (HasDefaultConstructor(t))
                {
                    value = Activator.CreateInstance(t, true);
                    if (!(value is IList) && !(value is UnityEventBase)) InitSerializedFields(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        internal static bool HasDefaultConstructor(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        private static FieldInfo[] Fields(Type type)
        {
            if (FieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
                    t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject))
                    continue;
                // The engine's own components copy all their state; the game's only what the engine serializes.
                bool stub = t.Assembly == StubAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !stub) continue;
                    if (stub || IsSerialized(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            FieldCache[type] = fields;
            return fields;
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !typeof(UnityEventBase).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
            return t.IsSerializable || typeof(UnityEventBase).IsAssignableFrom(t);
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null stays null in the clone here, whereas Unity's deserialization gives a null
            // string field "" and a null [Serializable] class field a new empty instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            // Structs are copied as they stand, so an Object reference inside a struct still
            // points into the original hierarchy; Unity remaps such references to the clone as it
            // does for plain fields.
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (depth > 10) return null;
            // Events come back as new, empty instances, so persistent listeners set up on the
            // original are dropped, whereas Unity copies them and points their targets at the
            // clone.
            if (v is UnityEventBase)
            {
                var et = t;
                while (!HasDefaultConstructor(et)) et = et.BaseType;
                return Activator.CreateInstance(et, true);
            }
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (t.IsSerializable && !(v is Delegate) && HasDefaultConstructor(t))
            {
                var copy = Activator.CreateInstance(t, true);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }
    }
}
