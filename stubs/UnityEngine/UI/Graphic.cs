// Stand-in for Unity's uGUI Graphic and MaskableGraphic: colour, raycast target, canvas lookup and the mesh hook; nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer)), DisallowMultipleComponent]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;
        protected static Material s_WhiteTexture;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Vector4 m_RaycastPadding;
        [NonSerialized] private bool m_VertsDirty, m_MaterialDirty, m_LayoutDirty;

        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public Vector4 raycastPadding
        {
            get => m_RaycastPadding;
            set => m_RaycastPadding = value;
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Material materialForRendering => material;

        public virtual Texture mainTexture => Texture2D.whiteTexture;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest enabled Canvas up the hierarchy.</summary>
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    foreach (var c in t.gameObject.GetComponents<Canvas>())
                        if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var cr = GetComponent<CanvasRenderer>();
                return cr != null ? cr : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>Draw order among the graphics of its canvas (hierarchy order, parents first); -1 when not under an active canvas.</summary>
        public int depth
        {
            get
            {
                var c = canvas;
                if (c == null || !isActiveAndEnabled) return -1;
                int i = 0;
                foreach (var go in Stubs.Engine.Walk(c.gameObject))
                {
                    if (go == gameObject) return i;
                    if (go.activeInHierarchy && go.GetComponent<Graphic>() != null) i++;
                }
                return -1;
            }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty() => m_LayoutDirty = true;
        public virtual void SetVerticesDirty() => m_VertsDirty = true;
        public virtual void SetMaterialDirty() => m_MaterialDirty = true;

        public virtual void Rebuild(CanvasUpdate update)
        {
            m_VertsDirty = m_MaterialDirty = false;
        }

        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        /// <summary>Fills a fresh VertexHelper through OnPopulateMesh and the mesh modifiers on the object (what a canvas rebuild would do).</summary>
        internal VertexHelper PopulateMesh()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var m in GetComponents<IMeshModifier>())
                if (!(m is Behaviour b) || b.enabled) m.ModifyMesh(vh);
            m_VertsDirty = false;
            return vh;
        }

        /// <summary>The default mesh: one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        protected virtual void UpdateGeometry() { }
        protected virtual void UpdateMaterial() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }


        protected override void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy) SetVerticesDirty();
        }

        public virtual void SetNativeSize() { }

        /// <summary>False when a CanvasGroup on the way up (until one that ignores its parents) blocks raycasts, or another raycast filter says no.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool groupsDone = false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var c in t.gameObject.GetComponents<Component>())
                {
                    if (c is Canvas cv && cv.overrideSorting) stop = true;
                    if (!(c is ICanvasRaycastFilter filter)) continue;
                    if (c is Behaviour b && !b.enabled) continue;
                    if (c is CanvasGroup g)
                    {
                        if (groupsDone) continue;
                        if (g.ignoreParentGroups) groupsDone = true;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stop) break;
            }
            return true;
        }

        public Vector2 PixelAdjustPoint(Vector2 point) => point;

        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : new Rect();

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        /// <summary>Applied at once to the CanvasRenderer colour (no fade over time).</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            var cur = canvasRenderer.GetColor();
            if (!useRGB) targetColor = new Color(cur.r, cur.g, cur.b, targetColor.a);
            if (!useAlpha) targetColor.a = cur.a;
            canvasRenderer.SetColor(targetColor);
        }

        /// <summary>Applied at once to the CanvasRenderer alpha (no fade over time).</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        public void RegisterDirtyLayoutCallback(Events.UnityAction action) { }
        public void UnregisterDirtyLayoutCallback(Events.UnityAction action) { }
        public void RegisterDirtyVerticesCallback(Events.UnityAction action) { }
        public void UnregisterDirtyVerticesCallback(Events.UnityAction action) { }
        public void RegisterDirtyMaterialCallback(Events.UnityAction action) { }
        public void UnregisterDirtyMaterialCallback(Events.UnityAction action) { }
    }

    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface IMaskable { void RecalculateMasking(); }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public abstract class MaskableGraphic : Graphic, IMaskable
    {
        [Serializable] public class CullStateChangedEvent : Events.UnityEvent<bool> { }

        [SerializeField] private bool m_Maskable = true;
        [SerializeField] private CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();

        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
        public bool isMaskingGraphic { get; set; }
        public CullStateChangedEvent onCullStateChanged { get => m_OnCullStateChanged; set => m_OnCullStateChanged = value; }

        public virtual void RecalculateMasking() { }
        public virtual void RecalculateClipping() { }
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }
}
