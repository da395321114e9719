// Stand-in for Unity's uGUI EventSystem: the current one, the selection (OnDeselect/OnSelect) and raycasts through the enabled GraphicRaycasters; pointer input itself comes from Stubs.UI.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        [System.NonSerialized] private GameObject selection;
        [System.NonSerialized] private bool selecting;

        /// <summary>The first enabled event system.</summary>
        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;

        public GameObject currentSelectedGameObject => selection;

        public int pixelDragThreshold { get; set; } = 10;

        public bool sendNavigationEvents { get; set; } = true;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>OnDeselect to the old selection, then OnSelect to the new one; a call made while selecting is ignored.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData eventData)
        {
            if (selecting || selected == selection) return;
            selecting = true;
            try
            {
                eventData ??= new BaseEventData(this);
                var old = selection;
                selection = selected;
                ExecuteEvents.Execute(old, eventData, ExecuteEvents.deselectHandler);
                ExecuteEvents.Execute(selected, eventData, ExecuteEvents.selectHandler);
            }
            finally { selecting = false; }
        }

        /// <summary>The hits of every enabled raycaster, topmost first: higher canvas sortingOrder, then the later raycaster, then the later graphic in the hierarchy.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var raycasters = GraphicRaycaster.Enabled;
            for (int i = 0; i < raycasters.Count; i++) raycasters[i].Raycast(eventData.position, i, raycastResults);
            raycastResults.Sort((a, b) =>
                a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) :
                a.raycaster != b.raycaster ? b.raycaster.CompareTo(a.raycaster) : b.depth.CompareTo(a.depth));
        }

        /// <summary>What Stubs.UI.PointerOverGameObject says (false unless a test sets it).</summary>
        public bool IsPointerOverGameObject() => Stubs.UI.PointerOverGameObject;

        protected override void OnEnable() => enabledSystems.Add(this);

        protected override void OnDisable() => enabledSystems.Remove(this);
    }
}
