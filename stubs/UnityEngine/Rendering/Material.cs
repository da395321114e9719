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
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        private T Get<T>(string name, T fallback) => values.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public float GetFloat(string name) => Get(name, 0f);

        public void SetVector(string name, Vector4 value) => values[name] = value;

        public Vector4 GetVector(string name) => Get(name, Vector4.zero);

        public void SetTextureOffset(int nameID, Vector2 value) => values[Shader.NameOf(nameID) + "_ST_offset"] = value;
    }
}
