// Stand-in for Unity's uGUI mesh effects (BaseMeshEffect, Shadow, Outline, PositionAsUV1) and masks (Mask, RectMask2D): settings kept; the effects copy vertices like the engine, masks do not clip.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        private Graphic m_Graphic;

        protected Graphic graphic => m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>());

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        protected Shadow() { }

        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; graphic?.SetVerticesDirty(); } }

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set
            {
                const float max = 600f;
                m_EffectDistance = new Vector2(Mathf.Clamp(value.x, -max, max), Mathf.Clamp(value.y, -max, max));
                graphic?.SetVerticesDirty();
            }
        }

        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set { m_UseGraphicAlpha = value; graphic?.SetVerticesDirty(); } }

        /// <summary>Adds a copy of the vertices in the range, moved by (x, y) and tinted with the effect colour.</summary>
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var v = verts[i];
                verts.Add(v);
                v.position = v.position + new Vector3(x, y, 0);
                var c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var stream = new List<UIVertex>();
            vh.GetUIVertexStream(stream);
            ApplyShadow(stream, effectColor, 0, stream.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(stream);
        }
    }

    public class Outline : Shadow
    {
        protected Outline() { }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var stream = new List<UIVertex>();
            vh.GetUIVertexStream(stream);
            int n = stream.Count;
            float x = effectDistance.x, y = effectDistance.y;
            foreach (var (dx, dy) in new[] { (x, y), (x, -y), (-x, y), (-x, -y) })
            {
                int start = stream.Count - n;
                ApplyShadow(stream, effectColor, start, stream.Count, dx, dy);
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(stream);
        }
    }

    public class PositionAsUV1 : BaseMeshEffect
    {
        protected PositionAsUV1() { }

        public override void ModifyMesh(VertexHelper vh)
        {
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                v.uv1 = new Vector2(v.position.x, v.position.y);
                vh.SetUIVertex(v, i);
            }
        }
    }

    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public class Mask : UIBehaviour, ICanvasRaycastFilter
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        protected Mask() { }

        public RectTransform rectTransform => (RectTransform)transform;
        public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; }
        public Graphic graphic => GetComponent<Graphic>();

        public virtual bool MaskEnabled() => IsActive() && graphic != null;

        /// <summary>Outside the mask's rect the children below it take no pointer.</summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);

        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    [DisallowMultipleComponent]
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        [SerializeField] private Vector4 m_Padding;
        [SerializeField] private Vector2Int m_Softness;

        protected RectMask2D() { }

        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
        public Vector2Int softness { get => m_Softness; set => m_Softness = value; }
        public RectTransform rectTransform => (RectTransform)transform;
        public Rect canvasRect => rectTransform.rect;

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera, m_Padding);

        public void PerformClipping() { }
        public void AddClippable(IClippable clippable) { }
        public void RemoveClippable(IClippable clippable) { }
    }

    public interface IClippable
    {
        GameObject gameObject { get; }
        void RecalculateClipping();
        RectTransform rectTransform { get; }
        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
    }
}
