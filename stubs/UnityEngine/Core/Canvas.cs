// Stand-in for the Unity engine's Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility: values kept, a root screen-space canvas sized to the screen.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        private RenderMode _renderMode;
        private float _scaleFactor = 1f;

        static Canvas()
        {
            Stubs.ComponentHooks.Added += b => (b as Canvas)?.Attach();
            Stubs.ComponentHooks.ActiveChanged += (b, active) => { if (active) (b as Canvas)?.Attach(); };
        }

        public static event Action willRenderCanvases;
        /// <summary>Runs the pending UI layout (every active layout group and fitter), then willRenderCanvases.</summary>
        public static void ForceUpdateCanvases()
        {
            LayoutRebuilder.RebuildAll();
            willRenderCanvases?.Invoke();
        }
        public static Material GetDefaultCanvasMaterial() => Graphic.defaultGraphicMaterial;
        public static Material GetETC1SupportedCanvasMaterial() => Graphic.defaultGraphicMaterial;

        public RenderMode renderMode
        {
            get => _renderMode;
            set { _renderMode = value; Attach(); }
        }

        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int targetDisplay { get; set; }
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public int renderOrder => 0;
        public int cachedSortingLayerValue => 0;

        /// <summary>A nested canvas reports its root's scale.</summary>
        public float scaleFactor
        {
            get => isRootCanvas ? _scaleFactor : rootCanvas.scaleFactor;
            set
            {
                _scaleFactor = value <= 0 ? 0.0001f : value;
                Attach();
            }
        }

        public bool isRootCanvas
        {
            get
            {
                for (var t = transform?.parent; t != null; t = t.parent)
                    foreach (var c in t.gameObject.GetComponents<Canvas>())
                        if (c.isActiveAndEnabled) return false;
                return true;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform?.parent; t != null; t = t.parent)
                    foreach (var c in t.gameObject.GetComponents<Canvas>())
                        if (c.isActiveAndEnabled) root = c;
                return root;
            }
        }

        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public Vector2 renderingDisplaySize => new Vector2(Screen.width, Screen.height);

        /// <summary>Lets the RectTransform take its size from the screen while this is a root screen-space canvas.</summary>
        internal void Attach()
        {
            if (gameObject == null) return;
            if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
            var rt = (RectTransform)transform;
            rt.drivenSize = () =>
            {
                if (IsAlive(this) && isActiveAndEnabled && _renderMode != RenderMode.WorldSpace && isRootCanvas) Drive(rt);
                return rt.m_SizeDelta;
            };
            if (isActiveAndEnabled && _renderMode != RenderMode.WorldSpace && isRootCanvas) Drive(rt);
        }

        /// <summary>Screen-space root: screen size over the scale factor, centred on the screen (overlay: one world unit a pixel).</summary>
        private void Drive(RectTransform rt)
        {
            float s = _scaleFactor;
            rt.m_AnchorMin = rt.m_AnchorMax = Vector2.zero;
            rt.m_Pivot = new Vector2(0.5f, 0.5f);
            rt.m_SizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            var cam = worldCamera;
            if (_renderMode == RenderMode.ScreenSpaceOverlay || cam == null)
            {
                rt.m_LocalRotation = Quaternion.identity;
                rt.m_LocalScale = new Vector3(s, s, s);
                rt.m_AnchoredPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                rt.m_LocalPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
                return;
            }
            float d = Mathf.Clamp(planeDistance, cam.nearClipPlane, cam.farClipPlane);
            float worldHeight = cam.orthographic ? cam.orthographicSize * 2f : 2f * d * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float k = worldHeight / Mathf.Max(1, Screen.height) * s;
            rt.m_LocalScale = new Vector3(k, k, k);
            var wp = cam.transform.position + cam.transform.forward * d;
            var p = rt.parent;
            var lp = p == null ? wp : p.worldToLocalMatrix.MultiplyPoint3x4(wp);
            rt.m_LocalRotation = p == null ? cam.transform.rotation : Quaternion.Inverse(p.rotation) * cam.transform.rotation;
            rt.m_AnchoredPosition = new Vector2(lp.x, lp.y);
            rt.m_LocalPosition = lp;
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        private float _alpha = 1f;
        private bool _interactable = true;
        private bool _ignoreParentGroups;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => _interactable;
            set { if (_interactable != value) { _interactable = value; Notify(); } }
        }

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups
        {
            get => _ignoreParentGroups;
            set { if (_ignoreParentGroups != value) { _ignoreParentGroups = value; Notify(); } }
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;

        internal override void OnEnabledChanged(bool value) => Notify();

        private void Notify()
        {
            if (gameObject == null) return;
            foreach (var go in Stubs.Engine.Walk(gameObject)) Stubs.Messages.SendToObject(go, "OnCanvasGroupChanged");
        }

        /// <summary>The product of the alphas of the enabled groups from the object up, stopping after one that ignores its parents.</summary>
        internal static float InheritedAlpha(Transform from)
        {
            float a = 1f;
            for (var t = from; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    a *= g.alpha;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) break;
            }
            return a;
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;
        private float _alpha = 1f;
        private Material _material;
        private Texture _texture;

        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        public bool hasPopInstruction { get; set; }
        public int materialCount { get; set; }
        public int popMaterialCount { get; set; }
        public int absoluteDepth => -1;
        public bool hasMoved => false;
        public int relativeDepth => 0;

        public void SetColor(Color color) => _color = color;
        public Color GetColor() => _color;
        public void SetAlpha(float alpha) => _alpha = alpha;
        public float GetAlpha() => _alpha;
        public float GetInheritedAlpha() => _alpha * CanvasGroup.InheritedAlpha(transform);
        public void SetMaterial(Material material, int index) => _material = material;
        public void SetMaterial(Material material, Texture texture) { _material = material; _texture = texture; }
        public Material GetMaterial() => _material;
        public Material GetMaterial(int index) => _material;
        public void SetTexture(Texture texture) => _texture = texture;
        public void Clear() { }
        public void DisableRectClipping() { }
        public void EnableRectClipping(Rect rect) { }
    }

    public static class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            var ray = ScreenPointToRay(cam, screenPoint);
            var normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float dist = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (dist < 0) return false;
            worldPoint = ray.GetPoint(dist);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            RectangleContainsScreenPoint(rect, screenPoint, cam, Vector4.zero);

        /// <summary>The offset is padding (left, bottom, right, top): positive shrinks the rect, negative grows it.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset)
        {
            if (rect == null || !ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p)) return false;
            var r = rect.rect;
            return p.x >= r.xMin + offset.x && p.y >= r.yMin + offset.y && p.x <= r.xMax - offset.z && p.y <= r.yMax - offset.w;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;

        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            var rts = child.GetComponentsInChildren<RectTransform>(false);
            if (rts.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var toLocal = root.worldToLocalMatrix;
            foreach (var rt in rts)
            {
                rt.GetWorldCorners(corners);
                foreach (var c in corners)
                {
                    var p = toLocal.MultiplyPoint3x4(c);
                    min = Vector3.Min(p, min);
                    max = Vector3.Max(p, max);
                }
            }
            var b = new Bounds(min, Vector3.zero);
            b.Encapsulate(max);
            return b;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
    }
}
