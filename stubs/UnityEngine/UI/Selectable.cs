// Stand-in for Unity's uGUI Selectable with Navigation, ColorBlock, SpriteState and AnimationTriggers: interactable state (with parent CanvasGroups), pointer/selection state and its colour or sprite transition.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private bool m_WrapAround;
        [SerializeField] private Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic, m_WrapAround = false };

        public bool Equals(Navigation other) =>
            mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
    }

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] private Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_SelectedColor, m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier, m_FadeDuration;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color32(255, 255, 255, 255),
            m_HighlightedColor = new Color32(245, 245, 245, 255),
            m_PressedColor = new Color32(200, 200, 200, 255),
            m_SelectedColor = new Color32(245, 245, 245, 255),
            m_DisabledColor = new Color32(200, 200, 200, 128),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f,
        };

        public bool Equals(ColorBlock o) =>
            normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor && selectedColor == o.selectedColor &&
            disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;

        public override bool Equals(object obj) => obj is ColorBlock c && Equals(c);
        public override int GetHashCode() => normalColor.GetHashCode();
        public static bool operator ==(ColorBlock a, ColorBlock b) => a.Equals(b);
        public static bool operator !=(ColorBlock a, ColorBlock b) => !a.Equals(b);
    }

    [Serializable]
    public struct SpriteState : IEquatable<SpriteState>
    {
        [SerializeField] private Sprite m_HighlightedSprite, m_PressedSprite, m_SelectedSprite, m_DisabledSprite;

        public Sprite highlightedSprite { get => m_HighlightedSprite; set => m_HighlightedSprite = value; }
        public Sprite pressedSprite { get => m_PressedSprite; set => m_PressedSprite = value; }
        public Sprite selectedSprite { get => m_SelectedSprite; set => m_SelectedSprite = value; }
        public Sprite disabledSprite { get => m_DisabledSprite; set => m_DisabledSprite = value; }

        public bool Equals(SpriteState o) =>
            highlightedSprite == o.highlightedSprite && pressedSprite == o.pressedSprite && selectedSprite == o.selectedSprite && disabledSprite == o.disabledSprite;
    }

    [Serializable]
    public class AnimationTriggers
    {
        [SerializeField] private string m_NormalTrigger = "Normal", m_HighlightedTrigger = "Highlighted", m_PressedTrigger = "Pressed",
            m_SelectedTrigger = "Selected", m_DisabledTrigger = "Disabled";

        public string normalTrigger { get => m_NormalTrigger; set => m_NormalTrigger = value; }
        public string highlightedTrigger { get => m_HighlightedTrigger; set => m_HighlightedTrigger = value; }
        public string pressedTrigger { get => m_PressedTrigger; set => m_PressedTrigger = value; }
        public string selectedTrigger { get => m_SelectedTrigger; set => m_SelectedTrigger = value; }
        public string disabledTrigger { get => m_DisabledTrigger; set => m_DisabledTrigger = value; }
    }

    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [NonSerialized] private bool m_EnableCalled;
        [NonSerialized] private SelectionState m_LastState = (SelectionState)(-1);

        public static Selectable[] allSelectablesArray => s_Selectables.ToArray();
        public static int allSelectableCount => s_Selectables.Count;
        [Obsolete] public static List<Selectable> allSelectables => new List<Selectable>(s_Selectables);

        public static int AllSelectablesNoAlloc(Selectable[] selectables)
        {
            int n = Math.Min(selectables.Length, s_Selectables.Count);
            for (int i = 0; i < n; i++) selectables[i] = s_Selectables[i];
            return n;
        }

        public Navigation navigation { get => m_Navigation; set { m_Navigation = value; OnSetProperty(); } }
        public Transition transition { get => m_Transition; set { m_Transition = value; OnSetProperty(); } }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
        public SpriteState spriteState { get => m_SpriteState; set { m_SpriteState = value; OnSetProperty(); } }
        public AnimationTriggers animationTriggers { get => m_AnimationTriggers; set { m_AnimationTriggers = value; OnSetProperty(); } }
        public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; OnSetProperty(); } }
        public Image image { get => m_TargetGraphic as Image; set => targetGraphic = value; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }

        /// <summary>Its own flag and every enabled CanvasGroup above it, up to and including one that ignores its parents.</summary>
        public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction(transform);

        internal static bool GroupsAllowInteraction(Transform from)
        {
            for (var t = from; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) break;
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            if (m_EnableCalled) return;
            base.OnEnable();
            s_Selectables.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
            m_EnableCalled = true;
        }

        protected override void OnDisable()
        {
            if (!m_EnableCalled) return;
            s_Selectables.Remove(this);
            InstantClearState();
            base.OnDisable();
            m_EnableCalled = false;
        }

        protected override void OnCanvasGroupChanged() => OnSetProperty();

        protected override void OnDidApplyAnimationProperties() => OnSetProperty();

        private void OnSetProperty()
        {
            if (m_EnableCalled) DoStateTransition(currentSelectionState, false);
        }

        protected virtual void InstantClearState()
        {
            isPointerInside = isPointerDown = hasSelection = false;
            if (m_Transition == Transition.ColorTint) StartColorTween(Color.white, true);
            else if (m_Transition == Transition.SpriteSwap) DoSpriteSwap(null);
            m_LastState = (SelectionState)(-1);
        }

        /// <summary>Applies the state's colour tint or sprite at once.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy) return;
            m_LastState = state;
            Color tint;
            Sprite sprite;
            switch (state)
            {
                case SelectionState.Highlighted: tint = m_Colors.highlightedColor; sprite = m_SpriteState.highlightedSprite; break;
                case SelectionState.Pressed: tint = m_Colors.pressedColor; sprite = m_SpriteState.pressedSprite; break;
                case SelectionState.Selected: tint = m_Colors.selectedColor; sprite = m_SpriteState.selectedSprite; break;
                case SelectionState.Disabled: tint = m_Colors.disabledColor; sprite = m_SpriteState.disabledSprite; break;
                default: tint = m_Colors.normalColor; sprite = null; break;
            }
            if (m_Transition == Transition.ColorTint) StartColorTween(tint * m_Colors.colorMultiplier, instant);
            else if (m_Transition == Transition.SpriteSwap) DoSpriteSwap(sprite);
        }

        private void StartColorTween(Color target, bool instant)
        {
            if (m_TargetGraphic == null) return;
            m_TargetGraphic.CrossFadeColor(target, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        private void DoSpriteSwap(Sprite s)
        {
            if (image == null) return;
            image.overrideSprite = s;
        }

        private void Evaluate()
        {
            if (!IsActive()) return;
            DoStateTransition(currentSelectionState, false);
        }

        // ---- navigation ----
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            var localDir = Quaternion.Inverse(transform.rotation) * dir;
            var pos = transform.TransformPoint(EdgePoint(transform as RectTransform, localDir));
            float best = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (var sel in s_Selectables)
            {
                if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                var rt = sel.transform as RectTransform;
                Vector3 centre = rt != null ? (Vector3)rt.rect.center : Vector3.zero;
                var v = sel.transform.TransformPoint(centre) - pos;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best)
                {
                    best = score;
                    bestPick = sel;
                }
            }
            return bestPick;
        }

        private static Vector3 EdgePoint(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            var r = rect.rect;
            return r.center + Vector2.Scale(r.size, dir * 0.5f);
        }

        private Selectable Find(Selectable explicitPick, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitPick;
            return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
        }

        public virtual Selectable FindSelectableOnLeft() => Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        // ---- pointer and selection ----
        protected bool IsHighlighted() => IsActive() && IsInteractable() && isPointerInside && !isPointerDown && !hasSelection;
        protected bool IsPressed() => IsActive() && IsInteractable() && isPointerDown;

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            Evaluate();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            Evaluate();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            Evaluate();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            Evaluate();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            Evaluate();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            Evaluate();
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
