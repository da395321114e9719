// Stand-in for Unity's uGUI VertexHelper: the vertices and triangles a Graphic builds in OnPopulateMesh (kept, never drawn).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        internal readonly List<Vector3> positions = new List<Vector3>();
        internal readonly List<Color32> colors = new List<Color32>();
        internal readonly List<Vector4> uvs = new List<Vector4>();
        internal readonly List<int> indices = new List<int>();

        public int currentVertCount => positions.Count;

        public void Clear()
        {
            positions.Clear();
            colors.Clear();
            uvs.Clear();
            indices.Clear();
        }

        /// <summary>
        /// Each vertex keeps only a position, a color and one UV set; Unity's VertexHelper also
        /// stores further UV channels, a normal and a tangent.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            positions.Add(position);
            colors.Add(color);
            uvs.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }
    }
}
