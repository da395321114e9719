// Stand-in for the Unity engine's LayerMask (32-bit layer bit mask, convertible to and from int).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask : IEquatable<LayerMask>
    {
        private int m_Mask;

        // Unity's built-in layer names; the other slots (3, 6..31) are unnamed unless the project names them.
        private static readonly string[] LayerNames = new string[32];

        static LayerMask()
        {
            LayerNames[0] = "Default";
            LayerNames[1] = "TransparentFX";
            LayerNames[2] = "Ignore Raycast";
            LayerNames[4] = "Water";
            LayerNames[5] = "UI";
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        // Layer index for a name, or -1 if no layer has that name.
        public static int NameToLayer(string layerName)
        {
            if (layerName == null) return -1;
            for (int i = 0; i < LayerNames.Length; i++)
            {
                if (LayerNames[i] == layerName) return i;
            }
            return -1;
        }

        // Name of a layer, or "" if it is unnamed or out of range.
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= LayerNames.Length) return "";
            return LayerNames[layer] ?? "";
        }

        // Mask with the bits of the named layers set; unknown names are skipped.
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        public override bool Equals(object other) { return other is LayerMask m && Equals(m); }
        public bool Equals(LayerMask other) { return m_Mask == other.m_Mask; }
        public override int GetHashCode() { return m_Mask.GetHashCode(); }
    }
}
