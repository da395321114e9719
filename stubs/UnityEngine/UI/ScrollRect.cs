// Stand-in for Unity's uGUI ScrollRect: content moved by drags, scrolls and the normalized-position setters (0 = bottom/left, 1 = top/right), kept inside the view when Clamped or Elastic, onValueChanged when it moves.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ILayoutElement, ILayoutGroup
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }

        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollbarVisibility m_HorizontalScrollbarVisibility;
        [SerializeField] private ScrollbarVisibility m_VerticalScrollbarVisibility;
        [SerializeField] private float m_HorizontalScrollbarSpacing;
        [SerializeField] private float m_VerticalScrollbarSpacing;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [NonSerialized] private Vector2 m_PointerStartLocalCursor, m_ContentStartPosition, m_Velocity, m_PrevPosition, m_FramePosition;
        [NonSerialized] private bool m_Dragging, m_HasPrev;
        [NonSerialized] private Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax, m_PrevViewMin, m_PrevViewMax, m_PrevContentMin, m_PrevContentMax;

        protected ScrollRect() { }

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get => m_HorizontalScrollbarVisibility; set => m_HorizontalScrollbarVisibility = value; }
        public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set => m_VerticalScrollbarVisibility = value; }
        public float horizontalScrollbarSpacing { get => m_HorizontalScrollbarSpacing; set => m_HorizontalScrollbarSpacing = value; }
        public float verticalScrollbarSpacing { get => m_VerticalScrollbarSpacing; set => m_VerticalScrollbarSpacing = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        public Scrollbar horizontalScrollbar
        {
            get => m_HorizontalScrollbar;
            set
            {
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                m_HorizontalScrollbar = value;
                if (m_HorizontalScrollbar != null && isActiveAndEnabled) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
        }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set
            {
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar != null && isActiveAndEnabled) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        public RectTransform rectTransform => (RectTransform)transform;

        // ---- bounds (in the view rect's space) ----
        protected void UpdateBounds()
        {
            var vr = viewRect.rect;
            m_ViewMin = vr.min;
            m_ViewMax = vr.max;
            if (m_Content == null)
            {
                m_ContentMin = m_ViewMin;
                m_ContentMax = m_ViewMax;
                return;
            }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var toView = viewRect.worldToLocalMatrix;
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (var c in corners)
            {
                Vector2 p = toView.MultiplyPoint3x4(c);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            // A content smaller than the view counts as view-sized, placed by its pivot.
            Vector2 size = max - min, centre = (min + max) * 0.5f, viewSize = m_ViewMax - m_ViewMin, pivot = m_Content.pivot;
            for (int a = 0; a < 2; a++)
            {
                float excess = viewSize[a] - size[a];
                if (excess <= 0) continue;
                centre[a] -= excess * (pivot[a] - 0.5f);
                size[a] = viewSize[a];
            }
            m_ContentMin = centre - size * 0.5f;
            m_ContentMax = centre + size * 0.5f;
        }

        /// <summary>How far the content (moved by delta) must shift back to stay inside the view.</summary>
        private Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            Vector2 min = m_ContentMin + delta, max = m_ContentMax + delta;
            if (m_Horizontal)
            {
                if (m_ViewMin.x - min.x < -0.001f) offset.x = m_ViewMin.x - min.x;
                else if (m_ViewMax.x - max.x > 0.001f) offset.x = m_ViewMax.x - max.x;
            }
            if (m_Vertical)
            {
                if (m_ViewMax.y - max.y > 0.001f) offset.y = m_ViewMax.y - max.y;
                else if (m_ViewMin.y - min.y < -0.001f) offset.y = m_ViewMin.y - min.y;
            }
            return offset;
        }

        private static float RubberDelta(float overStretching, float viewSize) =>
            (1 - 1 / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretching);

        // ---- normalized position ----
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        private void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
        private void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

        /// <summary>Where the view sits along the hidden part of the content; with nothing hidden, 1 when the content starts below/left of the view, else 0.</summary>
        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float contentSize = m_ContentMax[axis] - m_ContentMin[axis], viewSize = m_ViewMax[axis] - m_ViewMin[axis];
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
                return m_ViewMin[axis] > m_ContentMin[axis] ? 1 : 0;
            return (m_ViewMin[axis] - m_ContentMin[axis]) / (contentSize - viewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float hidden = (m_ContentMax[axis] - m_ContentMin[axis]) - (m_ViewMax[axis] - m_ViewMin[axis]);
            float contentMin = m_ViewMin[axis] - value * hidden;
            var lp = m_Content.localPosition;
            float newLocal = lp[axis] + contentMin - m_ContentMin[axis];
            if (Mathf.Abs(lp[axis] - newLocal) > 0.01f)
            {
                lp[axis] = newLocal;
                m_Content.localPosition = lp;
                m_Velocity[axis] = 0;
                UpdateBounds();
                Moved();
            }
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (m_Content == null) return;
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position == m_Content.anchoredPosition) return;
            m_Content.anchoredPosition = position;
            UpdateBounds();
            Moved();
        }

        /// <summary>Raises onValueChanged with the new normalized position and brings the scrollbars along.</summary>
        private void Moved()
        {
            if (m_Content == null) return;
            UpdateScrollbars();
            m_PrevPosition = m_Content.anchoredPosition;
            m_PrevViewMin = m_ViewMin;
            m_PrevViewMax = m_ViewMax;
            m_PrevContentMin = m_ContentMin;
            m_PrevContentMax = m_ContentMax;
            m_HasPrev = true;
            m_OnValueChanged?.Invoke(normalizedPosition);
        }

        private void UpdateScrollbars()
        {
            UpdateBounds();
            Vector2 contentSize = m_ContentMax - m_ContentMin, viewSize = m_ViewMax - m_ViewMin;
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.size = contentSize.x > 0 ? Mathf.Clamp01(viewSize.x / contentSize.x) : 1;
                m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.size = contentSize.y > 0 ? Mathf.Clamp01(viewSize.y / contentSize.y) : 1;
                m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
            }
        }

        public virtual void StopMovement() => m_Velocity = Vector2.zero;

        // ---- pointer ----
        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            UpdateBounds();
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_FramePosition = m_Content != null ? m_Content.anchoredPosition : Vector2.zero;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        /// <summary>Moves the content with the pointer along the enabled axes; Clamped stops at the edges, Elastic stretches past them.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out var localCursor)) return;
            UpdateBounds();
            var position = m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor);
            var offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                if (offset.x != 0) position.x -= RubberDelta(offset.x, m_ViewMax.x - m_ViewMin.x);
                if (offset.y != 0) position.y -= RubberDelta(offset.y, m_ViewMax.y - m_ViewMin.y);
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            UpdateBounds();
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0;
            }
            var position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        // ---- lifecycle ----
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        /// <summary>Glides with the inertia after a drag, pulls the content back inside the view when not dragged, and reports moves made by others.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            UpdateBounds();
            float dt = Time.unscaledDeltaTime;
            var offset = CalculateOffset(Vector2.zero);
            if (m_Dragging && m_Inertia && dt > 0)
                m_Velocity = Vector2.Lerp(m_Velocity, (m_Content.anchoredPosition - m_FramePosition) / dt, dt * 10);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                var position = m_Content.anchoredPosition;
                for (int a = 0; a < 2; a++)
                {
                    if (m_MovementType != MovementType.Unrestricted && offset[a] != 0)
                    {
                        position[a] += offset[a];
                        m_Velocity[a] = 0;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[a] *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(m_Velocity[a]) < 1) m_Velocity[a] = 0;
                        position[a] += m_Velocity[a] * dt;
                    }
                    else m_Velocity[a] = 0;
                }
                if (m_MovementType == MovementType.Clamped || m_MovementType == MovementType.Elastic)
                {
                    UpdateBounds();
                    position += CalculateOffset(position - m_Content.anchoredPosition);
                }
                SetContentAnchoredPosition(position);
            }
            UpdateBounds();
            if (!m_HasPrev || m_Content.anchoredPosition != m_PrevPosition || m_ViewMin != m_PrevViewMin || m_ViewMax != m_PrevViewMax ||
                m_ContentMin != m_PrevContentMin || m_ContentMax != m_PrevContentMax) Moved();
            m_FramePosition = m_Content.anchoredPosition;
        }

        // ---- layout (the scroll rect takes no part) ----
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => -1;
        public virtual float preferredWidth => -1;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => -1;
        public virtual float preferredHeight => -1;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => -1;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        public override bool IsActive() => base.IsActive() && m_Content != null;

        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }
}
