// Stand-in for Unity's uGUI Button: a click or a submit on an active, interactable button invokes onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [System.Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData) => Press();

        public void OnSubmit(BaseEventData eventData) => Press();

        private void Press()
        {
            if (Usable) onClick?.Invoke();
        }
    }
}
