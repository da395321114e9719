// Stand-in for Unity's uGUI Graphic and MaskableGraphic: colour, raycast settings and the mesh a graphic builds (kept, never drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        /// <summary>Whether raycasts (and so the pointer) can hit the graphic.</summary>
        public bool raycastTarget { get; set; } = true;

        /// <summary>(left, bottom, right, top) taken off the rect for raycasts; negative values grow it.</summary>
        public Vector4 raycastPadding { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var cr = GetComponent<CanvasRenderer>();
                return cr != null ? cr : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : new Rect();

        /// <summary>Nothing is drawn, so there is nothing to rebuild.</summary>
        public void SetVerticesDirty() { }

        /// <summary>The mesh: one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>The mesh OnPopulateMesh builds, changed by the enabled Shadow/Outline effects on the object in their order (what a canvas rebuild would make).</summary>
        internal VertexHelper PopulateMesh()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var effect in GetComponents<Shadow>())
                if (effect.IsActive()) effect.ModifyMesh(vh);
            return vh;
        }
    }

    public abstract class MaskableGraphic : Graphic { }
}
