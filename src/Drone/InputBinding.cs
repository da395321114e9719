/*
 * One bound control, either a keyboard key or a handle control picked by index, with range and
 * reverse settings; Reset returns it to unbound.
 */
using System;
using UnityEngine;

namespace Drone
{
    [Serializable]
    public class InputBinding
    {
        public InputType inputType;
        public string name;
        public int index;
        public UnityEngine.KeyCode keyCode;
        public float minValue;
        public float maxValue;
        public bool isReverse;

        /// <summary>
        /// Largest magnitude of either end: min -0.8 and max 0.5 give 0.8.
        /// </summary>
        public float BoundsValue => Mathf.Max(Mathf.Abs(minValue), Mathf.Abs(maxValue));

        public bool IsValid => inputType != InputType.None;

        public virtual void Reset()
        {
            inputType = InputType.None;
            name = string.Empty;
            index = 0;
            keyCode = KeyCode.None;
            minValue = 0f;
            maxValue = 0f;
            isReverse = false;
        }

        public bool IsEqual(InputBinding item)
        {
            if (item == null) return false;

            // Keyboard bindings match on keyCode and Handle bindings on index; bindings of any
            // other type never match.
            return item.inputType == inputType && (item.keyCode == keyCode && inputType == InputType.Keyboard || item.index == index && inputType == InputType.Handle);
        }
    }
}
