// Stand-in for the Unity engine's Material and Shader: property values kept by name (a shader property id stands for its name); nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly List<string> Names = new List<string>();

        /// <summary>A number for the property name, the same for the same name.</summary>
        public static int PropertyToID(string name)
        {
            name ??= "";
            if (!Names.Contains(name)) Names.Add(name);
            return Names.IndexOf(name) + 1;
        }

        internal static string NameOf(int id) => id > 0 && id <= Names.Count ? Names[id - 1] : "#" + id;

        /// <summary>
        /// Unity returns null when no shader has the given name, but this stub always makes a new
        /// Shader with that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        private T Get<T>(string name, T fallback) => values.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public float GetFloat(string name) => Get(name, 0f);

        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));

        public void SetFloat(string name, float value) => values[name] = value;

        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);

        public void SetColor(string name, Color value) => values[name] = value;

        public void SetColor(int id, Color value) => SetColor(Shader.NameOf(id), value);

        public Color GetColor(string name) => Get(name, Color.white);

        public Color GetColor(int id) => GetColor(Shader.NameOf(id));

        public void SetVector(string name, Vector4 value) => values[name] = value;

        public Vector4 GetVector(string name) => Get(name, Vector4.zero);

        public void SetTextureOffset(int nameID, Vector2 value) => values[Shader.NameOf(nameID) + "_ST_offset"] = value;

        public Vector2 GetTextureOffset(int nameID) => Get(Shader.NameOf(nameID) + "_ST_offset", Vector2.zero);
    }
}
