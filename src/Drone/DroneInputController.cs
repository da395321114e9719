/*
 * Turns the sticks and switch values of a DeviceInputController found in the scene into drone
 * commands for a YeInputModule, DroneController or YeDronePhysics on the same object. Start stores
 * a copy of each device value. Update and FixedUpdate compare those copies with the live values,
 * so switches act only when a value changes and reset bindings act only on a press edge. In the
 * general drone type, a stick gesture in CheckDroneUnlock arms the motors and a restart disarms
 * them; in the other type, the motor switch value arms directly and the flight mode follows the
 * device. For a human-controlled soccer agent, the motor switch instead resets the player's
 * position through the matching versus controller.
 */
using System.Threading.Tasks;
using DroneSoccerAI;
using I2.Loc;
using LeafDronePhysics;
using JALSALOR.Foundation;
using UnityEngine;
using UnityEngine.Events;

namespace Drone
{
    /// <summary>
    /// Every path that writes the motor state or resets the position uses DroneController when it
    /// is present and falls back to YeDronePhysics when it is not.
    /// </summary>
    public class DroneInputController : MonoBehaviour
    {
        [SerializeField]
        private DroneConfig _droneConfig;
        private YeInputModule _inputModule;
        private DeviceInputController _deviceInput;
        private DroneController _droneController;
        private YeDronePhysics _yeDronePhysics;
        /// <summary>
        /// The last resetKeyPos binding object seen and its pressed state, so a non-keyboard reset
        /// fires only on a press edge of the same binding.
        /// </summary>
        private InputBinding _resetKeyBinding;
        private bool _resetKeyWasPressed;
        /// <summary>
        /// The same edge tracking for the motorSwitch binding, used only while a human controls a
        /// soccer agent.
        /// </summary>
        private InputBinding _soccerResetBinding;
        private bool _soccerResetWasPressed;
        private float _prevCustomValue0;
        private float _prevCustomValue1;

        /// <summary>
        /// Cached device values. Each is compared with the live value to detect a change and is
        /// updated only when that change is acted on.
        /// </summary>
        public float FPVDroneModeInput { get; private set; }
        public float MotorSwitchInput { get; private set; }
        public float ResetPosInput { get; private set; }

        #region 摇杆

        /// <summary>
        /// Snapshot of the device sticks from the previous FixedUpdate, which CheckJoysticksInput
        /// uses to spot stick movement.
        /// </summary>
        public float LeftJoystickX { get; private set; }
        public float LeftJoystickY { get; private set; }
        public float RightJoystickX { get; private set; }
        public float RightJoystickY { get; private set; }

        #endregion

        /// <summary>
        /// One 0.3 s wait shared by every instance and reused by ResetPos, so no new wait object is
        /// made for each reset.
        /// </summary>
        public static WaitForSeconds Cooldown = new WaitForSeconds(0.3f);
        private Coroutine _resetPosCoroutine;

        /// <summary>
        /// Any value other than -1 is cast to YeDronePhysicsFlightConfiguration on every mode
        /// change, overriding both the device switch and keyboard cycling.
        /// </summary>
        public int defaultFlightConfiguration = -1; // -1 ：从文件中读取，其他：初始化成为选择的

        /// <summary>
        /// Order matters here. References are cached first, then each device value is copied into
        /// its cached field, so the first Update and FixedUpdate see no change and fire no switch,
        /// reset or mode event at startup.
        /// </summary>
        private void Start()
        {
            _inputModule = GetComponent<YeInputModule>();
            _droneConfig = ConfigsManager.LoadSelectDroneConfig();
            _deviceInput = FindFirstObjectByType<DeviceInputController>();
            _droneController = GetComponent<DroneController>();
            _yeDronePhysics = GetComponent<YeDronePhysics>();

            FPVDroneModeInput = _deviceInput.FPVDroneModeInput;
            MotorSwitchInput = _deviceInput.MotorSwitchInput;
            ResetPosInput = _deviceInput.ResetPosInput;
            // Seeding the pressed state from the current value means a switch already held at
            // start is not counted as a press.
            _soccerResetBinding = _deviceInput.CurrentDeviceConfig?.motorSwitch;
            _soccerResetWasPressed = IsResetBindingPressed(_soccerResetBinding, MotorSwitchInput);

            UpdateJoysticks();
            // The two values are read only when at least two exist, which keeps both indexes in
            // range.
            if (_deviceInput != null && _deviceInput.customControlValues.Count >= 2)
            {
                _prevCustomValue0 = _deviceInput.customControlValues[0];
                _prevCustomValue1 = _deviceInput.customControlValues[1];
            }
            // 如果是通用版normal还要多加这个
            if (GameManager.Instance.JudgeDroneTypeIsGeneral())
            {
                GameManager.onRestart += GeneralonRestart;
            }
            // 如果是通用版专用且为raceA2的时候不执行任何代码
            if (GameManager.Instance.JudgeDroneTypeIsGeneral())
            {
                // The general type stops here, so it gets no flight mode from the device and no
                // config reload subscription.
                return;
            }
            ChangeFPVDroneMode(_deviceInput.FPVDroneModeInput);
            if (!GameManager.Instance.JudgeDroneTypeIsGeneral())
            {
                GameManager.onConfigSave += OnDroneConfigChanged;
            }
        }

        /// <summary>
        /// This runs every frame because Input.GetKeyDown reports a key only in the frame it goes
        /// down. Stick and switch handling is done in FixedUpdate.
        /// </summary>
        private void Update()
        {
            CheckBoundPositionReset();

            // 键盘模式下通过 KeyCode 切换视角模式
            if (_deviceInput.CurrentDeviceConfig != null
                && _deviceInput.CurrentDeviceConfig.fpvModeKeySwitch.inputType == InputType.Keyboard
                && Input.GetKeyDown(_deviceInput.CurrentDeviceConfig.fpvModeKeySwitch.keyCode))
            {
                ChangeNextFPVDroneMode();
            }

            CheckResetPos();
        }

        /// <summary>
        /// The motor switch is handled first, so stick movement in the same step is checked against
        /// the motor state after any arming. Flight mode and stick forwarding follow.
        /// </summary>
        private void FixedUpdate()
        {
            CheckMotorSwitch();
            CheckDroneInput();
            CheckChangeFPVDroneMode();
            // With a YeInputModule, the raw stick values go through unchanged, without the
            // transmitter mode remap used in the DroneController branch.
            if (_inputModule != null)
            {
                _inputModule.rawLeftHorizontal = _deviceInput.LeftJoystickX;
                _inputModule.rawRightHorizontal = _deviceInput.RightJoystickX;
                _inputModule.rawLeftVertical = _deviceInput.LeftJoystickY;
                _inputModule.rawRightVertical = _deviceInput.RightJoystickY;
            }
            // 直接传输
            else if (_droneController != null)
            {
                // The transmitter mode decides which stick does what: modes 0 and 2 put lift on
                // the right stick's Y, and modes 2 and 3 put turn on the right stick's X. For
                // example, mode 2 gives lift = RightY, drive = LeftY, turn = RightX and strafe =
                // LeftX, while mode 1 keeps lift and turn on the left stick.
                float lift = _deviceInput.LeftJoystickY;
                float drive = _deviceInput.RightJoystickY;
                //油门
                if (CacheManager.GetTransmitterMode() == 0 || CacheManager.GetTransmitterMode() == 2)
                {
                    lift = _deviceInput.RightJoystickY;
                    drive = _deviceInput.LeftJoystickY;
                }

                float turn = _deviceInput.LeftJoystickX;
                float strafe = _deviceInput.RightJoystickX;
                if (CacheManager.GetTransmitterMode() == 2 || CacheManager.GetTransmitterMode() == 3)
                {
                    turn = _deviceInput.RightJoystickX;
                    strafe = _deviceInput.LeftJoystickX;
                }

                
                _droneController.LiftInput(lift);
                _droneController.TurnInput(turn);
                _droneController.DriveInput(drive);
                _droneController.StrafeInput(strafe);
            }
        }

        /// <summary>
        /// Mirrors the checks in Start, so each handler is removed from the static GameManager
        /// event it was added to; otherwise the static delegates would keep this destroyed
        /// component referenced.
        /// </summary>
        private void OnDestroy()
        {
            // 如果是通用版normal还要多加这个
            if (GameManager.Instance.JudgeDroneTypeIsGeneral())
            {
                GameManager.onRestart -= GeneralonRestart;
            }
            // 如果是通用版专用且为raceA2的时候不执行任何代码
            if (!GameManager.Instance.JudgeDroneTypeIsGeneral())
            {
                GameManager.onConfigSave -= OnDroneConfigChanged;
            }
        }

        /// <summary>
        /// Reloads the selected config when GameManager raises onConfigSave. Only the non-general
        /// type subscribes to that event.
        /// </summary>
        private void OnDroneConfigChanged()
        {
            _droneConfig = ConfigsManager.LoadSelectDroneConfig();
        }

        /// <summary>
        /// Mirrors the last value written through IsMotorOn. The general-type unlock gesture also
        /// sets it on its own, before the motors are armed, to mark the gesture as done.
        /// </summary>
        public bool IsGeneralMotorOn = false;

        /// <summary>
        /// The setter writes to DroneController when present, otherwise to YeDronePhysics.armed. It
        /// then copies the value into IsGeneralMotorOn and invokes motorChangeEvent on every write,
        /// even when the value has not changed.
        /// </summary>
        public bool IsMotorOn
        {
            get
            {
                if (_droneController != null)
                    return _droneController.IsMotorOn; // 为什么是传统农却更新这个，因为会多一个相同变量得配置，浪费空间
                else
                    return _yeDronePhysics.armed; // YePhysics 控制更新当前是否解锁
            }
            set
            {
                if (_droneController != null)
                {
                    _droneController.IsMotorOn = value;
                    // In the DroneController path, the propellers spin exactly while the motor is
                    // on.
                    _droneController.IsPropSpin = value;
                }
                else
                {
                    _yeDronePhysics.armed = value; // YePhysics 控制更新当前是否解锁
                }

                IsGeneralMotorOn = value;

                motorChangeEvent?.Invoke(value);
            }
        }

        /// <summary>
        /// Raised with the new state by every IsMotorOn write, and with true by CheckDroneUnlock
        /// before arming if the motor was still off.
        /// </summary>
        public UnityEvent<bool> motorChangeEvent;

        /// <summary>
        /// 通用版，normal
        /// </summary>
        public void GeneralonRestart()
        {
            // Writing false through IsMotorOn also clears IsGeneralMotorOn, so after a restart the
            // stick gesture must be made again before CheckDroneUnlock will arm.
            IsMotorOn = false; // 关闭所有动作
            if(_droneController)
            {                
                _droneController.IsPropSpin = false;
            }
        }

        /// <summary>
        /// Copies the device sticks into the snapshot properties. It must run after
        /// CheckJoysticksInput in each step, or the movement check would compare the values with
        /// themselves.
        /// </summary>
        private void UpdateJoysticks()
        {
            LeftJoystickX = _deviceInput.LeftJoystickX;
            LeftJoystickY = _deviceInput.LeftJoystickY;
            RightJoystickX = _deviceInput.RightJoystickX;
            RightJoystickY = _deviceInput.RightJoystickY;
        }

        /// <summary>
        /// True when any axis has moved by more than 0.01 since the snapshot. For example, LeftY
        /// going from 0.000 to 0.015 counts; 0.000 to 0.008 does not.
        /// </summary>
        private bool CheckJoysticksInput()
        {
            return Mathf.Abs(LeftJoystickX - _deviceInput.LeftJoystickX) > 0.01f
                || Mathf.Abs(LeftJoystickY - _deviceInput.LeftJoystickY) > 0.01f
                || Mathf.Abs(RightJoystickX - _deviceInput.RightJoystickX) > 0.01f
                || Mathf.Abs(RightJoystickY - _deviceInput.RightJoystickY) > 0.01f;
        }

        private void CheckDroneInput()
        {
            // Stick movement while disarmed raises the unlock alert through CheckMotorOn. The
            // returned state is not used here.
            if (CheckJoysticksInput())
            {
                CheckMotorOn();
            }

            UpdateJoysticks();

        }

        /// <summary>
        /// Raises GameManager.onRestart once for each difference IsInputEqual reports, in either
        /// direction. It then caches the new value so the same value does not fire again.
        /// </summary>
        private void CheckResetPos()
        {
            if (InputDeviceUtils.IsInputEqual(_deviceInput.ResetPosInput, ResetPosInput))
                return;

            ResetPosInput = _deviceInput.ResetPosInput;
            GameManager.onRestart?.Invoke(); // 重置位置事件
        }

        /// <summary>
        /// Handles the resetKeyPos binding every frame. A missing or invalid binding clears the
        /// edge state, and a keyboard binding fires on GetKeyDown. Any other binding reads the
        /// current device and fires only on a press edge through ProcessBoundPositionReset.
        /// </summary>
        private void CheckBoundPositionReset()
        {
            var binding = _deviceInput.CurrentDeviceConfig?.resetKeyPos;
            if (binding == null || !binding.IsValid)
            {
                _resetKeyBinding = null;
                _resetKeyWasPressed = false;
                return;
            }

            if (binding.inputType == InputType.Keyboard)
            {
                if (Input.GetKeyDown(binding.keyCode))
                {
                    ResetBoundPosition();
                }
                return;
            }

            // With no current device there is nothing to read, and the edge state is kept as it
            // is.
            if (_deviceInput.CurrDevice == null)
            {
                return;
            }

            float value = InputDeviceUtils.ReadValue(_deviceInput.CurrDevice, binding);
            bool pressed = IsResetBindingPressed(binding, value);
            ProcessBoundPositionReset(binding, pressed);
        }

        /// <summary>
        /// Pressed means above 0.5, or below -0.5 when the binding is reversed and its minValue is
        /// at least 0. For example, a reversed binding with minValue 0 reading -0.7 is pressed and
        /// reading 0.7 is not; an unreversed binding reading 0.7 is pressed.
        /// </summary>
        private static bool IsResetBindingPressed(InputBinding binding, float value)
        {
            if (binding == null || !binding.IsValid)
            {
                return false;
            }

            bool reversedControl = binding.isReverse && binding.minValue >= 0f;
            if (!reversedControl)
            {
                return value > 0.5f;
            }

            return value < -0.5f;
        }

        /// <summary>
        /// When the binding object changes (compared by reference), its state is stored without
        /// firing, so a control held while the config switches does not trigger a reset. Otherwise
        /// it fires once on the false-to-true step; a control held across frames reads true, true
        /// and fires only in the first frame.
        /// </summary>
        private void ProcessBoundPositionReset(InputBinding binding, bool pressed)
        {
            if (!ReferenceEquals(_resetKeyBinding, binding))
            {
                _resetKeyBinding = binding;
                _resetKeyWasPressed = pressed;
                return;
            }

            bool risingEdge = pressed && !_resetKeyWasPressed;
            _resetKeyWasPressed = pressed;
            if (risingEdge)
            {
                ResetBoundPosition();
            }
        }

        /// <summary>
        /// For a human-controlled soccer agent, the reset is passed to the
        /// DroneSoccerVersusController whose PlayerAgent is this agent. Physics internals are reset
        /// only if that controller reports success, onResetPos is not raised, and nothing happens
        /// if no controller matches. Other drones reset through DroneController or YeDronePhysics
        /// and then raise onResetPos.
        /// </summary>
        public void ResetBoundPosition()
        {
            var soccerAgent = GetComponentInParent<DroneSoccerAgent>();
            if (soccerAgent != null && soccerAgent.IsHumanControlled)
            {
                foreach (var controller in FindObjectsOfType<DroneSoccerVersusController>())
                {
                    if (controller.PlayerAgent == soccerAgent)
                    {
                        if (controller.TryResetPlayerPosition()) _yeDronePhysics?.ResetInternals();
                        return;
                    }
                }

                return;
            }

            if (_droneController != null)
            {
                _droneController.ResetPos();
            }
            else
            {
                // YePhysics 无需协程冷却
                _yeDronePhysics?.ResetInternals();
            }

            // onResetPos 尽量在各个方式实现的里面调用
            GameManager.onResetPos?.Invoke();
        }

        /// <summary>
        /// A delayed reset: waits the shared Cooldown, resets through DroneController or
        /// YeDronePhysics, then clears _resetPosCoroutine to mark that no delayed reset is pending.
        /// </summary>
        private System.Collections.IEnumerator ResetPos()
        {
            yield return Cooldown; // 等待冷却时间

            if (_droneController != null)
            {
                _droneController.ResetPos();
            }
            else
            {
                // YePhysics：直接调用重置方法
                _yeDronePhysics.ResetInternals();
            }

            _resetPosCoroutine = null;
        }

        /// <summary>
        /// Returns the armed state. When disarmed, it raises a localized error alert: for the
        /// general type, a prompt for the unlock stick gesture, shown only while the gesture has
        /// not yet been made; otherwise, a prompt to unlock first.
        /// </summary>
        public bool CheckMotorOn()
        {
            if (!IsMotorOn)
            {
                // 如果是A2的话
                if (GameManager.Instance.JudgeDroneTypeIsGeneral())
                {
                    if(!IsGeneralMotorOn)
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation(
                        $"请将摇杆内八进行解锁"), AlertInfoType.Error);
                }
                else
                {
                    GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation(
                        $"需要先解锁才能操作"), AlertInfoType.Error);
                }
            }
            return IsMotorOn;
        }

        /// <summary>
        /// There are three paths in each fixed step. A human-controlled soccer agent uses the
        /// motorSwitch binding only as a position reset on its press edge and never arms. The
        /// general type arms through the stick gesture and the other type arms from the switch
        /// value; in both, any change in the switch value also resets the drone and raises
        /// onResetPos.
        /// </summary>
        private void CheckMotorSwitch()
        {
            var soccerAgent = GetComponentInParent<DroneSoccerAgent>();
            if (soccerAgent != null && soccerAgent.IsHumanControlled)
            {
                var binding = _deviceInput.CurrentDeviceConfig?.motorSwitch;
                bool pressed = IsResetBindingPressed(binding, _deviceInput.MotorSwitchInput);
                // Reseeds the edge state when the binding object changes, so switching configs
                // while the control is held does not read as a press.
                if (!ReferenceEquals(_soccerResetBinding, binding))
                {
                    _soccerResetBinding = binding;
                    _soccerResetWasPressed = pressed;
                }

                bool risingEdge = pressed && !_soccerResetWasPressed;
                _soccerResetWasPressed = pressed;
                // Caching the switch value here means the non-soccer change check below does not
                // fire later for a change made while under soccer control.
                MotorSwitchInput = _deviceInput.MotorSwitchInput;
                if (risingEdge) ResetBoundPosition();
                return;
            }

            // 通用版- 检测大小U位置,启动开关
            if (GameManager.Instance.JudgeDroneTypeIsGeneral())
            {
                CheckDroneUnlock();
            }
            else
            {
                MotorSwitch(_deviceInput.MotorSwitchInput);
            }

            // 检测是否发生变化 这个是限制电机开关输入，当从0改变为非0才会响应
            if (!InputDeviceUtils.IsInputEqual(
                    _deviceInput.MotorSwitchInput, MotorSwitchInput))
            {
                // 重置无人机位置
                GameManager.onResetPos?.Invoke();
                if (_droneController != null)
                {
                    _droneController.ResetPos();
                }
                else
                {
                    // YePhysics：直接调用重置方法
                    _yeDronePhysics.ResetInternals();
                }

                MotorSwitchInput = _deviceInput.MotorSwitchInput;
            }
        }

        /// <summary>
        /// Arms unless the value is at or below -0.5: -1 disarms, while 0 and 1 both arm.
        /// </summary>
        private void MotorSwitch(float input)
        {
            MotorSwitch(input > -0.5f);
        }

        /// <summary>
        /// 通用版
        /// </summary>
        private async void CheckDroneUnlock()
        {
            // Once the gesture has been recognised, later calls return here. The flag is set
            // before the first await, so the polling loop below never starts twice.
            if(IsGeneralMotorOn)
            {
                return;
            }
            // Mode 0 swaps only the Y axes between the sticks, mode 2 swaps both axes, and modes 1
            // and 3 read the sticks as they are. For example, in mode 2 with RightY -0.8, RightX
            // 0.7, LeftY -0.9 and LeftX -0.6, the remap gives leftY -0.8, leftX 0.7, rightY -0.9
            // and rightX -0.6, which passes both checks below.
            float leftY = _deviceInput.LeftJoystickY;
            float leftX = _deviceInput.LeftJoystickX;
            float rightY = _deviceInput.RightJoystickY;
            float rightX = _deviceInput.RightJoystickX;
            if (CacheManager.GetTransmitterMode() == 0)
            {
                leftY = _deviceInput.RightJoystickY;
                rightY = _deviceInput.LeftJoystickY;
            }
            else if (CacheManager.GetTransmitterMode() == 2)
            {
                leftY = _deviceInput.RightJoystickY;
                leftX = _deviceInput.RightJoystickX;
                rightY = _deviceInput.LeftJoystickY;
                rightX = _deviceInput.LeftJoystickX;
            }
            // The unlock gesture needs leftY ≤ -0.5 with leftX ≥ 0.5, and rightY ≤ -0.5 with
            // rightX ≤ -0.5, after the transmitter mode remap above.
            if (leftY > -0.5f || leftX < 0.5f)
            {
                return;
            }
            if (rightY > -0.5f || rightX > -0.5f)
            {
                return;
            }
            // Marks the gesture as done and spins the propellers ahead of arming, which happens
            // after the loop below.
            IsGeneralMotorOn = true;
            if(_droneController)
            {
                _droneController.IsPropSpin =  true;
            }
            GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation(
                $"已解锁"), AlertInfoType.Error);
            // Arming waits until the sticks leave the gesture, polling every 200 ms, so the drone
            // does not arm while the sticks are still held in it. The loop re-reads the X axes
            // with the same transmitter mode remap as above.
            while (!IsMotorOn && (leftX > 0.1f && rightX < -0.1f))
            {
                await Task.Delay(200);
                bool swapX = CacheManager.GetTransmitterMode() == 2;
                leftX = swapX ? _deviceInput.RightJoystickX : _deviceInput.LeftJoystickX;
                rightX = swapX ? _deviceInput.LeftJoystickX : _deviceInput.RightJoystickX;
            }
            // If the drone was armed elsewhere during the wait, this extra true event is skipped.
            if (!IsMotorOn)
            {
                motorChangeEvent?.Invoke(true);
            }
            IsMotorOn = true;

            // 发送解锁无人机事件
            Operation operation = IsMotorOn ? Operation.LockDrone : Operation.UnLockDrone;
            GameManager.onOperationAction?.Invoke(operation);
        }

        /// <summary>
        /// Acts only on a real change, so the Operation and the unlock alert are sent once per
        /// transition rather than in every fixed step.
        /// </summary>
        private void MotorSwitch(bool isOn)
        {
            if (IsMotorOn == isOn)
            {
                return;
            }

            IsMotorOn = isOn;
            

            // 发送解锁无人机事件
            Operation operation = IsMotorOn ? Operation.LockDrone : Operation.UnLockDrone;
            GameManager.onOperationAction?.Invoke(operation);
            if (IsMotorOn)
                GameManager.onAlertInfo?.Invoke(LocalizationManager.GetTranslation(
                    $"已解锁"), AlertInfoType.Error);
        }

        /// <summary>
        /// Non-general type only: applies a new flight mode whenever IsInputEqual reports that the
        /// device's mode input differs from the cached one.
        /// </summary>
        private void CheckChangeFPVDroneMode()
        {
            // 如果是通用版专用那么不启动这个代码
            if (GameManager.Instance.JudgeDroneTypeIsGeneral())
            {
                return;
            }
            if (InputDeviceUtils.IsInputEqual(_deviceInput.FPVDroneModeInput, FPVDroneModeInput))
                return;
            ChangeFPVDroneMode(_deviceInput.FPVDroneModeInput);
        }

        /// <summary>
        /// The input is truncated toward zero before 1 is added, so -1 gives mode 0, 0 gives 1 and
        /// 1 gives 2. A partial value such as 0.7 or -0.7 also gives 1.
        /// </summary>
        private void ChangeFPVDroneMode(float input)
        {
            // 通过配置文件设置模式
            FPVDroneModeInput = input;
            ChangeFPVDroneModeInternal((int)input + 1);
        }

        /// <summary>
        /// Steps the YeDronePhysics flight configuration through 0, 1 and 2, then back to 0. Does
        /// nothing without YeDronePhysics.
        /// </summary>
        private void ChangeNextFPVDroneMode()
        {
            // 使用 YePhysics
            if (_yeDronePhysics)
            {
                int currentFlightDroneMode = (int)_yeDronePhysics.flightConfig;
                // 增加模式
                currentFlightDroneMode++;
                // 如果超过最大模式，则回到第一个模式
                if (currentFlightDroneMode > 2)
                {
                    currentFlightDroneMode = 0;
                }

                ChangeFPVDroneModeInternal(currentFlightDroneMode);
            }
        }

        /// <summary>
        /// Any exception from setting the configuration, such as a missing YeDronePhysics, is
        /// logged, and Operation.CameraMode is still raised.
        /// </summary>
        private void ChangeFPVDroneModeInternal(int mode)
        {
            try
            {
                // 使用 YePhysics 直接设置
                if (defaultFlightConfiguration != -1)
                {
                    _yeDronePhysics.flightConfig = (YeDronePhysicsFlightConfiguration)defaultFlightConfiguration;
                }
                else
                {
                    _yeDronePhysics.flightConfig = (YeDronePhysicsFlightConfiguration)mode;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }

            GameManager.onOperationAction?.Invoke(Operation.CameraMode);
        }
    }
}
