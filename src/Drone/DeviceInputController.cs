/*
 * Reads the active InControl device through a per-device DeviceConfig and exposes each bound
 * control as a float property refreshed every frame. Awake takes the current active device and
 * subscribes to device detach and active-device changes. Each of these events re-reads
 * InputManager.ActiveDevice, rebinds the custom channels and, when a device exists, reloads its
 * config. UpdateConfig loads the saved config for the device, fills in unset keyboard bindings
 * with defaults, then reads the inputs once. Custom channels live in three parallel lists (names,
 * values and control indices) kept at the same length, so index i in each refers to the same
 * channel.
 */
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// 设备输入组件
    /// </summary>
    public class DeviceInputController : MonoBehaviour
    {
        /// <summary>
        /// Replaced by UpdateConfig with the config loaded for the current device.
        /// </summary>
        [SerializeField] private DeviceConfig _deviceConfig;
        InputDevice _currDevice;

        public float LeftJoystickX { get; private set; }
        public float LeftJoystickY { get; private set; }
        public float RightJoystickX { get; private set; }
        public float RightJoystickY { get; private set; }
        public float ViewModeInput { get; private set; }
        public float FPVDroneModeInput { get; private set; }
        public float MotorSwitchInput { get; private set; }
        public float ResetPosInput { get; private set; }
        public float ViewKeySwitchInput { get; private set; }
        public float FpvKeySwitchInput { get; private set; }
        public float ResetKeyPosInput { get; private set; }
        public float CameraUpInput { get; private set; }
        public float CameraDownInput { get; private set; }
        public float ScreenCaptureKeyInput { get; private set; }

        [Header("Custom Dynamic Controls")]

        // New Dynamic Support for runtime bound channels
        public List<string> customControlNames = new List<string>();
        /// <summary>
        /// Filled each frame with the raw value of the matching device control, or 0 when the name
        /// matched none.
        /// </summary>
        public List<float> customControlValues = new List<float>();
        /// <summary>
        /// Position of each named control in the device's Controls list, or -1 when unbound.
        /// </summary>
        public List<int> _customControlIndices = new List<int>();

        /// <summary>
        /// Empty names are ignored, and a repeated name gets its own slot bound to the same
        /// control. Adding a channel rebinds all of them, which resets every value to 0 until the
        /// next frame.
        /// </summary>
        public void AddCustomControl(string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            customControlNames.Add(name);
            customControlValues.Add(0f);
            _customControlIndices.Add(-1);
            RebindCustomControls();
        }

        /// <summary>
        /// No rebind is needed because all three lists become empty together.
        /// </summary>
        public void ClearCustomControls()
        {
            customControlNames.Clear();
            customControlValues.Clear();
            _customControlIndices.Clear();
        }

        /// <summary>
        /// First pads or trims values and indices to the number of names. It then looks up each
        /// name among the device's controls by Handle, ignoring case and taking the first match.
        /// Example: names ["Aux1"] against controls whose third entry has Handle "aux1" gives index
        /// 2.
        /// </summary>
        private void RebindCustomControls()
        {
            while (_customControlIndices.Count < customControlNames.Count) _customControlIndices.Add(-1);
            while (_customControlIndices.Count > customControlNames.Count) _customControlIndices.RemoveAt(_customControlIndices.Count - 1);
            while (customControlValues.Count < customControlNames.Count) customControlValues.Add(0f);
            while (customControlValues.Count > customControlNames.Count) customControlValues.RemoveAt(customControlValues.Count - 1);

            // With no device, every channel is unbound and reads 0.
            if (_currDevice == null)
            {
                for (int i = 0; i < _customControlIndices.Count; i++)
                {
                    _customControlIndices[i] = -1;
                    customControlValues[i] = 0f;
                }
                return;
            }

            var controls = _currDevice.Controls;
            for (int i = 0; i < customControlNames.Count; i++)
            {
                string name = customControlNames[i];
                int idx = -1;
                for (int j = 0; j < controls.Count; j++)
                {
                    if (string.Equals(controls[j].Handle, name, StringComparison.OrdinalIgnoreCase))
                    {
                        idx = j;
                        break;
                    }
                }
                _customControlIndices[i] = idx;
                customControlValues[i] = 0f;
            }
        }

        private void Awake()
        {
            // Names set in the Inspector are dropped here, and the rebind that follows trims the
            // other two lists to match, so custom channels come only from AddCustomControl.
            customControlNames.Clear();
            _currDevice = InputManager.ActiveDevice;
            // Both handlers ignore the device they are given and re-read InputManager.ActiveDevice
            // instead.
            InputManager.OnDeviceDetached += OnDeviceDetached;
            InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;
            RebindCustomControls();
            // UpdateConfig needs a device because it looks the config up by the device's Meta.
            if (_currDevice == null) return;

            UpdateConfig();
        }

        private void OnActiveDeviceChanged(InputDevice device)
        {
            _currDevice = InputManager.ActiveDevice;
            RebindCustomControls();
            // Without a device the old config stays, and UpdateDeviceInput returns early, so the
            // properties keep their last readings.
            if (_currDevice == null) return;

            UpdateConfig();
        }

        private void OnDeviceDetached(InputDevice device)
        {
            _currDevice = InputManager.ActiveDevice;
            RebindCustomControls();
            if (_currDevice == null) return;

            UpdateConfig();
        }

        /// <summary>
        /// Edits the passed config in place and expects its six keyboard bindings to be non-null.
        /// An unset action gets its default key only if no action already used that key before this
        /// call. For example, if cameraUp is already Q, viewKeySwitch stays unset. Defaults set
        /// here are marked Keyboard with index -1 and named after the key.
        /// </summary>
        public void DefaultUpdateConfig(DeviceConfig _deviceConfig)
        {
            if (_deviceConfig == null) return;

            //收集所有设置了的 Key
            List<KeyCode> existingKeys = new List<KeyCode>();
            if (_deviceConfig.viewKeySwitch.keyCode != KeyCode.None) existingKeys.Add(_deviceConfig.viewKeySwitch.keyCode);
            if (_deviceConfig.fpvModeKeySwitch.keyCode != KeyCode.None) existingKeys.Add(_deviceConfig.fpvModeKeySwitch.keyCode);
            if (_deviceConfig.resetKeyPos.keyCode != KeyCode.None) existingKeys.Add(_deviceConfig.resetKeyPos.keyCode);
            if (_deviceConfig.cameraUp.keyCode != KeyCode.None) existingKeys.Add(_deviceConfig.cameraUp.keyCode);
            if (_deviceConfig.cameraDown.keyCode != KeyCode.None) existingKeys.Add(_deviceConfig.cameraDown.keyCode);
            if (_deviceConfig.screenCaptureKey.keyCode != KeyCode.None) existingKeys.Add(_deviceConfig.screenCaptureKey.keyCode);

            //设置默认值
            if (_deviceConfig.viewKeySwitch.keyCode == KeyCode.None && !existingKeys.Contains(KeyCode.Q))
            {
                _deviceConfig.viewKeySwitch.keyCode = KeyCode.Q;
                _deviceConfig.viewKeySwitch.index = -1;
                _deviceConfig.viewKeySwitch.inputType = InputType.Keyboard;
                _deviceConfig.viewKeySwitch.name = KeyCode.Q.ToString();
            }

            if (_deviceConfig.fpvModeKeySwitch.keyCode == KeyCode.None && !existingKeys.Contains(KeyCode.E))
            {
                _deviceConfig.fpvModeKeySwitch.keyCode = KeyCode.E;
                _deviceConfig.fpvModeKeySwitch.index = -1;
                _deviceConfig.fpvModeKeySwitch.inputType = InputType.Keyboard;
                _deviceConfig.fpvModeKeySwitch.name = KeyCode.E.ToString();
            }

            if (_deviceConfig.resetKeyPos.keyCode == KeyCode.None && !existingKeys.Contains(KeyCode.R))
            {
                _deviceConfig.resetKeyPos.keyCode = KeyCode.R;
                _deviceConfig.resetKeyPos.index = -1;
                _deviceConfig.resetKeyPos.inputType = InputType.Keyboard;
                _deviceConfig.resetKeyPos.name = KeyCode.R.ToString();
            }

            if (_deviceConfig.cameraUp.keyCode == KeyCode.None && !existingKeys.Contains(KeyCode.UpArrow))
            {
                _deviceConfig.cameraUp.keyCode = KeyCode.UpArrow;
                _deviceConfig.cameraUp.index = -1;
                _deviceConfig.cameraUp.inputType = InputType.Keyboard;
                _deviceConfig.cameraUp.name = KeyCode.UpArrow.ToString();
            }

            if (_deviceConfig.cameraDown.keyCode == KeyCode.None && !existingKeys.Contains(KeyCode.DownArrow))
            {
                _deviceConfig.cameraDown.keyCode = KeyCode.DownArrow;
                _deviceConfig.cameraDown.index = -1;
                _deviceConfig.cameraDown.inputType = InputType.Keyboard;
                _deviceConfig.cameraDown.name = KeyCode.DownArrow.ToString();
            }

            if (_deviceConfig.screenCaptureKey.keyCode == KeyCode.None && !existingKeys.Contains(KeyCode.A))
            {
                _deviceConfig.screenCaptureKey.keyCode = KeyCode.A;
                _deviceConfig.screenCaptureKey.index = -1;
                _deviceConfig.screenCaptureKey.inputType = InputType.Keyboard;
                _deviceConfig.screenCaptureKey.name = KeyCode.A.ToString();
            }
        }


        public void UpdateConfig()
        {
            // _currDevice must be non-null here; each caller checks it first.
            ConfigsManager.TryLoadDeviceConfig(_currDevice.Meta, out _deviceConfig);

            // A loaded config without screenCaptureKey has all six keyboard actions replaced with
            // empty bindings, which are then filled with defaults and saved.
            if (_deviceConfig != null && _deviceConfig.screenCaptureKey == null)
            {
                _deviceConfig.viewKeySwitch = new InputBinding();
                _deviceConfig.fpvModeKeySwitch = new InputBinding();
                _deviceConfig.resetKeyPos = new InputBinding();
                _deviceConfig.cameraUp = new InputBinding();
                _deviceConfig.cameraDown = new InputBinding();
                _deviceConfig.screenCaptureKey = new InputBinding();

                DefaultUpdateConfig(_deviceConfig);
                ConfigsManager.SaveDeviceConfig(_deviceConfig);
            }

            // Defaults are applied again after EnsureDeviceConfig. Keys already set are kept, so
            // this pass changes only actions that are still unset.
            ConfigsManager.EnsureDeviceConfig(_deviceConfig);
            DefaultUpdateConfig(_deviceConfig);

            // Reads inputs at once so the properties match the new config before the next Update.
            UpdateDeviceInput();
        }

        /// <summary>
        /// This and DeviceConfig return the same object.
        /// </summary>
        public DeviceConfig CurrentDeviceConfig => _deviceConfig;
        public InputDevice CurrDevice => _currDevice;
        public DeviceConfig DeviceConfig => _deviceConfig;

        private void Update()
        {
            UpdateDeviceInput();
        }

        private void UpdateDeviceInput()
        {
            // Without a device or config, every property keeps its last value.
            if (_currDevice == null || _deviceConfig == null) return;
            LeftJoystickX = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.leftInputX);
            LeftJoystickY = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.leftInputY);
            RightJoystickX = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.rightInputX);
            RightJoystickY = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.rightInputY);

            // Switch and key bindings go through the same ReadValue as the axes, so they also come
            // out as floats.
            ViewModeInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.viewSwitch);
            FPVDroneModeInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.fpvModeSwitch);
            MotorSwitchInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.motorSwitch);
            ResetPosInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.resetPos);

            ViewKeySwitchInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.viewKeySwitch);
            FpvKeySwitchInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.fpvModeKeySwitch);
            ResetKeyPosInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.resetKeyPos);
            CameraUpInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.cameraUp);
            CameraDownInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.cameraDown);
            ScreenCaptureKeyInput = InputDeviceUtils.ReadValue(_currDevice, _deviceConfig.screenCaptureKey);

            // Update Dynamic Controls
            if (_currDevice != null)
            {
                var controls = _currDevice.Controls;
                for (int i = 0; i < _customControlIndices.Count; i++)
                {
                    // The range check makes an index outside the device's control list read 0
                    // instead of throwing.
                    int idx = _customControlIndices[i];
                    if (idx >= 0 && idx < controls.Count)
                    {
                        customControlValues[i] = controls[idx].RawValue;
                    }
                    else
                    {
                        customControlValues[i] = 0f;
                    }
                }
            }
            else
            {
                for (int i = 0; i < customControlValues.Count; i++) customControlValues[i] = 0f;
            }
        }
    }
}
