/*
 * Switches the rig between normal and VR mode through one private path, SetVRMode, which records
 * IsVRMode and then turns the display, the head tracking and each non-null entry of vrComponents
 * on or off together, skipping unset references. EnterVR and ToggleVRMode are the public entry
 * points; the mode-switch flag is only exposed read-only.
 */
using System.Linq;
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
        [SerializeField] private bool allowModeSwitchUI;
        [SerializeField] private PortableVRDisplay display;
        [SerializeField] private PortableVRHeadTracking headTracking;
        [SerializeField] private PortableVRAdjustmentUI adjustmentUI;
        [Tooltip("进入 VR 时交给分屏显示的源相机；为空时使用当时的主相机。")]
        [SerializeField] private Camera sourceCamera;
        [Tooltip("VR 中隐藏的屏幕 UI；调节 UI 自己的元素不会被隐藏。")]
        [SerializeField] private Behaviour[] screenElements = new Behaviour[0];

        public bool AllowModeSwitchUI => allowModeSwitchUI;
        public bool IsVRMode { get; private set; }

        public void EnterVR() => SetVRMode(true);
        public void ToggleVRMode() => SetVRMode(!IsVRMode);

        /// <summary>
        /// The display is bound to the source camera and the screen UI while it is still off, as
        /// PortableVRDisplay.Configure requires; without a camera it keeps its own.
        /// </summary>
        private void SetVRMode(bool vr)
        {
            // Once in VR the display is already enabled, so a repeated EnterVR keeps its first
            // binding and only re-enables the components.
            if (vr && display != null && !display.enabled)
            {
                Camera source = sourceCamera != null ? sourceCamera : Camera.main;
                // Null entries and elements the adjustment UI owns are dropped from the list, so
                // the adjustment UI stays on screen in VR.
                if (source != null) display.Configure(source, screenElements.Where(element => element != null && (adjustmentUI == null || !adjustmentUI.OwnsScreenElement(element))).ToArray());
            }
            IsVRMode = vr;
            if (display != null) display.enabled = vr;
            if (headTracking != null) headTracking.enabled = vr;
            foreach (var component in vrComponents) if (component != null) component.enabled = vr;
        }
    }
}
