// Stand-in for the Unity engine's RectTransform: anchors, pivot, size and the rect maths relative to the parent rect.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchoredPosition;
        internal Vector2 m_SizeDelta = new Vector2(100, 100);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        /// <summary>Set by a root Canvas: the size the canvas drives its rect to.</summary>
        internal Func<Vector2> drivenSize;

        public static event Action<RectTransform> reapplyDrivenProperties;

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin;
                m_AnchorMax = r.m_AnchorMax;
                m_AnchoredPosition = r.m_AnchoredPosition;
                m_SizeDelta = r.m_SizeDelta;
                m_Pivot = r.m_Pivot;
            }
        }

        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        private Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(
                    pr.xMin + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                    pr.yMin + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                var a = AnchorReference;
                return new Vector3(a.x + m_AnchoredPosition.x, a.y + m_AnchoredPosition.y, m_LocalPosition.z);
            }
            set
            {
                var a = AnchorReference;
                m_AnchoredPosition = new Vector2(value.x - a.x, value.y - a.y);
                m_LocalPosition = value;
                Changed();
            }
        }

        private void Changed()
        {
            hasChanged = true;
            Stubs.Messages.SendToObject(gameObject, "OnRectTransformDimensionsChange");
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set { m_AnchorMin = value; Changed(); }
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set { m_AnchorMax = value; Changed(); }
        }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set { m_AnchoredPosition = value; hasChanged = true; }
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            set
            {
                m_AnchoredPosition = new Vector2(value.x, value.y);
                m_LocalPosition.z = value.z;
                hasChanged = true;
            }
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set { m_SizeDelta = value; Changed(); }
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set { m_Pivot = value; Changed(); }
        }

        public Rect rect
        {
            get
            {
                Vector2 size;
                if (drivenSize != null && parent == null) size = drivenSize();
                else
                {
                    var pr = ParentRect;
                    size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                        pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                }
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
                Changed();
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
                Changed();
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var pr = ParentRect;
            float parentSize = i == 0 ? pr.width : pr.height;
            var sd = m_SizeDelta;
            sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Left || edge == Edge.Right ? 0 : 1;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1 : 0;
            var min = m_AnchorMin; min[axis] = anchor; m_AnchorMin = min;
            var max = m_AnchorMax; max[axis] = anchor; m_AnchorMax = max;
            var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            var ap = m_AnchoredPosition;
            ap[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            m_AnchoredPosition = ap;
            Changed();
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            var m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
        }

        /// <summary>
        /// The body is empty, unlike Unity, where this forces a pending rect recalculation. Here
        /// rect, localPosition and the corners are worked out from the anchors, pivot and size on
        /// every read, so nothing is ever pending.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
