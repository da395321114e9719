// Stand-in for Unity's uGUI Selectable: the base of the controls, interactable unless it or an enabled CanvasGroup above it says no.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>The graphic that shows the control's state; the object's own Graphic when none is set.</summary>
        public Graphic targetGraphic { get; set; }

        public bool IsInteractable() => interactable && CanvasGroup.Allow(transform, g => g.interactable);

        /// <summary>True when the control is active and interactable: what a click, a drag or typing needs.</summary>
        internal bool Usable => IsActive() && IsInteractable();

        protected override void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }
    }
}
