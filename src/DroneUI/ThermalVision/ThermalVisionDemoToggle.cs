/*
 * Binds a UI Toggle and an optional Text label to the static
 * ThermalVisionRendererFeature.RuntimeEnabled flag. SetEnabled is the single path for every
 * change: it writes the flag, syncs the toggle without firing its event, and sets the label to ON
 * or OFF. Awake finds a toggle if none is assigned and applies startEnabled, Configure moves the
 * listener to a new toggle, and OnDestroy detaches it and switches the effect off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DroneUI.ThermalVision
{
    /// <summary>
    /// 运行模式中控制无人机热成像效果的开关。
    /// 该组件只修改渲染全局状态，不接触Timeline动画状态，因此设计态关闭时可安全无副作用。
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ThermalVisionDemoToggle : MonoBehaviour
    {
        [SerializeField, InspectorName("红外开关"), Tooltip("用于控制热成像效果的界面开关。")] private Toggle toggle;
        [SerializeField, InspectorName("状态文本"), Tooltip("显示热成像功能开启或关闭状态的文本。")] private Text stateLabel;
        [SerializeField, InspectorName("启动时启用"), Tooltip("进入运行模式时是否默认开启热成像效果。")] private bool startEnabled = false;

        /// <summary>
        /// Reads the shared static flag, so it reflects changes made by any instance or other code.
        /// </summary>
        public bool IsEnabled => ThermalVisionRendererFeature.RuntimeEnabled;

        /// <summary>
        /// 程序化生成Demo界面时指定开关和状态文本。
        /// </summary>
        public void Configure(Toggle targetToggle, Text targetStateLabel)
        {
            if (toggle != null)
            {
                // The old toggle is detached so it stops driving the flag once replaced.
                toggle.onValueChanged.RemoveListener(SetEnabled);
            }

            toggle = targetToggle;
            stateLabel = targetStateLabel;
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(SetEnabled);
            }

            // Reapplies the current flag so the new toggle and label show it immediately.
            SetEnabled(IsEnabled);
        }

        private void Awake()
        {
            if (toggle == null)
            {
                // The true argument lets a toggle on an inactive child be found.
                toggle = GetComponentInChildren<Toggle>(true);
            }

            if (toggle != null)
            {
                // Set without notify; the state is applied once below. Configure may already have
                // attached the listener, so it is removed first to keep a single one.
                toggle.SetIsOnWithoutNotify(startEnabled);
                toggle.onValueChanged.RemoveListener(SetEnabled);
                toggle.onValueChanged.AddListener(SetEnabled);
            }

            SetEnabled(startEnabled);
        }

        public void SetEnabled(bool enabled)
        {
            ThermalVisionRendererFeature.RuntimeEnabled = enabled;
            // SetIsOnWithoutNotify avoids onValueChanged calling SetEnabled again, and the
            // comparison skips the set when the toggle already matches.
            if (toggle != null && toggle.isOn != enabled)
            {
                toggle.SetIsOnWithoutNotify(enabled);
            }

            if (stateLabel != null)
            {
                stateLabel.text = enabled ? "ON" : "OFF";
            }
        }

        private void OnDestroy()
        {
            // The listener is removed because the toggle may outlive this component.
            if (toggle != null)
            {
                toggle.onValueChanged.RemoveListener(SetEnabled);
            }

            // 在删除来源Demo场景时清除运行时会话状态。
            ThermalVisionRendererFeature.RuntimeEnabled = false;
        }
    }
}
