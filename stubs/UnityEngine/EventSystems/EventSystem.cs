// Stand-in for Unity's uGUI EventSystem, raycasters and input modules: selection, raycasts through the active raycasters; input itself comes from Stubs.UI.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        public static EventSystem current
        {
            get => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            set
            {
                int i = s_EventSystems.IndexOf(value);
                if (i <= 0) return;
                s_EventSystems.RemoveAt(i);
                s_EventSystems.Insert(0, value);
            }
        }

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        [SerializeField] private int m_DragThreshold = 10;
        [NonSerialized] private GameObject m_CurrentSelected;
        [NonSerialized] private bool m_SelectionGuard;
        [NonSerialized] private BaseInputModule m_CurrentInputModule;

        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        [Obsolete] public GameObject lastSelectedGameObject => null;
        public BaseInputModule currentInputModule => m_CurrentInputModule != null ? m_CurrentInputModule : (m_CurrentInputModule = GetComponent<BaseInputModule>());
        public bool alreadySelecting => m_SelectionGuard;
        public bool isFocused => true;

        public void UpdateModules() => m_CurrentInputModule = GetComponent<BaseInputModule>();

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                pointer ??= new BaseEventData(this);
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        /// <summary>Hits of every active raycaster, the topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in BaseRaycaster.All.ToArray())
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            raycastResults.Sort(Compare);
        }

        private static int Compare(RaycastResult a, RaycastResult b)
        {
            if (a.module != b.module)
            {
                float ca = a.module != null && a.module.eventCamera != null ? a.module.eventCamera.depth : 0;
                float cb = b.module != null && b.module.eventCamera != null ? b.module.eventCamera.depth : 0;
                if (ca != cb) return cb.CompareTo(ca);
                int sa = a.module != null ? a.module.sortOrderPriority : 0, sb = b.module != null ? b.module.sortOrderPriority : 0;
                if (sa != sb) return sb.CompareTo(sa);
                int ra = a.module != null ? a.module.renderOrderPriority : 0, rb = b.module != null ? b.module.renderOrderPriority : 0;
                if (ra != rb) return rb.CompareTo(ra);
            }
            if (a.sortingLayer != b.sortingLayer) return b.sortingLayer.CompareTo(a.sortingLayer);
            if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
            if (a.depth != b.depth && a.module != null && b.module != null && a.module.rootRaycaster == b.module.rootRaycaster) return b.depth.CompareTo(a.depth);
            if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
            return a.index.CompareTo(b.index);
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        /// <summary>What Stubs.UI.PointerOverGameObject says (false unless a test or the host sets it).</summary>
        public bool IsPointerOverGameObject(int pointerId) => Stubs.UI.PointerOverGameObject;

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected);
        }

        protected virtual void Update()
        {
            if (current != this || currentInputModule == null || m_CurrentSelected == null) return;
            ExecuteEvents.Execute(m_CurrentSelected, new BaseEventData(this), ExecuteEvents.updateSelectedHandler);
        }

        public override string ToString() => "<b>Selected:</b>" + currentSelectedGameObject;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> All = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;

        public BaseRaycaster rootRaycaster
        {
            get
            {
                BaseRaycaster root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var r = t.GetComponent<BaseRaycaster>();
                    if (r != null) root = r;
                }
                return root;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!All.Contains(this)) All.Add(this);
        }

        protected override void OnDisable()
        {
            All.Remove(this);
            base.OnDisable();
        }

        public override string ToString() => "Name: " + gameObject + "\neventCamera: " + eventCamera + "\nsortOrderPriority: " + sortOrderPriority + "\nrenderOrderPriority: " + renderOrderPriority;
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        [NonSerialized] protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void DeactivateModule() { }
        public virtual void ActivateModule() { }
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;
        public virtual bool IsPointerOverGameObject(int pointerId) => eventSystem != null && eventSystem.IsPointerOverGameObject(pointerId);

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (var c in candidates)
                if (c.gameObject != null) return c;
            return new RaycastResult();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            eventSystem?.UpdateModules();
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;
        public const int kFakeTouchesId = -4;
    }

    /// <summary>Holds its settings only: pointer and keyboard events reach the UI through Stubs.UI.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        [SerializeField] private string m_HorizontalAxis = "Horizontal";
        [SerializeField] private string m_VerticalAxis = "Vertical";
        [SerializeField] private string m_SubmitButton = "Submit";
        [SerializeField] private string m_CancelButton = "Cancel";
        [SerializeField] private float m_InputActionsPerSecond = 10;
        [SerializeField] private float m_RepeatDelay = 0.5f;
        [SerializeField] private bool m_ForceModuleActive;

        public string horizontalAxis { get => m_HorizontalAxis; set => m_HorizontalAxis = value; }
        public string verticalAxis { get => m_VerticalAxis; set => m_VerticalAxis = value; }
        public string submitButton { get => m_SubmitButton; set => m_SubmitButton = value; }
        public string cancelButton { get => m_CancelButton; set => m_CancelButton = value; }
        public float inputActionsPerSecond { get => m_InputActionsPerSecond; set => m_InputActionsPerSecond = value; }
        public float repeatDelay { get => m_RepeatDelay; set => m_RepeatDelay = value; }
        public bool forceModuleActive { get => m_ForceModuleActive; set => m_ForceModuleActive = value; }

        public override void Process() { }
    }
}
