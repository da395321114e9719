/*
 * Reads the value that one selected binding of the active DeviceConfig currently produces and
 * fires onTrigger when it jumps between two consecutive frames. GetBinding finds the
 * DeviceInputController and picks the configured field. ReadValue turns that binding into a
 * number: 0 or 1 for a keyboard key, or the current device's reading otherwise. Update compares
 * each reading with the previous one, and the baseline flag forces a fresh first reading after
 * enabling or after the binding becomes unavailable.
 */
using UnityEngine;
using UnityEngine.Events;
using InControl;
using JALSALOR.Foundation;

namespace Drone
{
    /// <summary>
    /// 绑定项按键触发器 —— 跟"绑定项 + 按键"走,不再绑死某个具体键位。
    ///
    /// 挂在任意物体上,在 Inspector 里选一个"绑定项"(默认 VR 参数设置键),
    /// 把要执行的方法拖到 On Trigger(UnityEvent) 里即可。
    ///
    /// 按键 = 用户在按键绑定界面是按的哪个修改后的按键就是哪个,
    /// 这里直接读当前存档里该绑定项的值,用户怎么改都跟着变,无需改本脚本。
    ///
    /// 判定方式(帧间差量):
    ///   - 键盘:帧间按下边沿 → +1 一次
    ///   - 手柄摇杆:帧间数值差量 > 阈值 → 1 次(只认上升沿,防止来回拨动多触发)
    /// 用帧间差量而非绝对阈值,确保在所有帧率下都只触发一次。
    /// </summary>
    public class DeviceBindingTrigger : MonoBehaviour
    {
        public enum BindingField
        {
            leftInputX,
            leftInputY,
            rightInputX,
            rightInputY,
            viewSwitch,
            fpvModeSwitch,
            motorSwitch,
            resetPos,
            viewKeySwitch,
            fpvModeKeySwitch,
            resetKeyPos,
            cameraUp,
            cameraDown,
            screenCaptureKey,
            vrParamsKey,
        }

        [Tooltip("要监听哪个绑定项，默认 VR 参数设置键")]
        public BindingField bindingField = BindingField.vrParamsKey;

        [Tooltip("值变动超过这个量才算一次触发")]
        public float threshold = 0.5f;

        [Tooltip("只认数值上升（按下）时触发。关掉后按下(+1)和松开(-1)各触发一次")]
        public bool onlyOnPress = true;

        [Tooltip("留空则自动在场景里找 DeviceInputController（找不到每秒重试一次）")]
        public DeviceInputController deviceInput;

        [Tooltip("两次触发的最短间隔（秒），0 = 不限制；用来防止摇杆来回拨动连续炸事件")]
        public float cooldown = 0f;

        [Tooltip("触发时调用，可在 Inspector 里拖入要执行的方法（比如打开 VR 参数面板）")]
        public UnityEvent onTrigger = new UnityEvent();

        [Header("运行时状态（只读查看）")]
        [Tooltip("当前读到的值")]
        public float currentValue;
        [Tooltip("上一次读到的值")]
        public float lastValue;
        [Tooltip("累计触发次数")]
        public int triggerCount;

        /// <summary>
        /// False until one valid reading has been stored in lastValue. This keeps a key that is
        /// already held, or a stick already deflected, from counting as a fresh press.
        /// </summary>
        private bool _baselineReady;
        /// <summary>
        /// Starts at negative infinity so the very first trigger always passes the cooldown check.
        /// </summary>
        private float _lastTriggerTime = float.NegativeInfinity;
        /// <summary>
        /// Earliest unscaled time for the next scene search. It starts at 0, so the first search
        /// happens immediately.
        /// </summary>
        private float _nextFindTime;

        private void OnEnable()
        {
            _baselineReady = false;
            currentValue = 0f;
            lastValue = 0f;
        }

        private void Update()
        {
            InputBinding binding = GetBinding();
            // With no controller, config or valid binding, the baseline is dropped. The next valid
            // reading then only re-seeds lastValue instead of being compared with a stale value.
            if (binding == null || !binding.IsValid)
            {
                _baselineReady = false;
                currentValue = 0f;
                lastValue = 0f;
                return;
            }

            currentValue = ReadValue(binding);

            if (!_baselineReady)
            {
                _baselineReady = true;
                lastValue = currentValue;
                return;
            }

            // Example with threshold 0.5: a key going from 0 to 1 gives delta +1 and fires.
            // Releasing gives -1, which fires only when onlyOnPress is off. A stick pushed slowly,
            // 0.2 per frame, never exceeds the threshold, so it never fires.
            float delta = currentValue - lastValue;
            lastValue = currentValue;

            bool triggered = onlyOnPress ? delta > threshold : Mathf.Abs(delta) > threshold;
            if (!triggered) return;

            // lastValue has already advanced here, so an edge rejected by the cooldown is dropped,
            // not delayed. Unscaled time keeps the cooldown running while timeScale is 0.
            if (cooldown > 0f && Time.unscaledTime - _lastTriggerTime < cooldown) return;
            _lastTriggerTime = Time.unscaledTime;

            triggerCount++;
            onTrigger?.Invoke();
        }

        private InputBinding GetBinding()
        {
            if (deviceInput == null)
            {
                // Limits FindObjectOfType to at most one call per second while no controller
                // exists.
                if (Time.unscaledTime < _nextFindTime) return null;
                _nextFindTime = Time.unscaledTime + 1f;
                deviceInput = FindObjectOfType<DeviceInputController>();
                if (deviceInput == null) return null;
            }

            DeviceConfig config = deviceInput.CurrentDeviceConfig;
            if (config == null) return null;

            switch (bindingField)
            {
                case BindingField.leftInputX: return config.leftInputX;
                case BindingField.leftInputY: return config.leftInputY;
                case BindingField.rightInputX: return config.rightInputX;
                case BindingField.rightInputY: return config.rightInputY;
                case BindingField.viewSwitch: return config.viewSwitch;
                case BindingField.fpvModeSwitch: return config.fpvModeSwitch;
                case BindingField.motorSwitch: return config.motorSwitch;
                case BindingField.resetPos: return config.resetPos;
                case BindingField.viewKeySwitch: return config.viewKeySwitch;
                case BindingField.fpvModeKeySwitch: return config.fpvModeKeySwitch;
                case BindingField.resetKeyPos: return config.resetKeyPos;
                case BindingField.cameraUp: return config.cameraUp;
                case BindingField.cameraDown: return config.cameraDown;
                case BindingField.screenCaptureKey: return config.screenCaptureKey;
                case BindingField.vrParamsKey: return config.vrParamsKey;
            }
            // Reached only for an enum value that has no case above.
            return null;
        }

        private float ReadValue(InputBinding binding)
        {
            if (binding.inputType == InputType.Keyboard)
            {
                return Input.GetKey(binding.keyCode) ? 1f : 0f;
            }

            // Non-keyboard bindings read from the controller's current device. Without a device
            // the value is 0, which reads like a released input.
            InputDevice device = deviceInput != null ? deviceInput.CurrDevice : null;
            if (device == null) return 0f;
            return InputDeviceUtils.ReadValue(device, binding);
        }
    }
}
