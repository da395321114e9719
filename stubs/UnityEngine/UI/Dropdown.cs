// Stand-in for Unity's uGUI Dropdown: a list of options and the chosen index (onValueChanged when it changes), the caption label showing the chosen option; no popup list is built.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        private int chosen;
        private List<OptionData> list = new List<OptionData>();
        private Text caption;

        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        /// <summary>The label that shows the chosen option's text.</summary>
        public Text captionText
        {
            get => caption;
            set { caption = value; RefreshShownValue(); }
        }

        public List<OptionData> options
        {
            get => list;
            set { list = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        /// <summary>The chosen index, kept within the options (unchanged while there are none).</summary>
        public int value
        {
            get => chosen;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            if (list.Count == 0) return;
            input = Mathf.Clamp(input, 0, list.Count - 1);
            if (input == chosen) return;
            chosen = input;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(chosen);
        }

        public void AddOptions(List<OptionData> options)
        {
            list.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options) list.Add(new OptionData(s));
            RefreshShownValue();
        }

        /// <summary>No options left: the value goes back to 0 and the caption is emptied.</summary>
        public void ClearOptions()
        {
            list.Clear();
            chosen = 0;
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option's text on the caption label.</summary>
        public void RefreshShownValue()
        {
            if (caption != null) caption.text = chosen < list.Count ? list[chosen].text : "";
        }

        protected override void Start() => RefreshShownValue();
    }
}
