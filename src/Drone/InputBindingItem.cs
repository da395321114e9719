/*
 * Shows one action's InputBinding as a settings row: its current value and handle name, a reverse
 * toggle, and a way to learn a new input. Pressing the recognize button stores a baseline value
 * for every control on inputDevice and starts recording. Each InControl update then picks the
 * analog control that moved more than 0.3 from that baseline, else another eligible control, else
 * a pressed keyboard key. A match writes the binding and raises onRecognizeSuccess. Five unscaled
 * seconds without one raise onRecognizeFailure.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using InControl;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using Random = UnityEngine.Random;

namespace Drone
{
    /// <summary>
    /// 设置面板按键
    /// </summary>
    public class InputBindingItem : SerializedMonoBehaviour
    {
        public Text valueLabel;
        public Text handleLabel;
        public CustomButton recognizeBtn;
        public CustomButton reverseBtn;

        public InputDevice inputDevice;
        
        public UnityAction<InputBindingItem> onRecognizeStart;
        public UnityAction<InputBindingItem> onRecognizeSuccess;
        public UnityAction<InputBindingItem> onRecognizeFailure;
        public InputBinding InputBinding { get; private set; }
        /// <summary>
        /// There is no separate flag: the recognize button's Pressed status is the recording state,
        /// so the button and the logic always agree.
        /// </summary>
        public bool IsRecording
        {
            get => recognizeBtn.status == CustomButton.Status.Pressed;
            set => recognizeBtn.SetStatus(value ? CustomButton.Status.Pressed : CustomButton.Status.Normal);
        }

        /// <summary>
        /// With 0, the first update that detects a moved control already succeeds, since the count
        /// becomes 1 and 1 &gt; 0. A higher value requires the same control to win more detections
        /// without a different control winning in between.
        /// </summary>
        private static int RecordCountMax = 0;
        /// <summary>
        /// Timeout in seconds, measured on Time.unscaledTime so that pausing the game does not stop
        /// it.
        /// </summary>
        private static float RecordTimeMax = 5;
        private float _recordTime = 0;
        
        /// <summary>
        /// Baseline keyed by control index; an index missing from it reads as 0.
        /// </summary>
        private Dictionary<int, float> _lastHandleValues = new Dictionary<int, float>();
        private int _recordIndex = 0;
        private int _recordCount = 0;

        public bool isReverse
        {
            get => reverseBtn.status == CustomButton.Status.Pressed;
            set => reverseBtn.SetStatus(value ? CustomButton.Status.Pressed : CustomButton.Status.Normal);
        }


        protected float _value;
        public virtual float Value
        {
            get => _value;
            set
            {
                _value = value;
                valueLabel.text = $"{Mathf.RoundToInt(value)}";
            }
        }
        
        protected virtual void Start()
        {
            recognizeBtn.onClick1 += OnRecognizeStart;
            reverseBtn.onClick += OnReverse;
        }

        /// <summary>
        /// Polling is tied to the enabled state, so disabled rows neither record nor refresh.
        /// </summary>
        private void OnEnable()
        {
            InputManager.OnUpdate += HandleInputUpdate;
        }

        private void OnDisable()
        {
            InputManager.OnUpdate -= HandleInputUpdate;
        }

        private void OnReverse()
        {
            if (InputBinding == null)
            {
                return;
            }

            isReverse = !isReverse;
            InputBinding.isReverse = isReverse;
        }

        /// <summary>
        /// The binding must not be null, because its isReverse is read straight away to set the
        /// toggle.
        /// </summary>
        public virtual void SetupBinding(InputBinding inputBinding)
        {
            InputBinding = inputBinding;
            isReverse = InputBinding.isReverse;

            UpdateItem();
        }

        private void Update()
        {
            if (!IsRecording || Time.unscaledTime - _recordTime < RecordTimeMax)
            {
                return;
            }

            OnRecognizeFailure();
        }

        private void OnRecognizeStart(CustomButton button)
        {
            if (IsRecording)
            {
                return;
            }

            // -1 matches no control index, so the first detection starts the count at 1.
            _recordIndex = -1;
            _recordTime = Time.unscaledTime;

            IsRecording = true;

            RecordLastValues();

            onRecognizeStart?.Invoke(this);
        }
        
        private void OnRecognizeFailure()
        {
            IsRecording = false;
            
            onRecognizeFailure?.Invoke(this);
        }
        
        public void OnRecognizeSuccess(InputType inputType, string name, KeyCode keyCode, int index)
        {
            IsRecording = false;

            InputBinding.name = name;
            InputBinding.inputType = inputType;
            InputBinding.keyCode = keyCode;
            InputBinding.index = index;

            onRecognizeSuccess?.Invoke(this);
        }

        private void RecordLastValues()
        {
            if (InputManager.Devices == null || inputDevice == null)
            {
                return;
            }

            var inputControls = inputDevice.Controls;
            for (var index = 0; index < inputControls.Count; index++)
            {
                var control = inputControls[index];
                _lastHandleValues[index] = control.Value;
            }
        }

        /// <summary>
        /// Analog controls (handle containing "Ana") are checked first, and the largest change over
        /// 0.3 wins. With baseline 0 and current values 0.8 and 0.5, the 0.8 control is chosen.
        /// Only if none qualifies are the remaining controls checked, skipping any dpad handle and
        /// a handle exactly "x". Keyboard keys are checked only when no control moved. Bounds and
        /// display update on every tick, whether recording or not.
        /// </summary>
        protected virtual void HandleInputUpdate(ulong updateTick, float deltaTime)
        {
            if (InputManager.Devices == null || inputDevice == null || InputBinding == null)
            {
                return;
            }

            if (IsRecording)
            {
                var inputControls = inputDevice.Controls;
                var anaInputControls = new List<InputControl>();
                var max = -1;
                var delta = 0f;
                InputControl maxInputControl = null;
                for (var index = 0; index < inputControls.Count; index++)
                {
                    var inputControl = inputControls[index];
                    if (inputControl.Handle.Contains("Ana"))
                    {
                        anaInputControls.Add(inputControl);
                        
                        var newValue = inputControl.Value;
                        _lastHandleValues.TryGetValue(index, out var lastValue);
                        var newDelta = Mathf.Abs(newValue - lastValue);
                        if (newDelta > 0.3f && newDelta > delta)
                        {
                            max = index;
                            maxInputControl = inputControl;
                            delta = newDelta;
                        }
                    }
                }

                if (max == -1)
                {
                    for (var index = 0; index < inputControls.Count; index++)
                    {
                        var inputControl = inputControls[index];
                        if (anaInputControls.Contains(inputControl) || 
                            inputControl.Handle.ToLower().Contains("dpad") ||
                            inputControl.Handle.ToLower() == "x")
                        {
                            continue;
                        }
                        var newValue = inputControl.Value;
                        _lastHandleValues.TryGetValue(index, out var lastValue);
                        var newDelta = Mathf.Abs(newValue - lastValue);
                        if (newDelta > 0.3f && newDelta > delta)
                        {
                            max = index;
                            maxInputControl = inputControl;
                            delta = newDelta;
                        }
                    }
                }

                if (max != -1)
                {
                    if (_recordIndex == max)
                    {
                        _recordCount += 1;
                    }
                    else
                    {
                        _recordCount = 1;
                    }

                    _recordIndex = max;

                    if (_recordCount > RecordCountMax)
                    {
                        OnRecognizeSuccess(InputType.Handle, maxInputControl.Handle, KeyCode.None, _recordIndex);
                    }
                }

                if (max == -1)
                {
                    foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
                    {
                        if (Input.GetKeyDown(keyCode))
                        {
                            // Unity's KeyCode values from 300 upward include lock and modifier
                            // keys and the mouse and joystick buttons, so only keys below that can
                            // be bound here.
                            if ((int)keyCode < 300)
                            {
                                OnRecognizeSuccess(InputType.Keyboard, keyCode.ToString(), keyCode, -1);
                                break;
                            }
                        }
                    }
                }
            }

            UpdateBounds();

            UpdateItem();
        }

        /// <summary>
        /// Widens minValue and maxValue to include each raw reading, so over time they track the
        /// full range the control has reported. They never shrink here.
        /// </summary>
        private void UpdateBounds()
        {
            if (InputManager.Devices == null || inputDevice == null || InputBinding == null)
            {
                return;
            }

            var oldValue = InputDeviceUtils.ReadRawValue(inputDevice, InputBinding);
            InputBinding.minValue = Mathf.Min(oldValue, InputBinding.minValue);
            InputBinding.maxValue = Mathf.Max(oldValue, InputBinding.maxValue);
        }

        /// <summary>
        /// Bindings named UpArrow or DownArrow (case-insensitive) are shown as arrow glyphs, and
        /// all others by their upper-cased name.
        /// </summary>
        public virtual void UpdateItem()
        {
            if (InputManager.Devices == null || inputDevice == null || InputBinding == null || !InputBinding.IsValid)
            {
                return;
            }

            Value = InputDeviceUtils.ReadValue(inputDevice, InputBinding);
            if (KeyCode.UpArrow.ToString().ToLower() == InputBinding.name.ToLower())
            {
                handleLabel.text = "↑";
            }
            else if (KeyCode.DownArrow.ToString().ToLower() == InputBinding.name.ToLower())
            {
                handleLabel.text = "↓";
            }
            else
            {
                handleLabel.text = InputBinding.name.ToUpper();
            }
        }

        /// <summary>
        /// Changes only the display and the reverse button; the InputBinding's own fields are left
        /// as they were.
        /// </summary>
        public virtual void OnReset()
        {
            IsRecording = false;

            Value = 0;
            handleLabel.text = null;
            isReverse = false;
        }
    }
}
