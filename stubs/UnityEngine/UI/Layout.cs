// Stand-in for Unity's uGUI auto layout (layout groups, LayoutElement, ContentSizeFitter, AspectRatioFitter, LayoutRebuilder, LayoutUtility): a plain placement of the children, run by ForceRebuildLayoutImmediate and after each frame's LateUpdate.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;

        public Rect Add(Rect rect) => new Rect(rect.x - m_Left, rect.y - m_Bottom, rect.width + horizontal, rect.height + vertical);
        public Rect Remove(Rect rect) => new Rect(rect.x + m_Left, rect.y + m_Bottom, rect.width - horizontal, rect.height - vertical);

        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public static class LayoutUtility
    {
        private static bool Live(object c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        /// <summary>The value of the highest-priority enabled layout element that sets one (>= 0); the defaultValue when none does.</summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0;
            float value = defaultValue;
            int priority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (!Live(e)) continue;
                int p = e.layoutPriority;
                if (p < priority) continue;
                float v = property(e);
                if (v < 0) continue;
                if (p > priority)
                {
                    value = v;
                    priority = p;
                    source = e;
                }
                else if (v > value)
                {
                    value = v;
                    source = e;
                }
            }
            return value;
        }

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) => GetLayoutProperty(rect, property, defaultValue, out _);

        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0));
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);
    }

    /// <summary>Runs the layout: inputs are calculated children first, then controllers set sizes parents first (self-fitters before groups), horizontal before vertical.</summary>
    public class LayoutRebuilder
    {
        internal static readonly HashSet<UIBehaviour> Controllers = new HashSet<UIBehaviour>();

        static LayoutRebuilder()
        {
            Stubs.Engine.LateUpdateHooks += RebuildAll;
            Stubs.Engine.ResetHooks += Controllers.Clear;
        }

        internal static void Register(UIBehaviour c) => Controllers.Add(c);
        internal static void Unregister(UIBehaviour c) => Controllers.Remove(c);

        /// <summary>Lays out every active layout root (the topmost controller of a chain of layout groups).</summary>
        internal static void RebuildAll()
        {
            var roots = new HashSet<RectTransform>();
            foreach (var c in Controllers.ToArray())
            {
                if (c == null || !c.isActiveAndEnabled || !(c.transform is RectTransform rt)) continue;
                while (rt.parent is RectTransform p && p.GetComponents<ILayoutGroup>().Any(g => g is Behaviour b && b.isActiveAndEnabled)) rt = p;
                roots.Add(rt);
            }
            foreach (var r in roots) Rebuild(r);
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot != null) Rebuild(layoutRoot);
        }

        public static void MarkLayoutForRebuild(RectTransform rect) { }

        private static void Rebuild(RectTransform root)
        {
            for (int axis = 0; axis < 2; axis++)
            {
                int a = axis;
                PostOrder(root, e => { if (a == 0) e.CalculateLayoutInputHorizontal(); else e.CalculateLayoutInputVertical(); });
                PreOrder(root, c => { if (a == 0) c.SetLayoutHorizontal(); else c.SetLayoutVertical(); });
            }
        }

        private static bool Live(object c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        private static void PostOrder(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            foreach (Transform child in rect) PostOrder(child as RectTransform, action);
            foreach (var e in rect.GetComponents<ILayoutElement>())
                if (Live(e)) action(e);
        }

        private static void PreOrder(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = rect.GetComponents<ILayoutController>().Where(Live).ToList();
            foreach (var c in controllers) if (c is ILayoutSelfController) action(c);
            foreach (var c in controllers) if (!(c is ILayoutSelfController)) action(c);
            foreach (Transform child in rect) PreOrder(child as RectTransform, action);
        }
    }

    [DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        [NonSerialized] private Vector2 m_TotalMin, m_TotalPreferred, m_TotalFlexible;
        [NonSerialized] private List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding { get => m_Padding; set => m_Padding = value ?? new RectOffset(); }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }

        protected RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The active children that do not ignore layout.</summary>
        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            foreach (Transform t in rectTransform)
            {
                if (!(t is RectTransform rt) || !rt.gameObject.activeInHierarchy) continue;
                if (rt.GetComponents<ILayoutIgnorer>().Any(i => Live(i) && i.ignoreLayout)) continue;
                m_RectChildren.Add(rt);
            }
        }

        private static bool Live(object c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => m_TotalMin[axis];
        protected float GetTotalPreferredSize(int axis) => m_TotalPreferred[axis];
        protected float GetTotalFlexibleSize(int axis) => m_TotalFlexible[axis];

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMin[axis] = totalMin;
            m_TotalPreferred[axis] = totalPreferred;
            m_TotalFlexible[axis] = totalFlexible;
        }

        /// <summary>0, 0.5 or 1: where the child alignment puts things along the axis (for y, 0 is the top).</summary>
        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        /// <summary>Anchors the child to the top left and places it pos from the left (x) or top (y) edge.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxisWithScale(rect, axis, pos, 1f);
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) => SetChildAlongAxisWithScale(rect, axis, pos, size, 1f);

        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor) =>
            Place(rect, axis, pos, rect.sizeDelta[axis], scaleFactor);

        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            var sd = rect.m_SizeDelta;
            sd[axis] = size;
            rect.m_SizeDelta = sd;
            Place(rect, axis, pos, size, scaleFactor);
        }

        private static void Place(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            if (rect == null) return;
            var min = rect.m_AnchorMin;
            var max = rect.m_AnchorMax;
            min[axis] = max[axis] = axis == 0 ? 0 : 1;
            rect.m_AnchorMin = min;
            rect.m_AnchorMax = max;
            var ap = rect.m_AnchoredPosition;
            ap[axis] = axis == 0 ? pos + size * rect.pivot[axis] * scaleFactor : -pos - size * (1f - rect.pivot[axis]) * scaleFactor;
            rect.anchoredPosition = ap;
        }

        protected void SetDirty() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            LayoutRebuilder.Register(this);
        }

        protected override void OnDisable()
        {
            LayoutRebuilder.Unregister(this);
            base.OnDisable();
        }

        protected virtual void OnTransformChildrenChanged() { }

        protected void SetProperty<T>(ref T currentValue, T newValue) => currentValue = newValue;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        public bool childScaleWidth { get => m_ChildScaleWidth; set => m_ChildScaleWidth = value; }
        public bool childScaleHeight { get => m_ChildScaleHeight; set => m_ChildScaleHeight = value; }
        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }

        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool forceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize)
            {
                min = preferred = child.sizeDelta[axis];
                flexible = 0;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            if (forceExpand) flexible = Mathf.Max(flexible, 1);
        }

        private float Scale(RectTransform child, int axis) =>
            (axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight) ? child.localScale[axis] : 1f;

        /// <summary>Totals along the axis: summed (with spacing) along the group's direction, the largest across it.</summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float totalMin = pad, totalPreferred = pad, totalFlexible = 0;
            bool across = isVertical ^ (axis == 1);
            foreach (var child in rectChildren)
            {
                GetChildSizes(child, axis, control, expand, out var min, out var preferred, out var flexible);
                float s = Scale(child, axis);
                if (across)
                {
                    totalMin = Mathf.Max(min * s + pad, totalMin);
                    totalPreferred = Mathf.Max(preferred * s + pad, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min * s + spacing;
                    totalPreferred += preferred * s + spacing;
                    totalFlexible += flexible;
                }
            }
            if (!across && rectChildren.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        /// <summary>Places the children one after another along the group's direction, and aligns them across it.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float align = GetAlignmentOnAxis(axis);
            bool across = isVertical ^ (axis == 1);
            int count = rectChildren.Count;
            if (across)
            {
                float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
                for (int i = 0; i < count; i++)
                {
                    var child = rectChildren[i];
                    GetChildSizes(child, axis, control, expand, out var min, out var preferred, out var flexible);
                    float s = Scale(child, axis);
                    float required = Mathf.Clamp(inner, min, flexible > 0 ? size : preferred);
                    float start = GetStartOffset(axis, required * s);
                    if (control) SetChildAlongAxisWithScale(child, axis, start, required, s);
                    else SetChildAlongAxisWithScale(child, axis, start + (required - child.sizeDelta[axis]) * align, s);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float flexMultiplier = 0, surplus = size - GetTotalPreferredSize(axis);
            if (surplus > 0)
            {
                if (GetTotalFlexibleSize(axis) == 0) pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                else if (GetTotalFlexibleSize(axis) > 0) flexMultiplier = surplus / GetTotalFlexibleSize(axis);
            }
            float lerp = 0;
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                lerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
            for (int k = 0; k < count; k++)
            {
                var child = rectChildren[m_ReverseArrangement ? count - 1 - k : k];
                GetChildSizes(child, axis, control, expand, out var min, out var preferred, out var flexible);
                float s = Scale(child, axis);
                float childSize = Mathf.Lerp(min, preferred, lerp) + flexible * flexMultiplier;
                if (control) SetChildAlongAxisWithScale(child, axis, pos, childSize, s);
                else SetChildAlongAxisWithScale(child, axis, pos + (childSize - child.sizeDelta[axis]) * align, s);
                pos += childSize * s + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected HorizontalLayoutGroup() { }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup() { }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        protected GridLayoutGroup() { }

        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int n = rectChildren.Count, minCols, prefCols;
            if (m_Constraint == Constraint.FixedColumnCount) minCols = prefCols = m_ConstraintCount;
            else if (m_Constraint == Constraint.FixedRowCount) minCols = prefCols = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            else
            {
                minCols = 1;
                prefCols = Mathf.CeilToInt(Mathf.Sqrt(n));
            }
            SetLayoutInputForAxis(padding.horizontal + (cellSize.x + spacing.x) * minCols - spacing.x,
                padding.horizontal + (cellSize.x + spacing.x) * prefCols - spacing.x, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int n = rectChildren.Count, rows;
            if (m_Constraint == Constraint.FixedColumnCount) rows = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            else if (m_Constraint == Constraint.FixedRowCount) rows = m_ConstraintCount;
            else
            {
                float width = rectTransform.rect.width;
                int cols = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                rows = Mathf.CeilToInt(n / (float)cols);
            }
            float min = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(min, min, -1, 1);
        }

        public override void SetLayoutHorizontal() => SetCells(0);
        public override void SetLayoutVertical() => SetCells(1);

        /// <summary>Cells in rows (or columns) from the start corner, the block aligned by childAlignment.</summary>
        private void SetCells(int axis)
        {
            var children = rectChildren;
            if (axis == 0)
            {
                foreach (var c in children)
                {
                    c.m_AnchorMin = new Vector2(0, 1);
                    c.m_AnchorMax = new Vector2(0, 1);
                    c.m_SizeDelta = cellSize;
                }
                return;
            }
            var size = rectTransform.rect.size;
            int n = children.Count, cellsX, cellsY;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellsX = m_ConstraintCount;
                cellsY = n > cellsX ? n / cellsX + (n % cellsX > 0 ? 1 : 0) : 1;
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellsY = m_ConstraintCount;
                cellsX = n > cellsY ? n / cellsY + (n % cellsY > 0 ? 1 : 0) : 1;
            }
            else
            {
                cellsX = cellSize.x + spacing.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.x - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                cellsY = cellSize.y + spacing.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.y - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            }
            int cornerX = (int)startCorner % 2, cornerY = (int)startCorner / 2;
            int perMain, actualX, actualY;
            if (startAxis == Axis.Horizontal)
            {
                perMain = cellsX;
                actualX = Mathf.Clamp(cellsX, 1, n);
                actualY = Mathf.Clamp(cellsY, 1, Mathf.CeilToInt(n / (float)perMain));
            }
            else
            {
                perMain = cellsY;
                actualY = Mathf.Clamp(cellsY, 1, n);
                actualX = Mathf.Clamp(cellsX, 1, Mathf.CeilToInt(n / (float)perMain));
            }
            var required = new Vector2(actualX * cellSize.x + (actualX - 1) * spacing.x, actualY * cellSize.y + (actualY - 1) * spacing.y);
            var start = new Vector2(GetStartOffset(0, required.x), GetStartOffset(1, required.y));
            for (int i = 0; i < n; i++)
            {
                int px, py;
                if (startAxis == Axis.Horizontal) { px = i % perMain; py = i / perMain; }
                else { px = i / perMain; py = i % perMain; }
                if (cornerX == 1) px = actualX - 1 - px;
                if (cornerY == 1) py = actualY - 1 - py;
                SetChildAlongAxis(children[i], 0, start.x + (cellSize[0] + spacing[0]) * px, cellSize[0]);
                SetChildAlongAxis(children[i], 1, start.y + (cellSize[1] + spacing[1]) * py, cellSize[1]);
            }
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;

        protected LayoutElement() { }

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        protected ContentSizeFitter() { }

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

        private void Fit(int axis)
        {
            var fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (fit == FitMode.Unconstrained) return;
            var rt = (RectTransform)transform;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        public virtual void SetLayoutHorizontal() => Fit(0);
        public virtual void SetLayoutVertical() => Fit(1);

        protected override void OnEnable()
        {
            base.OnEnable();
            LayoutRebuilder.Register(this);
        }

        protected override void OnDisable()
        {
            LayoutRebuilder.Unregister(this);
            base.OnDisable();
        }
    }

    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1;

        protected AspectRatioFitter() { }

        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; Apply(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; Apply(); } }

        /// <summary>Sets the other side from the controlling one, or fits/envelopes the parent rect keeping the ratio.</summary>
        private void Apply()
        {
            if (!IsActive() || m_AspectRatio <= 0) return;
            var rt = (RectTransform)transform;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var parentSize = rt.parent is RectTransform p ? p.rect.size : Vector2.zero;
                    var s = new Vector2(parentSize.y * m_AspectRatio, parentSize.y);
                    bool tooWide = s.x > parentSize.x;
                    if (m_AspectMode == AspectMode.FitInParent ? tooWide : !tooWide) s = new Vector2(parentSize.x, parentSize.x / m_AspectRatio);
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = s - parentSize;
                    break;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Apply();
        }

        protected override void OnRectTransformDimensionsChange() { }

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() => Apply();
        public bool IsComponentValidOnObject() => true;
        public bool IsAspectModeValid() => true;
    }
}
