// Stand-in for Unity's uGUI auto layout (HorizontalLayoutGroup, VerticalLayoutGroup, LayoutElement, LayoutRebuilder): the active children placed one after another, sized from their min/preferred/flexible sizes; run after each frame's LateUpdate and on demand.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>What a component asks of the layout along an axis (0 = width, 1 = height); a negative value asks nothing.</summary>
    internal interface ILayoutSize
    {
        float Min(int axis);
        float Preferred(int axis);
        float Flexible(int axis);
    }

    public static class LayoutRebuilder
    {
        internal static readonly HashSet<LayoutGroup> Groups = new HashSet<LayoutGroup>();

        static LayoutRebuilder()
        {
            Stubs.Engine.LateUpdateHooks += RebuildAll;
            Stubs.Engine.ResetHooks += Groups.Clear;
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot != null) Rebuild(layoutRoot);
        }

        /// <summary>Lays out every active group that is not itself placed by a parent group.</summary>
        internal static void RebuildAll()
        {
            foreach (var g in Groups.ToArray())
                if (g != null && g.isActiveAndEnabled && !(g.transform.parent != null && Live<LayoutGroup>(g.transform.parent).Any()))
                    Rebuild((RectTransform)g.transform);
        }

        /// <summary>Widths first for the whole tree (text heights depend on them), then heights, parents before children.</summary>
        private static void Rebuild(RectTransform root)
        {
            for (int axis = 0; axis < 2; axis++) Place(root, axis);
        }

        private static void Place(Transform t, int axis)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var g in Live<LayoutGroup>(t)) g.Place(axis);
            foreach (Transform child in t) Place(child, axis);
        }

        internal static IEnumerable<T> Live<T>(Transform t) => t.GetComponents<T>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled);

        /// <summary>A child's sizes along the axis (min, preferred at least min, flexible; 0 when nothing asks): a value a LayoutElement sets wins, else the largest the child's other layout components ask.</summary>
        internal static void Sizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            min = Pick(child, e => e.Min(axis));
            preferred = Mathf.Max(min, Pick(child, e => e.Preferred(axis)));
            flexible = Pick(child, e => e.Flexible(axis));
        }

        private static float Pick(RectTransform child, System.Func<ILayoutSize, float> ask)
        {
            float best = -1;
            bool fromElement = false;
            foreach (var e in Live<ILayoutSize>(child))
            {
                float v = ask(e);
                if (v < 0) continue;
                bool element = e is LayoutElement;
                if (element && !fromElement) best = v;
                else if (element == fromElement) best = Mathf.Max(best, v);
                fromElement |= element;
            }
            return Mathf.Max(0, best);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutSize
    {
        /// <summary>Where the children go when they leave room: UpperLeft (the default) or MiddleCenter.</summary>
        public TextAnchor childAlignment { get; set; }

        internal abstract void Place(int axis);

        protected override void OnEnable() => LayoutRebuilder.Groups.Add(this);

        protected override void OnDisable() => LayoutRebuilder.Groups.Remove(this);

        /// <summary>The active children, in order.</summary>
        internal List<RectTransform> Children() =>
            transform.Cast<Transform>().OfType<RectTransform>().Where(c => c.gameObject.activeInHierarchy).ToList();

        /// <summary>0 for UpperLeft, 0.5 for MiddleCenter: the share of the free room before the children (measured from the left, or from the top).</summary>
        internal float Align => childAlignment == TextAnchor.MiddleCenter ? 0.5f : 0f;

        /// <summary>Anchors the child to the parent's left (axis 0) or top (axis 1) edge, its edge pos from there and its size along the axis size (only what changes is set).</summary>
        internal static void SetChild(RectTransform child, int axis, float pos, float size)
        {
            Vector2 min = child.anchorMin, max = child.anchorMax, sd = child.sizeDelta, ap = child.anchoredPosition;
            min[axis] = max[axis] = axis == 0 ? 0 : 1;
            sd[axis] = size;
            ap[axis] = axis == 0 ? pos + size * child.pivot.x : -pos - size * (1 - child.pivot.y);
            if (child.anchorMin != min) child.anchorMin = min;
            if (child.anchorMax != max) child.anchorMax = max;
            if (child.sizeDelta != sd) child.sizeDelta = sd;
            if (child.anchoredPosition != ap) child.anchoredPosition = ap;
        }

        internal abstract float Size(int axis, int which);

        float ILayoutSize.Min(int axis) => Size(axis, 0);
        float ILayoutSize.Preferred(int axis) => Size(axis, 1);
        float ILayoutSize.Flexible(int axis) => 0;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;

        /// <summary>0 when the children go left to right, 1 when they go top to bottom.</summary>
        internal abstract int MainAxis { get; }

        /// <summary>A controlled child asks its layout sizes, another keeps its own size; force-expand makes every child at least 1 flexible.</summary>
        private void ChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            if (axis == 0 ? childControlWidth : childControlHeight) LayoutRebuilder.Sizes(child, axis, out min, out preferred, out flexible);
            else
            {
                min = preferred = child.sizeDelta[axis];
                flexible = 0;
            }
            if (axis == 0 ? childForceExpandWidth : childForceExpandHeight) flexible = Mathf.Max(flexible, 1);
        }

        /// <summary>The group's own min (which 0) or preferred (which 1) size: the children's summed with the spacing along the group, the largest across it.</summary>
        internal override float Size(int axis, int which)
        {
            var children = Children();
            float total = 0;
            foreach (var c in children)
            {
                ChildSizes(c, axis, out var min, out var preferred, out _);
                float s = which == 0 ? min : preferred;
                total = axis == MainAxis ? total + s : Mathf.Max(total, s);
            }
            if (axis == MainAxis && children.Count > 1) total += spacing * (children.Count - 1);
            return total;
        }

        /// <summary>Along the group: preferred sizes, the room left shared by the flexible children (or the block aligned when none is); short of room, sizes between min and preferred. Across it: the group's size within the child's min and preferred (all of it when flexible).</summary>
        internal override void Place(int axis)
        {
            float size = ((RectTransform)transform).rect.size[axis];
            bool control = axis == 0 ? childControlWidth : childControlHeight;
            var children = Children();
            if (axis != MainAxis)
            {
                foreach (var c in children)
                {
                    ChildSizes(c, axis, out var min, out var preferred, out var flexible);
                    float s = control ? Mathf.Clamp(size, min, flexible > 0 ? size : preferred) : c.sizeDelta[axis];
                    SetChild(c, axis, (size - s) * Align, s);
                }
                return;
            }
            float totalMin = Size(axis, 0), totalPreferred = Size(axis, 1), totalFlexible = 0;
            foreach (var c in children)
            {
                ChildSizes(c, axis, out _, out _, out var flexible);
                totalFlexible += flexible;
            }
            float pos = 0, grow = 0, t = 1, room = size - totalPreferred;
            if (room > 0)
            {
                if (totalFlexible > 0) grow = room / totalFlexible;
                else pos = room * Align;
            }
            else if (totalPreferred > totalMin) t = Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin));
            foreach (var c in children)
            {
                ChildSizes(c, axis, out var min, out var preferred, out var flexible);
                float s = Mathf.Lerp(min, preferred, t) + flexible * grow;
                if (control) SetChild(c, axis, pos, s);
                else SetChild(c, axis, pos + (s - c.sizeDelta[axis]) * Align, c.sizeDelta[axis]);
                pos += s + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int MainAxis => 0;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int MainAxis => 1;
    }

    /// <summary>Sizes a layout group gives the object; -1 leaves a size to the object's other components.</summary>
    public class LayoutElement : UIBehaviour, ILayoutSize
    {
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;

        float ILayoutSize.Min(int axis) => axis == 0 ? minWidth : minHeight;
        float ILayoutSize.Preferred(int axis) => axis == 0 ? preferredWidth : preferredHeight;
        float ILayoutSize.Flexible(int axis) => axis == 0 ? flexibleWidth : flexibleHeight;
    }
}
