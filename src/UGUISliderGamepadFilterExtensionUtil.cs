/*
 * Extension methods that attach a UGUISliderGamepadFilterUtil to a slider on demand and add or
 * remove listeners on its filtered event, so callers hear only pointer-driven changes. The add
 * method reuses an existing filter or creates one, and points it at this slider before
 * subscribing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public static class UGUISliderGamepadFilterExtensionUtil
{
    public static UGUISliderGamepadFilterUtil AddUGUIGamepadFilterListener(
        this Slider slider, UnityAction<float> listener)
    {
        if (slider == null)
        {
            Debug.LogError("[UGUISliderGamepadFilterExtensionUtil] Slider 为空");
            return null;
        }

        var filter = slider.GetComponent<UGUISliderGamepadFilterUtil>();
        if (filter == null)
        {
            // On an active object, AddComponent runs the filter's Awake at once, binding it to the
            // Slider on the same object before the checks below.
            filter = slider.gameObject.AddComponent<UGUISliderGamepadFilterUtil>();
        }

        // 确保 targetSlider 始终指向正确的 Slider
        if (filter.targetSlider == null)
        {
            filter.targetSlider = slider;
        }
        else if (filter.targetSlider != slider)
        {
            Debug.LogWarning("[UGUISliderGamepadFilterExtensionUtil] 修正 targetSlider 引用", slider);
            // Reassigning changes which slider gets reverted; it doesn't move the listener the
            // filter registered in Awake.
            filter.targetSlider = slider;
        }

        filter.onValidValueChanged.AddListener(listener);
        return filter;
    }

    public static void RemoveUGUIGamepadFilterListener(
        this Slider slider, UnityAction<float> listener)
    {
        if (slider == null) return;
        var filter = slider.GetComponent<UGUISliderGamepadFilterUtil>();
        // Nothing happens without a filter, and the component stays on the slider after its last
        // listener is removed.
        if (filter != null)
            filter.onValidValueChanged.RemoveListener(listener);
    }

    public static UGUISliderGamepadFilterUtil GetUGUIGamepadFilterUtil(
        this Slider slider)
    {
        // This returns null for a null slider or one without a filter, and never adds a filter.
        return slider?.GetComponent<UGUISliderGamepadFilterUtil>();
    }
}
