// Stand-in for Unity's uGUI Slider: a value kept between minValue and maxValue (whole when wholeNumbers), onValueChanged when it changes; pressing or dragging along the slider's rect (left to right) sets it.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        private float current, min, max = 1f;
        private bool whole;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => current;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>A new range or rounding re-applies the current value (notifying if that changes it).</summary>
        public float minValue
        {
            get => min;
            set { min = value; Set(current, true); }
        }

        public float maxValue
        {
            get => max;
            set { max = value; Set(current, true); }
        }

        public bool wholeNumbers
        {
            get => whole;
            set { whole = value; Set(current, true); }
        }

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }

        public void OnPointerDown(PointerEventData eventData) => Follow(eventData);

        public void OnDrag(PointerEventData eventData) => Follow(eventData);

        /// <summary>The pointer's place along the rect's width, from minValue at the left edge to maxValue at the right.</summary>
        private void Follow(PointerEventData eventData)
        {
            var rt = (RectTransform)transform;
            if (!Usable || rt.rect.width <= 0) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out var local)) return;
            float t = Mathf.Clamp01((local.x - rt.rect.xMin) / rt.rect.width);
            value = Mathf.Lerp(min, max, t);
        }
    }
}
