/*
 * Serializable set of bindings for one input device: four joystick axes, switch-style controls and
 * keyboard-key actions that DeviceInputController reads every frame.
 */
using System;

namespace Drone
{
    [Serializable]
    public class DeviceConfig
    {
        public string name;
        public JoystickBinding leftInputX;
        public JoystickBinding leftInputY;
        public JoystickBinding rightInputX;
        public JoystickBinding rightInputY;
        public InputBinding viewSwitch;
        public InputBinding fpvModeSwitch;
        public InputBinding motorSwitch;
        public InputBinding resetPos;
        /// <summary>
        /// This binding and the next five get default keys from DefaultUpdateConfig when unset.
        /// </summary>
        public InputBinding viewKeySwitch;
        public InputBinding fpvModeKeySwitch;
        public InputBinding resetKeyPos;
        public InputBinding cameraUp;
        public InputBinding cameraDown;
        public InputBinding screenCaptureKey;
        public InputBinding vrParamsKey;
    }
}
