// Stand-in for the Unity engine's Material and Shader: named shaders and property values kept by name or id (nothing is compiled or drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!Found.TryGetValue(name, out var s) || s == null) Found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name ?? "", out var id)) Ids[name ?? ""] = id = Ids.Count + 1;
            return id;
        }

        internal static string NameOf(int id)
        {
            foreach (var kv in Ids) if (kv.Value == id) return kv.Key;
            return "#" + id;
        }

        public bool isSupported => true;
        public int maximumLOD { get; set; } = -1;
        public int renderQueue => 2000;

        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalFloat(int id, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source._props) _props[kv.Key] = kv.Value;
            _keywords.UnionWith(source._keywords);
        }

        internal Material() { }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }
        public string[] shaderKeywords
        {
            get => new List<string>(_keywords).ToArray();
            set { _keywords.Clear(); if (value != null) _keywords.UnionWith(value); }
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        private T Get<T>(string key, T fallback) => _props.TryGetValue(key, out var v) && v is T t ? t : fallback;

        public bool HasProperty(string name) => _props.ContainsKey(name);
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id));
        public void SetFloat(string name, float value) => _props[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(string name, int value) => _props[name] = (float)value;
        public void SetInt(int id, int value) => SetInt(Shader.NameOf(id), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int id) => GetInt(Shader.NameOf(id));
        public void SetColor(string name, Color value) => _props[name] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.NameOf(id), value);
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetVector(string name, Vector4 value) => _props[name] = value;
        public void SetVector(int id, Vector4 value) => SetVector(Shader.NameOf(id), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public Vector4 GetVector(int id) => GetVector(Shader.NameOf(id));
        public void SetTexture(string name, Texture value) => _props[name] = value;
        public void SetTexture(int id, Texture value) => SetTexture(Shader.NameOf(id), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int id) => GetTexture(Shader.NameOf(id));
        public void SetTextureOffset(string name, Vector2 value) => _props[name + "_ST_offset"] = value;
        public void SetTextureOffset(int id, Vector2 value) => SetTextureOffset(Shader.NameOf(id), value);
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public Vector2 GetTextureOffset(int id) => GetTextureOffset(Shader.NameOf(id));
        public void SetTextureScale(string name, Vector2 value) => _props[name + "_ST_scale"] = value;
        public void SetTextureScale(int id, Vector2 value) => SetTextureScale(Shader.NameOf(id), value);
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public Vector2 GetTextureScale(int id) => GetTextureScale(Shader.NameOf(id));
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat._props) _props[kv.Key] = kv.Value;
        }
    }
}
