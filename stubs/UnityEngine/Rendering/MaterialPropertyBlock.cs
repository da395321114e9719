// Stand-in for the Unity engine's MaterialPropertyBlock: per-renderer property overrides that leave the shared material alone.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Clear() => values.Clear();

        public void SetColor(string name, Color value) => values[name] = value;
    }
}
