// Stand-in for Unity's uGUI CanvasScaler and GraphicRaycaster: the scaler sets its root canvas's scale factor from the screen size; the raycaster finds its canvas's graphics under a screen point.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; }

        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);

        /// <summary>0 scales with the width, 1 with the height, values between blend the two.</summary>
        public float matchWidthOrHeight { get; set; }

        /// <summary>ConstantPixelSize: 1. ScaleWithScreenSize: the width ratio and the height ratio blended geometrically, wr^(1-m) * hr^m.</summary>
        private float Scale()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize || referenceResolution.x <= 0 || referenceResolution.y <= 0) return 1f;
            float wr = Screen.width / referenceResolution.x, hr = Screen.height / referenceResolution.y;
            return Mathf.Pow(wr, 1 - matchWidthOrHeight) * Mathf.Pow(hr, matchWidthOrHeight);
        }

        private void Apply(float scale)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.IsRoot && canvas.scaleFactor != scale) canvas.scaleFactor = scale;
        }

        protected override void OnEnable() => Apply(Scale());

        private void Update() => Apply(Scale());

        protected override void OnDisable() => Apply(1f);
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        public enum BlockingObjects { None }

        internal static readonly List<GraphicRaycaster> Enabled = new List<GraphicRaycaster>();

        public bool ignoreReversedGraphics { get; set; } = true;

        public BlockingObjects blockingObjects { get; set; }

        protected override void OnEnable() => Enabled.Add(this);

        protected override void OnDisable() => Enabled.Remove(this);

        /// <summary>Adds a hit for each graphic of its canvas (the graphic's nearest canvas) that is active, a raycast target, holds the point in its rect less raycastPadding, and has no enabled CanvasGroup above it blocking raycasts.</summary>
        internal void Raycast(Vector2 point, int index, List<RaycastResult> hits)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled) return;
            int depth = 0;
            foreach (var go in Stubs.Engine.Walk(gameObject))
            {
                var g = go.GetComponent<Graphic>();
                if (g == null || !g.isActiveAndEnabled) continue;
                depth++;
                if (!g.raycastTarget || Canvas.Of(g.transform) != canvas) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, point, null, g.raycastPadding)) continue;
                if (!CanvasGroup.Allow(g.transform, cg => cg.blocksRaycasts)) continue;
                hits.Add(new RaycastResult { gameObject = go, sortingOrder = canvas.sortingOrder, raycaster = index, depth = depth });
            }
        }
    }
}
