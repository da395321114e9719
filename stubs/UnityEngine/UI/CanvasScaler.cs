// Stand-in for Unity's uGUI CanvasScaler and GraphicRaycaster: the scaler sets its root canvas's scaleFactor from the screen size; the raycaster finds the canvas's graphics under a screen point.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas)), DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96;
        [SerializeField] protected float m_DefaultSpriteDPI = 96;
        [SerializeField] protected float m_DynamicPixelsPerUnit = 1;

        protected CanvasScaler() { }

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set { m_UiScaleMode = value; Handle(); } }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set { m_ReferencePixelsPerUnit = value; Handle(); } }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Mathf.Max(0.01f, value); Handle(); } }
        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set
            {
                const float min = 0.00001f;
                m_ReferenceResolution = new Vector2(Mathf.Max(value.x, min), Mathf.Max(value.y, min));
                Handle();
            }
        }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set { m_ScreenMatchMode = value; Handle(); } }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = value; Handle(); } }
        public Unit physicalUnit { get => m_PhysicalUnit; set { m_PhysicalUnit = value; Handle(); } }
        public float fallbackScreenDPI { get => m_FallbackScreenDPI; set { m_FallbackScreenDPI = value; Handle(); } }
        public float defaultSpriteDPI { get => m_DefaultSpriteDPI; set { m_DefaultSpriteDPI = Mathf.Max(1, value); Handle(); } }
        public float dynamicPixelsPerUnit { get => m_DynamicPixelsPerUnit; set { m_DynamicPixelsPerUnit = value; Handle(); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected override void OnDisable()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.isRootCanvas && canvas.renderMode != RenderMode.WorldSpace) canvas.scaleFactor = 1;
            base.OnDisable();
        }

        protected virtual void Update() => Handle();

        /// <summary>Sets the root screen-space canvas's scale factor for the current screen size.</summary>
        protected virtual void Handle()
        {
            if (!isActiveAndEnabled) return;
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float scale = ComputeScale();
            if (canvas.scaleFactor != scale) canvas.scaleFactor = scale;
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }

        /// <summary>ScaleWithScreenSize blends the width and height ratios in log space by matchWidthOrHeight (or takes the smaller/larger ratio for Expand/Shrink).</summary>
        private float ComputeScale()
        {
            switch (m_UiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    var screen = new Vector2(Screen.width, Screen.height);
                    float rx = screen.x / m_ReferenceResolution.x, ry = screen.y / m_ReferenceResolution.y;
                    switch (m_ScreenMatchMode)
                    {
                        case ScreenMatchMode.Expand: return Mathf.Min(rx, ry);
                        case ScreenMatchMode.Shrink: return Mathf.Max(rx, ry);
                        default:
                            float logW = Mathf.Log(rx, 2), logH = Mathf.Log(ry, 2);
                            return Mathf.Pow(2, Mathf.Lerp(logW, logH, m_MatchWidthOrHeight));
                    }
                case ScaleMode.ConstantPhysicalSize:
                    float dpi = Screen.dpi > 0 ? Screen.dpi : m_FallbackScreenDPI;
                    float target = 1;
                    switch (m_PhysicalUnit)
                    {
                        case Unit.Centimeters: target = 2.54f; break;
                        case Unit.Millimeters: target = 25.4f; break;
                        case Unit.Inches: target = 1; break;
                        case Unit.Points: target = 72; break;
                        case Unit.Picas: target = 6; break;
                    }
                    return dpi / target;
                default:
                    return m_ScaleFactor;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        [SerializeField] private bool m_IgnoreReversedGraphics = true;
        [SerializeField] private BlockingObjects m_BlockingObjects = BlockingObjects.None;
        [SerializeField] protected LayerMask m_BlockingMask = -1;

        protected GraphicRaycaster() { }

        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
        public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }
        public LayerMask blockingMask { get => m_BlockingMask; set => m_BlockingMask = value; }

        private Canvas canvas => GetComponent<Canvas>();

        public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;
        public override int renderOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.renderOrder : base.renderOrderPriority;

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        /// <summary>Appends the canvas's active raycast-target graphics whose rect (with raycastPadding) holds the pointer, topmost (deepest in draw order) first.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            var cam = eventCamera;
            var pos = eventData.position;
            var hits = new List<(Graphic g, int depth)>();
            int depth = 0;
            foreach (var go in Stubs.Engine.Walk(gameObject))
            {
                if (!go.activeInHierarchy) continue;
                var g = go.GetComponent<Graphic>();
                if (g == null || !g.isActiveAndEnabled) continue;
                int d = depth++;
                if (g.canvas != c || !g.raycastTarget || g.canvasRenderer.cull) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam, g.raycastPadding)) continue;
                if (!g.Raycast(pos, cam)) continue;
                hits.Add((g, d));
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (var (g, d) in hits)
            {
                var t = g.transform;
                if (m_IgnoreReversedGraphics)
                {
                    var forward = cam == null ? Vector3.forward : cam.transform.rotation * Vector3.forward;
                    if (Vector3.Dot(forward, t.rotation * Vector3.forward) <= 0) continue;
                }
                float distance = 0;
                if (cam != null && c.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    var fwd = t.rotation * Vector3.forward;
                    distance = Vector3.Dot(fwd, t.position - cam.transform.position) / Vector3.Dot(fwd, cam.transform.forward);
                    if (distance < 0) continue;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = pos,
                    displayIndex = 0,
                    index = resultAppendList.Count,
                    depth = d,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.sortingOrder,
                    worldPosition = cam == null ? new Vector3(pos.x, pos.y, t.position.z) : t.position,
                    worldNormal = -(t.rotation * Vector3.forward),
                });
            }
        }
    }
}
