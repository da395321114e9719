// Stand-in for Unity's uGUI InputField: text with validation and character limit, onValueChanged on change, onSubmit/onEndEdit when editing ends; the label and placeholder follow the text.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7,
        NintendoNetworkAccount = 8, Social = 9, Search = 10, DecimalPad = 11, OneTimeCode = 12
    }
}

namespace UnityEngine.UI
{
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        public enum CharacterValidation { None = 0, Integer = 1, Decimal = 2, Alphanumeric = 3, Name = 4, EmailAddress = 5 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private bool m_HideMobileInput;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private EndEditEvent m_OnDidEndEdit = new EndEditEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] private bool m_CustomCaretColor;
        [SerializeField] private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private float m_CaretBlinkRate = 0.85f;
        [SerializeField] private int m_CaretWidth = 1;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private bool m_ShouldActivateOnSelect = true;
        [NonSerialized] private OnValidateInput m_OnValidateInput;
        [NonSerialized] private bool m_AllowInput;
        [NonSerialized] private string m_OriginalText = "";
        [NonSerialized] private bool m_WasCanceled;
        [NonSerialized] private bool m_TypedSinceFocus;
        [NonSerialized] protected int m_CaretPosition, m_CaretSelectPosition;

        protected InputField() { }

        // ---- text ----
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Cleans the value (line breaks on one-line fields, validation, character limit) and notifies when it changed.</summary>
        protected void SetText(string value, bool sendCallback = true)
        {
            if (text == value) return;
            value ??= "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            string result;
            if (onValidateInput != null || characterValidation != CharacterValidation.None)
            {
                var sb = new StringBuilder();
                var validator = onValidateInput ?? Validate;
                foreach (var ch in value)
                {
                    if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit) break;
                    char c = validator(sb.ToString(), sb.Length, ch);
                    if (c != 0) sb.Append(c);
                }
                result = sb.ToString();
            }
            else result = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            if (result == m_Text) return;
            m_Text = result;
            m_CaretPosition = m_CaretSelectPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            if (sendCallback) SendOnValueChanged();
            UpdateLabel();
        }

        public bool isFocused => m_AllowInput;
        public bool wasCanceled => m_WasCanceled;
        public bool multiLine => m_LineType == LineType.MultiLineNewline || m_LineType == LineType.MultiLineSubmit;
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool shouldHideMobileInput { get => m_HideMobileInput; set => m_HideMobileInput = value; }
        public bool shouldActivateOnSelect { get => m_ShouldActivateOnSelect; set => m_ShouldActivateOnSelect = value; }
        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; UpdateLabel(); } }
        public float caretBlinkRate { get => m_CaretBlinkRate; set => m_CaretBlinkRate = value; }
        public int caretWidth { get => m_CaretWidth; set => m_CaretWidth = value; }
        public Color caretColor { get => m_CustomCaretColor ? m_CaretColor : textComponent != null ? textComponent.color : Color.black; set => m_CaretColor = value; }
        public bool customCaretColor { get => m_CustomCaretColor; set => m_CustomCaretColor = value; }
        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }

        public Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text.Substring(0, m_CharacterLimit));
            }
        }

        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public EndEditEvent onEndEdit { get => m_OnDidEndEdit; set => m_OnDidEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        [Obsolete] public OnChangeEvent onValueChange { get => onValueChanged; set => onValueChanged = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }

        public int caretPosition
        {
            get => m_CaretSelectPosition;
            set { selectionAnchorPosition = value; selectionFocusPosition = value; }
        }

        public int selectionAnchorPosition { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionFocusPosition { get => m_CaretSelectPosition; set => m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }

        // ---- content type ----
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                EnforceContentType();
            }
        }

        public LineType lineType
        {
            get => m_LineType;
            set
            {
                m_LineType = value;
                if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected) m_ContentType = ContentType.Custom;
            }
        }

        public InputType inputType { get => m_InputType; set { m_InputType = value; SetToCustom(); } }
        public TouchScreenKeyboardType keyboardType { get => m_KeyboardType; set { m_KeyboardType = value; SetToCustom(); } }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set { m_CharacterValidation = value; SetToCustom(); } }

        private void SetToCustom()
        {
            if (m_ContentType != ContentType.Custom) m_ContentType = ContentType.Custom;
            UpdateLabel();
        }

        /// <summary>Sets the line type, input type, keyboard and validation a content type stands for.</summary>
        private void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard: Enforce(null, InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.Autocorrected: Enforce(null, InputType.AutoCorrect, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.IntegerNumber: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer); break;
                case ContentType.DecimalNumber: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumbersAndPunctuation, CharacterValidation.Decimal); break;
                case ContentType.Alphanumeric: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.ASCIICapable, CharacterValidation.Alphanumeric); break;
                case ContentType.Name: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NamePhonePad, CharacterValidation.Name); break;
                case ContentType.EmailAddress: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.EmailAddress, CharacterValidation.EmailAddress); break;
                case ContentType.Password: Enforce(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.Pin: Enforce(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer); break;
            }
            UpdateLabel();
        }

        private void Enforce(LineType? line, InputType input, TouchScreenKeyboardType keyboard, CharacterValidation validation)
        {
            if (line.HasValue) m_LineType = line.Value;
            m_InputType = input;
            m_KeyboardType = keyboard;
            m_CharacterValidation = validation;
        }

        /// <summary>The character as the validation lets it in at that position, or 0 when it is refused.</summary>
        protected char Validate(string text, int pos, char ch)
        {
            if (characterValidation == CharacterValidation.None || !enabled) return ch;
            switch (characterValidation)
            {
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                    bool signAllowed = pos == 0 && !text.StartsWith("-");
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && signAllowed) return ch;
                    if ((ch == '.' || ch == ',') && characterValidation == CharacterValidation.Decimal && text.IndexOfAny(new[] { '.', ',' }) < 0) return ch;
                    return (char)0;
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
                case CharacterValidation.Name:
                    if (char.IsLetter(ch))
                    {
                        bool startOfWord = pos == 0 || text[pos - 1] == ' ';
                        return startOfWord ? char.ToUpper(ch) : char.ToLower(ch);
                    }
                    if (ch == '\'' && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'' && !text.Contains("'")) return ch;
                    if (ch == ' ' && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'') return ch;
                    return (char)0;
                case CharacterValidation.EmailAddress:
                    if (ch < 128 && char.IsLetterOrDigit(ch)) return ch;
                    if (ch == '@' && text.IndexOf('@') == -1) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) return ch;
                    if (ch == '.' && pos > 0 && text[pos - 1] != '.') return ch;
                    return (char)0;
            }
            return ch;
        }

        // ---- label ----
        /// <summary>The label shows the text (asterisks for passwords); the placeholder shows only while the text is empty.</summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ForceLabelUpdate() => UpdateLabel();

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Text ??= string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            m_AllowInput = false;
            base.OnDisable();
        }

        // ---- editing ----
        /// <summary>Focuses the field at once (the engine waits a frame); the whole text is selected, so typing replaces it.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            m_AllowInput = true;
            m_OriginalText = text;
            m_WasCanceled = false;
            m_TypedSinceFocus = false;
            m_CaretPosition = 0;
            m_CaretSelectPosition = m_Text.Length;
            UpdateLabel();
        }

        /// <summary>Ends editing: restores the text when cancelled, then sends onEndEdit.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_WasCanceled) text = m_OriginalText;
            m_CaretPosition = m_CaretSelectPosition = 0;
            SendOnEndEdit();
            UpdateLabel();
        }

        /// <summary>Types one character as a keyboard would: the first one replaces the selected text; validation and the limit apply.</summary>
        internal bool TypeChar(char ch)
        {
            if (!m_AllowInput || m_ReadOnly) return false;
            string baseText = m_TypedSinceFocus ? m_Text : "";
            m_TypedSinceFocus = true;
            if (ch == '\n' || ch == '\r')
            {
                if (m_LineType != LineType.MultiLineNewline) return false;
                ch = '\n';
            }
            if (m_CharacterLimit > 0 && baseText.Length >= m_CharacterLimit)
            {
                if (baseText != m_Text) SetText(baseText);
                return false;
            }
            var validator = onValidateInput ?? (characterValidation != CharacterValidation.None ? Validate : (OnValidateInput)null);
            if (validator != null) ch = validator(baseText, baseText.Length, ch);
            if (ch == 0)
            {
                if (baseText != m_Text) SetText(baseText);
                return false;
            }
            var before = m_Text;
            m_Text = baseText + ch;
            m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
            if (m_Text != before) SendOnValueChanged();
            UpdateLabel();
            return true;
        }

        /// <summary>Clears the selected (whole) text, as Backspace right after focusing does.</summary>
        internal void ClearByTyping()
        {
            if (!m_AllowInput || m_ReadOnly) return;
            m_TypedSinceFocus = true;
            if (m_Text.Length == 0) return;
            m_Text = "";
            m_CaretPosition = m_CaretSelectPosition = 0;
            SendOnValueChanged();
            UpdateLabel();
        }

        internal void Cancel()
        {
            m_WasCanceled = true;
            DeactivateInputField();
        }

        protected void SendOnValueChanged() => m_OnValueChanged?.Invoke(text);
        protected void SendOnEndEdit() => m_OnDidEndEdit?.Invoke(m_Text);
        protected void SendOnSubmit() => m_OnSubmit?.Invoke(m_Text);

        /// <summary>Submits (onSubmit) and ends editing (onEndEdit), as Enter on a one-line field does.</summary>
        internal void Submit()
        {
            if (!m_AllowInput) return;
            SendOnSubmit();
            DeactivateInputField();
        }

        public void MoveTextEnd(bool shift) { m_CaretSelectPosition = m_Text.Length; if (!shift) m_CaretPosition = m_CaretSelectPosition; }
        public void MoveTextStart(bool shift) { m_CaretSelectPosition = 0; if (!shift) m_CaretPosition = 0; }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (shouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) ActivateInputField();
        }

        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
