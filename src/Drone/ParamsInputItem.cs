/*
 * Holds one numeric setting row: a text field read as a float and clamped to [min, max] when
 * editing ends, an optional dropdown, and a reset button. The reset button reports the row to
 * whoever subscribed to onResetClick, so one handler can serve many rows.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;

namespace Drone
{
    public class ParamsInputItem : MonoBehaviour
    {
        public float min = float.MinValue;
        public float max = float.MaxValue;
        public UnityEngine.UI.Text label;
        public InputField inputField;
        public Dropdown dropdown;
        public UnityEngine.UI.Button resetBtn;
        public UnityAction<ParamsInputItem> onResetClick;

        /// <summary>
        /// Empty or unparsable text reads as 0. The setter writes three decimals without firing
        /// change events; for example, 1.5 becomes 1.500.
        /// </summary>
        public float InputValue
        {
            get
            {
                var text = inputField.text;
                if (text.IsNullOrEmpty())
                {
                    return 0;
                }
                float.TryParse(text, out var value);
                return value;
            }
            set
            {
                var text = value.ToString("0.000");
                inputField.SetTextWithoutNotify(text);
            }
        }
        public int DropDownValue
        {
            get
            {
                return dropdown.value;
            }
            set
            {
                dropdown.value = value;
            }
        }

        void Start()
        {
            resetBtn.onClick.AddListener(OnReset);
            inputField.onEndEdit.AddListener(OnEndEdit);
        }

        /// <summary>
        /// Unparsable text is taken as 0 and then clamped, and the result is rewritten in
        /// three-decimal form; for example, with max 10, an entry of 25 becomes 10.000.
        /// </summary>
        private void OnEndEdit(string text)
        {
            float.TryParse(text, out var value);
            value = Mathf.Clamp(value, min, max);
            InputValue = value;
        }

        void OnReset()
        {
            onResetClick?.Invoke(this);
        }
    }
}
