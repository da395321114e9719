// Stand-in for Unity's uGUI InputField: text that notifies onValueChanged when it changes, kept to what its content type lets in; its label shows it (as asterisks for a password) and its placeholder only while it is empty; clicked or selected it takes typing (Stubs.UI.Type), and ending the edit sends onEndEdit.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        public enum ContentType { Standard, Alphanumeric, IntegerNumber, EmailAddress, Password }

        private string value = "";
        private ContentType content;
        private Text label;
        private Graphic hint;
        [System.NonSerialized] private bool focused, typed;

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();

        public string text
        {
            get => value;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public ContentType contentType
        {
            get => content;
            set { content = value; Show(); }
        }

        /// <summary>The label that shows the text.</summary>
        public Text textComponent
        {
            get => label;
            set { label = value; Show(); }
        }

        /// <summary>Shown only while the text is empty.</summary>
        public Graphic placeholder
        {
            get => hint;
            set { hint = value; Show(); }
        }

        private void SetText(string input, bool notify)
        {
            var kept = "";
            foreach (var c in input ?? "")
                if (Accepts(kept, c)) kept += c;
            if (kept == value) return;
            value = kept;
            Show();
            if (notify) onValueChanged.Invoke(value);
        }

        /// <summary>Whether the content type lets the character in after the text: digits (and a leading minus) for IntegerNumber, ASCII letters and digits for Alphanumeric, those plus one @ and the address symbols for EmailAddress.</summary>
        private bool Accepts(string before, char c)
        {
            bool asciiLetterOrDigit = c < 128 && char.IsLetterOrDigit(c);
            switch (content)
            {
                case ContentType.IntegerNumber: return char.IsDigit(c) && c < 128 || c == '-' && before.Length == 0;
                case ContentType.Alphanumeric: return asciiLetterOrDigit;
                case ContentType.EmailAddress: return asciiLetterOrDigit || c == '@' && !before.Contains("@") || "!#$%&'*+-/=?^_`{|}~.".IndexOf(c) >= 0;
                default: return c != '\n' && c != '\r';
            }
        }

        private void Show()
        {
            if (label != null) label.text = content == ContentType.Password ? new string('*', value.Length) : value;
            if (hint != null) hint.enabled = value.Length == 0;
        }

        // ---- editing, driven by Stubs.UI ----
        internal bool isFocused => focused;

        /// <summary>Focuses the field with its whole text selected, so the first typed character replaces it.</summary>
        internal void ActivateInputField()
        {
            if (!Usable || focused) return;
            focused = true;
            typed = false;
        }

        /// <summary>Ends the edit: onEndEdit with the text.</summary>
        internal void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(value);
        }

        /// <summary>One key press: a character the field takes goes after the text (replacing it on the first key); one it refuses is dropped.</summary>
        internal void TypeChar(char c)
        {
            var before = typed ? value : "";
            if (!focused || !Accepts(before, c)) return;
            typed = true;
            SetText(before + c, true);
        }

        /// <summary>Backspace right after focusing: the selected (whole) text goes.</summary>
        internal void ClearByTyping()
        {
            if (!focused) return;
            typed = true;
            SetText("", true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Usable) return;
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(gameObject, eventData);
            ActivateInputField();
        }

        public void OnSelect(BaseEventData eventData) => ActivateInputField();

        public void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        protected override void OnEnable() => Show();

        protected override void OnDisable() => focused = false;
    }
}
