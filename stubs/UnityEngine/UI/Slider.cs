// Stand-in for Unity's uGUI Slider and Scrollbar: value clamped (and rounded for whole numbers), onValueChanged only on change, fill/handle anchors follow the value, pointer drags set it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        protected Slider() { }

        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual float value
        {
            get => wholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        private int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        private bool Reverse => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            return wholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged?.Invoke(v);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        protected override void OnRectTransformDimensionsChange() => UpdateVisuals();

        /// <summary>A filled Image fill takes the value as fillAmount; otherwise the fill's anchors span up to it; the handle's anchors sit at it.</summary>
        private void UpdateVisuals()
        {
            float nv = normalizedValue;
            int axis = Axis;
            if (m_FillRect != null)
            {
                var img = m_FillRect.GetComponent<Image>();
                Vector2 min = Vector2.zero, max = Vector2.one;
                if (img != null && img.type == Image.Type.Filled) img.fillAmount = nv;
                else if (Reverse) min[axis] = 1 - nv;
                else max[axis] = nv;
                m_FillRect.anchorMin = min;
                m_FillRect.anchorMax = max;
            }
            if (m_HandleRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                min[axis] = max[axis] = Reverse ? 1 - nv : nv;
                m_HandleRect.anchorMin = min;
                m_HandleRect.anchorMax = max;
            }
        }

        private RectTransform ClickRect =>
            m_HandleRect != null && m_HandleRect.parent is RectTransform hp ? hp : m_FillRect != null && m_FillRect.parent is RectTransform fp ? fp : null;

        private void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            var rect = ClickRect;
            if (rect == null || rect.rect.size[Axis] <= 0) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, cam, out var local)) return;
            local -= rect.rect.position;
            float v = Mathf.Clamp01(local[Axis] / rect.rect.size[Axis]);
            normalizedValue = Reverse ? 1f - v : v;
        }

        private bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            float step = wholeNumbers ? 1f : (maxValue - minValue) * 0.1f;
            bool horizontal = Axis == 0;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left when horizontal: value += Reverse ? step : -step; break;
                case MoveDirection.Right when horizontal: value += Reverse ? -step : step; break;
                case MoveDirection.Down when !horizontal: value += Reverse ? step : -step; break;
                case MoveDirection.Up when !horizontal: value += Reverse ? -step : step; break;
                default: base.OnMove(eventData); break;
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;

        public void SetDirection(Direction direction, bool includeRectLayouts) => this.direction = direction;
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        protected Scrollbar() { }

        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float size { get => m_Size; set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public int numberOfSteps { get => m_NumberOfSteps; set { m_NumberOfSteps = Mathf.Clamp(value, 0, 11); Set(m_Value); UpdateVisuals(); } }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set => Set(value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        private bool Reverse => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private void Set(float input, bool sendCallback = true)
        {
            float old = value;
            m_Value = Mathf.Clamp01(input);
            if (old == value) return;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged?.Invoke(value);
        }

        private void UpdateVisuals()
        {
            if (m_HandleRect == null) return;
            Vector2 min = Vector2.zero, max = Vector2.one;
            float movement = Mathf.Clamp01(value) * (1 - size);
            if (Reverse)
            {
                min[Axis] = 1 - movement - size;
                max[Axis] = 1 - movement;
            }
            else
            {
                min[Axis] = movement;
                max[Axis] = movement + size;
            }
            m_HandleRect.anchorMin = min;
            m_HandleRect.anchorMax = max;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        private RectTransform container => m_HandleRect != null ? m_HandleRect.parent as RectTransform : null;

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            var rect = container;
            if (rect == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, eventData.pressEventCamera, out var local)) return;
            var r = rect.rect;
            float remaining = r.size[Axis] * (1 - size);
            if (remaining <= 0) return;
            float pos = local[Axis] - r.position[Axis] - r.size[Axis] * size * 0.5f;
            float v = Mathf.Clamp01(pos / remaining);
            value = Reverse ? 1 - v : v;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;

        public void SetDirection(Direction direction, bool includeRectLayouts) => this.direction = direction;
    }
}
