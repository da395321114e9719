/*
 * Accepts slider changes only while the left mouse button is held or a touch is active. Any other
 * change, such as gamepad navigation, is undone by writing back the last accepted value. Accepted
 * values go out through onValidValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UGUISliderGamepadFilterUtil : MonoBehaviour
{
    [Tooltip("要监听的 UGUI Slider")]
    public Slider targetSlider;

    [Tooltip("仅在鼠标左键或触摸时触发")]
    public UnityEvent<float> onValidValueChanged = new UnityEvent<float>();
    /// <summary>
    /// It starts at the slider's value in Awake and moves with each accepted change; rejected
    /// changes snap back to it.
    /// </summary>
    private float _lastValidValue;       // 上一个有效值
    /// <summary>
    /// This is true only during the revert below, so any change event raised in that window is
    /// ignored.
    /// </summary>
    private bool _isReverting = false;

    private void Awake()
    {
        if (targetSlider == null) targetSlider = GetComponent<Slider>();
        if (targetSlider == null)
        {
            Debug.LogError("[UGUISliderGamepadFilterUtil] 未找到 Slider", this);
            return;
        }
        _lastValidValue = targetSlider.value;
        targetSlider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    private void OnSliderValueChanged(float currentValue)
    {
        if (_isReverting) return;

        // Input is polled at the moment of the change, not at the start of the drag, through the
        // legacy Input class.
        bool isMouseOrTouch = Input.GetMouseButton(0) || Input.touchCount > 0;

        if (isMouseOrTouch)
        {
            // 合法变化：记录新的有效值并触发事件
            _lastValidValue = currentValue;
            onValidValueChanged.Invoke(currentValue);
        }
        else
        {
            // 非法变化（手柄）：强制恢复为上一个有效值
            _isReverting = true;
            // onValueChanged has already fired for the rejected value, so other listeners on the
            // slider saw it; only onValidValueChanged subscribers are shielded.
            targetSlider.SetValueWithoutNotify(_lastValidValue);
            _isReverting = false;
        }
    }

    // 清理监听
    private void OnDestroy()
    {
        if (targetSlider != null)
            targetSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
    }
}
