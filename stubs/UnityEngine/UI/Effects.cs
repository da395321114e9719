// Stand-in for Unity's uGUI Shadow and Outline: the effect values, and the copies of the graphic's mesh they add (one offset copy for a shadow, four for an outline).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);

        /// <summary>Whether the copies take the graphic's alpha times the effect colour's.</summary>
        public bool useGraphicAlpha { get; set; } = true;

        internal virtual void ModifyMesh(VertexHelper vh) => AddCopy(vh, vh.currentVertCount, effectDistance);

        /// <summary>Appends a copy of the first count vertices and their triangles, moved by offset and in the effect colour.</summary>
        internal void AddCopy(VertexHelper vh, int count, Vector2 offset)
        {
            int start = vh.currentVertCount, triangles = vh.indices.Count;
            for (int i = 0; i < count; i++)
            {
                Color32 c = effectColor;
                if (useGraphicAlpha) c.a = (byte)(c.a * vh.colors[i].a / 255);
                vh.AddVert(vh.positions[i] + (Vector3)offset, c, vh.uvs[i]);
            }
            for (int i = 0; i < triangles; i++)
                if (vh.indices[i] < count) vh.indices.Add(vh.indices[i] + start);
        }
    }

    public class Outline : Shadow
    {
        internal override void ModifyMesh(VertexHelper vh)
        {
            int count = vh.currentVertCount;
            float x = effectDistance.x, y = effectDistance.y;
            AddCopy(vh, count, new Vector2(x, y));
            AddCopy(vh, count, new Vector2(x, -y));
            AddCopy(vh, count, new Vector2(-x, y));
            AddCopy(vh, count, new Vector2(-x, -y));
        }
    }
}
