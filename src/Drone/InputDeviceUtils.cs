/*
 * Extension methods that turn the control or keyboard key picked by a binding into a float
 * reading. ReadValue gets the raw reading from ReadRawValue, scales and dead-zones it for joystick
 * bindings, then negates it for reversed bindings. NewReadValue applies the same scaling to a
 * value the caller already holds.
 */
using DroneSoccerAI;
using InControl;
using UnityEngine;

namespace Drone
{
    public static class InputDeviceUtils
    {
        public static float ReadValue(this InputDevice device, InputBinding binding)
        {
            if (!binding.IsValid) return 0;
            
            var rawValue = device.ReadRawValue(binding);
            var minValue = binding.minValue;
            var maxValue = binding.maxValue;

            if (binding is JoystickBinding joystickBinding)
            {
                // A bounds of zero returns 0 instead of dividing. Example: raw 0.2 with
                // BoundsValue 0.5 gives 0.4, and ignore 10 sets the dead zone at 0.1, so 0.4
                // passes.
                if (Mathf.Approximately(joystickBinding.BoundsValue, 0)) return 0;
                rawValue /= joystickBinding.BoundsValue;
                if (Mathf.Abs(rawValue) < joystickBinding.ignore / 100.0f) return 0;
            }

            return binding.isReverse ? -rawValue : rawValue;
        }
        
        public static float NewReadValue(this InputDevice device, InputBinding binding,float value)
        {
            var minValue = binding.minValue;
            var maxValue = binding.maxValue;

            if (binding is JoystickBinding joystickBinding)
            {
                if (Mathf.Approximately(joystickBinding.BoundsValue, 0)) return 0;
                value /= joystickBinding.BoundsValue;
                if (Mathf.Abs(value) < joystickBinding.ignore / 100.0f) return 0;

                minValue = -1;
                maxValue = 1;
            }

            // Reversing mirrors the value around the middle of the range: with min 0 and max 1,
            // 0.3 becomes 0.5 - 0.3 = 0.2. Joystick bindings use -1..1, so the result is simply
            // -value.
            return binding.isReverse ? ((maxValue + minValue) / 2) - value : value;
        }

        public static float ReadRawValue(this InputDevice device, InputBinding binding)
        {
            if (!binding.IsValid) return 0;

            if (binding.inputType == InputType.Keyboard)
            {
                return Input.GetKey(binding.keyCode) ? 1 : 0;
            }

            // An index past the device's control list reads as 0 instead of throwing.
            if (binding.index >= device.Controls.Count) return 0;

            var control = device.Controls[binding.index];
            var rawValue = control.RawValue;
            // Controls whose handle is "x" in any letter case, or contains "dpad", always read as
            // 0.
            if (control.Handle.ToLower() == "x" || control.Handle.ToLower().Contains("dpad")) return 0;

            return rawValue;
        }

        public static bool IsInputEqual(float value1, float value2)
        {
            // Readings within 0.3 of each other count as equal, e.g. 0.5 and 0.75, but not 0.5 and
            // 0.85.
            return Mathf.Abs(value1 - value2) < 0.3f;
        }
    }
}
