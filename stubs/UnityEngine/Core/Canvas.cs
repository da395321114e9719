// Stand-in for Unity's uGUI Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility: a root canvas takes the screen's size over its scale factor, groups gate interaction and raycasts, rect/screen conversions.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    /// <summary>Every canvas is a screen-space overlay: one world unit is one screen pixel times the scale factor.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private float scale = 1f;

        static Canvas()
        {
            Stubs.ComponentHooks.Added += b => (b as Canvas)?.Drive();
            Stubs.ComponentHooks.ActiveChanged += (b, active) => { if (active) (b as Canvas)?.Drive(); };
        }

        internal override void OnEnabledChanged(bool value)
        {
            if (value) Drive();
        }

        /// <summary>Lays out the UI now (every active layout group), as the engine does before drawing.</summary>
        public static void ForceUpdateCanvases() => LayoutRebuilder.RebuildAll();

        public RenderMode renderMode { get; set; }

        public int sortingOrder { get; set; }

        public Camera worldCamera { get; set; }

        /// <summary>Set by a CanvasScaler on the root canvas; a nested canvas reports its root's.</summary>
        public float scaleFactor
        {
            get => IsRoot ? scale : Root.scaleFactor;
            internal set
            {
                scale = Mathf.Max(0.0001f, value);
                Drive();
            }
        }

        /// <summary>The nearest enabled canvas up from the object (itself included).</summary>
        internal static Canvas Of(Transform from)
        {
            for (var t = from; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled) return c;
            }
            return null;
        }

        internal bool IsRoot => transform.parent == null || Of(transform.parent) == null;

        private Canvas Root => IsRoot ? this : Of(transform.parent).Root;

        /// <summary>A root canvas's rect is the screen over the scale factor, centred on the screen at that scale.</summary>
        private void Drive()
        {
            if (gameObject == null) return;
            if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
            var rt = (RectTransform)transform;
            rt.drivenSize = () =>
            {
                if (IsAlive(this) && isActiveAndEnabled && IsRoot) Place(rt);
                return rt.sizeDelta;
            };
            if (isActiveAndEnabled && IsRoot) Place(rt);
        }

        /// <summary>Sets what differs: anchors and pivot, the size, the centre of the screen, no rotation, the scale.</summary>
        private void Place(RectTransform rt)
        {
            var screen = new Vector2(Screen.width, Screen.height);
            var half = new Vector2(0.5f, 0.5f);
            var scaled = new Vector3(scale, scale, scale);
            if (rt.anchorMin != Vector2.zero) rt.anchorMin = Vector2.zero;
            if (rt.anchorMax != Vector2.zero) rt.anchorMax = Vector2.zero;
            if (rt.pivot != half) rt.pivot = half;
            if (rt.sizeDelta != screen / scale) rt.sizeDelta = screen / scale;
            if (rt.anchoredPosition != screen / 2) rt.anchoredPosition = screen / 2;
            if (rt.localRotation != Quaternion.identity) rt.localRotation = Quaternion.identity;
            if (rt.localScale != scaled) rt.localScale = scaled;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;

        public float alpha
        {
            get => alphaValue;
            set => alphaValue = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        /// <summary>False when an enabled group on the object or above it says no.</summary>
        internal static bool Allow(Transform from, System.Func<CanvasGroup, bool> says)
        {
            for (var t = from; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !says(g)) return false;
            return true;
        }
    }

    /// <summary>Holds the alpha a graphic is drawn with (nothing is drawn).</summary>
    public sealed class CanvasRenderer : Component
    {
        internal float alpha = 1f;

        public void SetAlpha(float alpha) => this.alpha = alpha;
    }

    public static class RectTransformUtility
    {
        /// <summary>The point where the screen ray (straight into the screen without a camera) meets the rect's plane, in the rect's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            var normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(facing) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / facing;
            if (distance < 0) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(distance));
            return true;
        }

        /// <summary>The padding is (left, bottom, right, top): positive shrinks the rect, negative grows it.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset)
        {
            if (rect == null || !ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p)) return false;
            var r = rect.rect;
            return p.x >= r.xMin + offset.x && p.y >= r.yMin + offset.y && p.x <= r.xMax - offset.z && p.y <= r.yMax - offset.w;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}
