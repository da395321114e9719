/*
 * Adds an axis variant of the binding row: a signed value is split across two sliders, and a
 * non-negative integer ignore amount is edited and stored on a JoystickBinding. SetupBinding
 * expects its binding to be a JoystickBinding.
 */
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.Foundation;

namespace Drone
{
    /// <summary>
    /// 设置面板摇杆设置
    /// </summary>
    public class JoystickBindingItem : InputBindingItem
    {
        public Slider leftSlider;
        public Slider rightSlider;
        public InputField ignoreIF;

        private int _ignoreValue;

        /// <summary>
        /// A positive value fills the right slider and a negative one fills the left with its
        /// magnitude. The label shows the value times 100, rounded: -0.456 puts 0.456 on the left
        /// slider and shows "-46".
        /// </summary>
        public override float Value
        {
            get => _value;
            set
            {
                _value = value;
                if (value > 0)
                {
                    leftSlider.value = 0;
                    rightSlider.value = value;
                }
                else if (value < 0)
                {
                    leftSlider.value = -value;
                    rightSlider.value = 0;
                }
                else
                {
                    leftSlider.value = 0;
                    rightSlider.value = 0;
                }

                valueLabel.text = $"{Mathf.RoundToInt(value * 100)}";
            }
        }

        public int IgnoreValue
        {
            get => _ignoreValue;
            set
            {
                _ignoreValue = value;
                ignoreIF.SetTextWithoutNotify(value.ToString());
            }
        }

        protected override void Start()
        {
            base.Start();

            // Both events apply the text, so each keystroke updates the binding. The IgnoreValue
            // setter writes the cleaned number back at once, so typing "-5" becomes "0".
            ignoreIF.onValueChanged.AddListener(OnIgnoreInputChange);
            ignoreIF.onEndEdit.AddListener(OnIgnoreInputChange);
        }

        public override void SetupBinding(InputBinding binding)
        {
            base.SetupBinding(binding);

            IgnoreValue = (InputBinding as JoystickBinding).ignore;
        }

        /// <summary>
        /// Empty, unparsable and negative text all give 0, and "12" gives 12.
        /// </summary>
        private int GetIgnoreValue(string txt)
        {
            if (txt.IsNullOrEmpty())
            {
                return 0;
            }

            int.TryParse(txt, out var value);
            value = (value > 0) ? value : 0;
            return value;
        }

        private void OnIgnoreInputChange(string txt)
        {
            var value = GetIgnoreValue(txt);

            IgnoreValue = value;
            // The field and text are updated even when no binding is set, so the binding is left
            // untouched in that case.
            if (InputBinding == null)
            {
                return;
            }

            (InputBinding as JoystickBinding).ignore = value;
        }

        /// <summary>
        /// Clears the displayed ignore amount only; the JoystickBinding's ignore field keeps its
        /// value.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();

            IgnoreValue = 0;
        }
    }
}
