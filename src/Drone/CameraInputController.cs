/*
 * Turns device and keyboard input into camera changes for the drone view. Start loads the selected
 * drone config into the sibling DroneCamera and finds the device and drone input controllers.
 * Update catches the keyboard view-cycle key. Each FixedUpdate first saves a pending pitch change,
 * then handles held pitch keys, then follows the device's view switch. Pitch steps go through
 * TiltInput, which marks the offset as changed so the next FixedUpdate writes it back into the
 * drone config and saves it, while every view change ends in ChangeViewModeInternal, which also
 * raises the ChangeView operation.
 */
using System;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// 相机输入控制器
    /// </summary>
    public class CameraInputController : MonoBehaviour
    {
        /// <summary>
        /// Seconds a pitch key must be held before it starts repeating every physics step.
        /// </summary>
        const float HoldTime = 0.3f;
        float _holdTime;
        KeyCode _currKey;
        /// <summary>
        /// Degrees added to or taken from the camera pitch per step.
        /// </summary>
        public float fpsAngleSpeed = 1f;
        DroneCamera _droneCamera;
        DroneConfig _droneConfig;
        public DeviceInputController DeviceInput { get; private set; }
        public DroneInputController DroneInput { get; private set; }
        public DroneCamera DroneCamera
        {
            get
            {
                if (_droneCamera == null)
                {
                    _droneCamera = GetComponent<DroneCamera>();
                }

                return _droneCamera;
            }
        }

        public float ViewModeInput { get; private set; }

        /// <summary>
        /// When true, Start switches to the mode given by the device's view switch; when false it
        /// only records the reading, so the current mode stays until the switch moves.
        /// </summary>
        public bool isInitChangeViewMode = true;

        /// <summary>
        /// Raised with the value of each pitch step passed to TiltInput.
        /// </summary>
        public Action<float> ChangeFPSAngleEventx;

        private void Start()
        {
            UpdateConfig();

            DeviceInput = FindFirstObjectByType<DeviceInputController>();
            DroneInput = FindFirstObjectByType<DroneInputController>();

            if (DeviceInput != null && DeviceInput.customControlValues.Count >= 4)
            {
                _prevCustomValue2 = DeviceInput.customControlValues[2];
                _prevCustomValue3 = DeviceInput.customControlValues[3];
            }

            if (isInitChangeViewMode)
            {
                ChangeViewMode(DeviceInput.ViewModeInput);
            }
            else
            {
                ViewModeInput = DeviceInput.ViewModeInput;
            }
        }

        public void UpdateConfig()
        {
            this._droneConfig = ConfigsManager.LoadSelectDroneConfig();

            // The DroneCamera setters apply these to the first-person virtual camera at once.
            DroneCamera.CmaOffset = _droneConfig.cmaOffset;
            DroneCamera.CmaFov = _droneConfig.cmaFov;
        }

        private float _prevCustomValue2;
        private float _prevCustomValue3;

        bool _isCmaOffsetChange;

        void CheckCmaOffsetSave()
        {
            if (!_isCmaOffsetChange) return;
            _isCmaOffsetChange = false;

            _droneConfig.cmaOffset = DroneCamera.CmaOffset;
            // Records a value of 0 under the selected drone config key before saving the config
            // itself.
            ConfigsManager.SaveDroneSetDifficulty(ConfigsManager.SelectDroneConfigKey, 0);
            ConfigsManager.SaveSelectDroneConfig(_droneConfig);
        }

        private void Update()
        {
            // GetKeyDown is true only in the frame the key goes down, so this check lives in
            // Update rather than FixedUpdate, and a held key cycles just once.
            if (DeviceInput.CurrentDeviceConfig != null && DeviceInput.CurrentDeviceConfig.viewKeySwitch.inputType == InputType.Keyboard && Input.GetKeyDown(DeviceInput.CurrentDeviceConfig.viewKeySwitch.keyCode))
            {
                ChangeNextChangeViewMode();
            }
        }

        private void FixedUpdate()
        {
            // Runs before CheckFPSAngle, so a pitch step taken in this physics step is saved on
            // the next one.
            CheckCmaOffsetSave();
            CheckFPSAngle();
            CheckChangeViewMode();
        }

        void CheckFPSAngle()
        {
            // Check keys
            if (DeviceInput.CurrentDeviceConfig != null && DeviceInput.CurrentDeviceConfig.cameraUp.inputType == InputType.Keyboard && Input.GetKey(DeviceInput.CurrentDeviceConfig.cameraUp.keyCode))
            {
                _currKey = DeviceInput.CurrentDeviceConfig.cameraUp.keyCode;
            }
            else if (DeviceInput.CurrentDeviceConfig != null && DeviceInput.CurrentDeviceConfig.cameraDown.inputType == InputType.Keyboard && Input.GetKey(DeviceInput.CurrentDeviceConfig.cameraDown.keyCode))
            {
                _currKey = DeviceInput.CurrentDeviceConfig.cameraDown.keyCode;
            }

            if (_currKey == KeyCode.None)
            {
                return;
            }

            // A tap shorter than HoldTime gives one step on release. A longer hold steps every
            // physics step once _holdTime reaches 0.3 s, plus once more on release. Time.deltaTime
            // here is the fixed step, so with a 0.02 s step the repeat begins after about fifteen
            // steps.
            if (Input.GetKey(_currKey))
            {
                _holdTime += Time.deltaTime;
                if (_holdTime >= HoldTime)
                {
                    ChangeFPSAngle(_currKey);
                }
            }
            else
            {
                ChangeFPSAngle(_currKey);
                _currKey = KeyCode.None;
                _holdTime = 0;
            }

        }

        void ChangeFPSAngle(KeyCode key)
        {
            if (key == DeviceInput.CurrentDeviceConfig.cameraUp.keyCode)
            {
                // In Unity a positive X angle pitches the view down, so the up key sends a
                // negative step.
                TiltInput(-fpsAngleSpeed);
            }
            else if (key == DeviceInput.CurrentDeviceConfig.cameraDown.keyCode)
            {
                TiltInput(fpsAngleSpeed);
            }
        }

        public void TiltInput(float value)
        {
            _isCmaOffsetChange = true;
            DroneCamera.TiltInput(value);
            ChangeFPSAngleEventx?.Invoke(value);
        }

        void CheckChangeViewMode()
        {
            // Only a change in the switch reading, as judged by IsInputEqual, triggers a mode
            // change, so a switch left in place does not undo a keyboard cycle.
            if (InputDeviceUtils.IsInputEqual(DeviceInput.ViewModeInput, ViewModeInput)) return;

            ChangeViewMode(DeviceInput.ViewModeInput);
        }

        void ChangeViewMode(float input)
        {
            ViewModeInput = input;
            // The reading is truncated and shifted: -1 gives mode 0, 0 gives mode 1, 1 gives mode
            // 2, and 0.7 truncates to 0 and gives mode 1.
            ChangeViewModeInternal((int)input + 1);
        }

        //按下一次层级增1
        void ChangeNextChangeViewMode()
        {
            int mode = (int)DroneCamera.cameraMode;
            mode++;
            // Cycles through 0, 1 and 2, then back to 0.
            if (mode > 2) mode = 0;

            ChangeViewModeInternal(mode);
        }

        void ChangeViewModeInternal(int mode)
        {
            try
            {
                DroneCamera.ChangeCameraMode((DroneCameraMode)mode);
            }
            catch (Exception e)
            {
                // The exception is only logged, so the ChangeView operation is still announced.
                Debug.LogError(e);
            }

            GameManager.onOperationAction?.Invoke(Operation.ChangeView);
        }
    }
}
