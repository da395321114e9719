// Stand-in for Unity's uGUI event data: what the handlers are given (BaseEventData, PointerEventData) and what a raycast finds (RaycastResult).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>Screen position of the pointer, in pixels from the bottom left.</summary>
        public Vector2 position { get; set; }

        /// <summary>How far the pointer moved since the last event.</summary>
        public Vector2 delta { get; set; }

        public Vector2 scrollDelta { get; set; }

        public InputButton button { get; set; } = InputButton.Left;

        /// <summary>Every canvas here is a screen-space overlay, which converts points without a camera.</summary>
        public Camera pressEventCamera => null;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;

        /// <summary>Sort keys: the canvas's sortingOrder, the raycaster's place among the raycasters, the graphic's draw position in its canvas.</summary>
        internal int sortingOrder, raycaster, depth;
    }
}
