// Stand-in for Unity's uGUI Toggle and ToggleGroup: isOn notifies onValueChanged when it changes; in a group, turning one on turns the others off, and a group that may not be all off keeps one on.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }

        private bool on;
        private ToggleGroup inGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>The check mark graphic (kept; nothing is drawn).</summary>
        public Graphic graphic { get; set; }

        /// <summary>Joining a group while on turns the group's other toggles off.</summary>
        public ToggleGroup group
        {
            get => inGroup;
            set
            {
                if (inGroup != null) inGroup.Leave(this);
                inGroup = value;
                if (inGroup == null || !IsActive()) return;
                inGroup.Join(this);
                if (on) inGroup.TurnOthersOff(this, true);
            }
        }

        /// <summary>The group when both it and the toggle are active (only then does it rule).</summary>
        private ToggleGroup ActiveGroup => inGroup != null && inGroup.IsActive() && IsActive() ? inGroup : null;

        private void Set(bool value, bool notify)
        {
            if (on == value) return;
            var g = ActiveGroup;
            if (!value && g != null && !g.allowSwitchOff && !g.AnyOnBut(this)) return;
            on = value;
            if (value && g != null) g.TurnOthersOff(this, notify);
            if (notify) onValueChanged?.Invoke(value);
        }

        public void OnPointerClick(PointerEventData eventData) => Flip();

        public void OnSubmit(BaseEventData eventData) => Flip();

        private void Flip()
        {
            if (Usable) isOn = !isOn;
        }

        protected override void OnEnable()
        {
            if (inGroup != null) inGroup.Join(this);
        }

        protected override void OnDisable()
        {
            if (inGroup != null) inGroup.Leave(this);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [System.NonSerialized] private readonly List<Toggle> members = new List<Toggle>();

        /// <summary>Whether every toggle of the group may be off; when not, the first one is turned on at start.</summary>
        public bool allowSwitchOff { get; set; }

        internal void Join(Toggle toggle)
        {
            if (!members.Contains(toggle)) members.Add(toggle);
        }

        internal void Leave(Toggle toggle) => members.Remove(toggle);

        internal bool AnyOnBut(Toggle toggle) => members.Exists(t => t != toggle && t.isOn);

        internal void TurnOthersOff(Toggle toggle, bool notify)
        {
            foreach (var t in members.ToArray())
                if (t != toggle)
                {
                    if (notify) t.isOn = false;
                    else t.SetIsOnWithoutNotify(false);
                }
        }

        protected override void Start()
        {
            if (!allowSwitchOff && members.Count > 0 && !members.Exists(t => t.isOn)) members[0].isOn = true;
        }
    }
}
