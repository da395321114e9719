/*
 * Broadcasts the four joystick axis values of the scene's DeviceInputController through float
 * UnityEvents on every frame, whether or not they changed. The controller is looked up in Start,
 * which replaces any reference set in the Inspector. LateUpdate repeats the lookup each frame
 * until one is found. Because it runs in LateUpdate, listeners get values after every Update of
 * the current frame has run.
 */
using UnityEngine;
using UnityEngine.Events;
using InControl;
using JALSALOR.Foundation;

namespace Drone
{
    // ============================================================
    //  输入值事件转发器 —— 挂在场景里任意一个 GameObject 上
    //  拖到物体上,在 Inspector 里把"值"事件拖给你的方法即可。
    // ============================================================
    public class DeviceInputEventRelay : MonoBehaviour
    {
        [SerializeField] private DeviceInputController _controller;

        public UnityEvent<float> onLeftJoystickX = new UnityEvent<float>();
        public UnityEvent<float> onLeftJoystickY = new UnityEvent<float>();
        public UnityEvent<float> onRightJoystickX = new UnityEvent<float>();
        public UnityEvent<float> onRightJoystickY = new UnityEvent<float>();

        private void Start()
        {
            _controller = FindFirstObjectByType<DeviceInputController>();
            if (_controller == null)
            {
                Debug.LogWarning("[DeviceInputEventRelay] 场景中未找到 DeviceInputController。", this);
            }
        }

        private void LateUpdate()
        {
            if (_controller == null)
            {
                _controller = FindFirstObjectByType<DeviceInputController>();
                // Unlike DeviceBindingTrigger, this search is not throttled, so it runs every
                // frame while no controller exists.
                if (_controller == null) return;
            }

            onLeftJoystickX.Invoke(_controller.LeftJoystickX);
            onLeftJoystickY.Invoke(_controller.LeftJoystickY);
            onRightJoystickX.Invoke(_controller.RightJoystickX);
            onRightJoystickY.Invoke(_controller.RightJoystickY);
        }
    }
}
