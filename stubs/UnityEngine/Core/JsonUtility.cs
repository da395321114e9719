// Stand-in for the Unity engine's JsonUtility: the engine's serialization rules (public and [SerializeField] fields of [Serializable] types, no properties, no dictionaries) on top of Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                var types = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) types.Insert(0, t);
                foreach (var t in types)
                {
                    if (t.Assembly == typeof(JsonUtility).Assembly && !t.IsValueType && t != objectType) continue;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly && !t.IsValueType) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        // Fields whose type is an engine Object are left out of the JSON entirely,
                        // whereas Unity's JsonUtility writes such a reference as its instance id.
                        if (!Stubs.Cloner.IsSerializableType(f.FieldType) || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                // Like the engine, a type without a parameterless constructor is still created (its constructor not run).
                if (c.DefaultCreator == null && !objectType.IsAbstract)
                    c.DefaultCreator = Stubs.Cloner.HasDefaultConstructor(objectType)
                        ? () => Activator.CreateInstance(objectType, true)
                        : () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                return c;
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Error = (s, e) => { if (e.CurrentObject != null && e.ErrorContext.Member != null) e.ErrorContext.Handled = true; }
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try { return JsonConvert.DeserializeObject(json, type, Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }
    }
}
