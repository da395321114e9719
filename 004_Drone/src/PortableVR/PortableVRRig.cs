using UnityEngine;

namespace PortableVR
{
    /// <summary>手机 VR 的模式开关：进入 VR 时启用分屏显示与头部追踪等组件，退出时关闭它们。</summary>
    [DisallowMultipleComponent]
    public sealed class PortableVRRig : MonoBehaviour
    {
        [Tooltip("VR 模式下启用、普通模式下关闭的组件（分屏显示、头部追踪）。")]
        [SerializeField] private Behaviour[] vrComponents = new Behaviour[0];
        [Tooltip("是否在屏幕上显示开启/退出 VR 的按钮。")]
        [SerializeField] private bool allowModeSwitchUI = true;

        public bool AllowModeSwitchUI => allowModeSwitchUI;
        public bool IsVRMode { get; private set; }

        public void EnterVR() => SetVRMode(true);
        public void ToggleVRMode() => SetVRMode(!IsVRMode);

        private void SetVRMode(bool vr)
        {
            IsVRMode = vr;
            foreach (var component in vrComponents) if (component != null) component.enabled = vr;
        }
    }
}
