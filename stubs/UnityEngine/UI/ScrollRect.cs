// Stand-in for Unity's uGUI ScrollRect: drags and the scroll wheel move the content along the enabled axes, kept inside the scroll rect (a Clamped drag stops at the edges, an Elastic one is pulled back when let go); onValueChanged reports each move with the normalized position (0 = bottom/left, 1 = top/right).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Elastic, Clamped }

        [System.NonSerialized] private bool dragging, reported;
        [System.NonSerialized] private Vector2 pointerStart, contentStart, lastPosition, lastContentSize, lastViewSize;

        public RectTransform content { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; }

        public UnityEvent<Vector2> onValueChanged { get; } = new UnityEvent<Vector2>();

        public override bool IsActive() => base.IsActive() && content != null;

        private RectTransform View => (RectTransform)transform;

        /// <summary>0 with the content's bottom at the view's bottom, 1 with its top at the view's top.</summary>
        public float verticalNormalizedPosition
        {
            get => GetNormalized(1);
            set => SetNormalized(1, value);
        }

        /// <summary>There is no inertia here: the content only moves when dragged, scrolled or set.</summary>
        public void StopMovement() { }

        // ---- geometry, in the view's local space ----
        /// <summary>The content's box; along an axis where it is smaller than the view it counts as view-sized, placed by its pivot.</summary>
        private void Bounds(out Vector2 min, out Vector2 max, out Vector2 viewMin, out Vector2 viewMax)
        {
            var view = View.rect;
            viewMin = view.min;
            viewMax = view.max;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in corners)
            {
                Vector2 p = View.InverseTransformPoint(corner);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            for (int axis = 0; axis < 2; axis++)
            {
                float shortBy = view.size[axis] - (max[axis] - min[axis]);
                if (shortBy <= 0) continue;
                min[axis] -= shortBy * content.pivot[axis];
                max[axis] += shortBy * (1 - content.pivot[axis]);
            }
        }

        private float GetNormalized(int axis)
        {
            if (content == null) return 0;
            Bounds(out var min, out var max, out var viewMin, out var viewMax);
            float hidden = (max[axis] - min[axis]) - (viewMax[axis] - viewMin[axis]);
            if (hidden <= 0.001f) return viewMin[axis] > min[axis] ? 1 : 0;
            return (viewMin[axis] - min[axis]) / hidden;
        }

        private void SetNormalized(int axis, float value)
        {
            if (content == null) return;
            Bounds(out var min, out var max, out var viewMin, out var viewMax);
            float hidden = (max[axis] - min[axis]) - (viewMax[axis] - viewMin[axis]);
            var position = content.anchoredPosition;
            position[axis] += viewMin[axis] - value * hidden - min[axis];
            MoveContent(position);
        }

        /// <summary>How far the content must move to sit inside the view along the enabled axes.</summary>
        private Vector2 BackInside(Vector2 position)
        {
            var shift = position - content.anchoredPosition;
            Bounds(out var min, out var max, out var viewMin, out var viewMax);
            var back = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                if (!(axis == 0 ? horizontal : vertical)) continue;
                float lo = min[axis] + shift[axis], hi = max[axis] + shift[axis];
                if (lo > viewMin[axis] + 0.001f) back[axis] = viewMin[axis] - lo;
                else if (hi < viewMax[axis] - 0.001f) back[axis] = viewMax[axis] - hi;
            }
            return back;
        }

        /// <summary>Moves the content (along the enabled axes only) and reports the move.</summary>
        private void MoveContent(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            if (position == content.anchoredPosition) return;
            content.anchoredPosition = position;
            Report();
        }

        private void Report()
        {
            lastPosition = content.anchoredPosition;
            lastContentSize = content.rect.size;
            lastViewSize = View.rect.size;
            reported = true;
            onValueChanged.Invoke(new Vector2(GetNormalized(0), GetNormalized(1)));
        }

        // ---- pointer ----
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive()) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, eventData.pressEventCamera, out pointerStart);
            contentStart = content.anchoredPosition;
            dragging = true;
        }

        /// <summary>The content follows the pointer; Clamped stops it at the edges.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, eventData.pressEventCamera, out var pointer)) return;
            var position = contentStart + pointer - pointerStart;
            if (movementType == MovementType.Clamped) position += BackInside(position);
            MoveContent(position);
        }

        /// <summary>Let go: the content goes back inside the view.</summary>
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging) return;
            dragging = false;
            if (IsActive()) MoveContent(content.anchoredPosition + BackInside(content.anchoredPosition));
        }

        /// <summary>The wheel moves the content by the scroll delta (up moves it down); a one-axis scroll rect takes either wheel axis.</summary>
        public void OnScroll(PointerEventData eventData)
        {
            if (!IsActive()) return;
            var delta = new Vector2(eventData.scrollDelta.x, -eventData.scrollDelta.y);
            if (vertical && !horizontal) delta = new Vector2(0, Mathf.Abs(delta.x) > Mathf.Abs(delta.y) ? delta.x : delta.y);
            if (horizontal && !vertical) delta = new Vector2(Mathf.Abs(delta.y) > Mathf.Abs(delta.x) ? delta.y : delta.x, 0);
            var position = content.anchoredPosition + delta;
            MoveContent(position + BackInside(position));
        }

        /// <summary>Pulls the content back inside when not dragged, and reports moves made by others (code setting the content's position or size).</summary>
        protected virtual void LateUpdate()
        {
            if (content == null) return;
            if (!dragging) MoveContent(content.anchoredPosition + BackInside(content.anchoredPosition));
            if (!reported || content.anchoredPosition != lastPosition || content.rect.size != lastContentSize || View.rect.size != lastViewSize) Report();
        }

        protected override void OnDisable() => dragging = false;
    }
}
