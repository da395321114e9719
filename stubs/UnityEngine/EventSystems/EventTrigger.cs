// Stand-in for Unity's uGUI EventTrigger: calls the entries registered for the pointer-down, pointer-up and end-drag events it receives.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerDown, PointerUp, EndDrag }

    /// <summary>
    /// Only pointer down, pointer up and end drag are handled here. Unity's EventTrigger also
    /// handles enter, exit, click, drag, scroll, select and others.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEndDragHandler
    {
        [System.Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerDown;
            public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }

        public List<Entry> triggers { get; } = new List<Entry>();

        private void Run(EventTriggerType type, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == type) entry.callback.Invoke(eventData);
        }

        public void OnPointerDown(PointerEventData eventData) => Run(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => Run(EventTriggerType.PointerUp, eventData);
        public void OnEndDrag(PointerEventData eventData) => Run(EventTriggerType.EndDrag, eventData);
    }
}
