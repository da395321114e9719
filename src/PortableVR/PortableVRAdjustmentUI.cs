/*
 * Keeps an on-screen overlay for a portable VR view in step with the rig's state: it shows a mode
 * button when switching is allowed and, in VR, a settings panel, an open button and a frame-rate
 * readout. Every LateUpdate saves pending preferences, then recomputes what is visible. The canvas
 * is lifted out of any parent canvas while shown and put back when hidden. The overlay's own
 * EventSystem takes over input while shown, and the others get back their enabled states
 * afterwards. Sliders and percent labels mirror the display's three image-adjustment values, and
 * the safe area sets the panel's anchors and scale.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PortableVR
{
    /// <summary>使用预制体中的 Canvas，并在显隐时改变按钮与面板，避免重建 UI 产生交互卡死。</summary>
    [DisallowMultipleComponent]
    public sealed class PortableVRAdjustmentUI : MonoBehaviour
    {
        [SerializeField] private PortableVRDisplay display;
        [SerializeField] private PortableVRRig rig;
        [SerializeField] private TMP_FontAsset font;
        [Header("预制体 UI 引用")]
        [SerializeField] private Canvas canvas;
        [SerializeField] private RectTransform safeRoot;
        [SerializeField] private RectTransform panel;
        [SerializeField] private GameObject showButton;
        [SerializeField] private GameObject modeButton;
        [SerializeField] private TMP_Text modeLabel;
        [SerializeField] private TMP_Text fpsLabel;
        [SerializeField] private GameObject fpsOverlay;
        [SerializeField] private Slider[] sliders = new Slider[3];
        [SerializeField] private TMP_Text[] values = new TMP_Text[3];
        [SerializeField] private Toggle fpsToggle;
        [SerializeField] private EventSystem overlayEventSystem;
        [Tooltip("首次启动或重置时是否显示帧率；运行时优先读取 PlayerPrefs。")]
        [SerializeField] private bool showFrameRate = true;
        /// <summary>
        /// Parallel arrays filled by AcquireInput; the slot for the overlay EventSystem is never
        /// written or restored, and inputAcquired stops a second capture from overwriting the saved
        /// states.
        /// </summary>
        private EventSystem[] previousEventSystems; private bool[] previousEventSystemStates; private bool inputAcquired;
        private bool expanded, wasVRMode;
        /// <summary>
        /// Null until FrameRateVisible first runs in play mode, so the stored preference is read
        /// once and then cached here.
        /// </summary>
        private bool? currentShowFrameRate;
        private int fpsFrames; private double fpsElapsed;
        /// <summary>
        /// shownValues starts with a NaN x so the first RefreshValues comparison fails and every
        /// slider and label is written; a zero lastScreen likewise forces UpdateSafeArea to run.
        /// </summary>
        private Rect lastSafeArea; private Vector2Int lastScreen; private Vector3 shownValues = new(float.NaN, 0, 0);

        /// <summary>
        /// The overlay fields hold the canvas's parent, sibling index and RectTransform layout from
        /// just before DetachNestedCanvas, so RestoreCanvasParent can undo it exactly.
        /// </summary>
        private bool overlayDetached;
        private Transform overlayParent; private int overlaySibling;
        private Vector3 overlayPosition, overlayScale, overlayAnchoredPosition;
        private Quaternion overlayRotation;
        private Vector2 overlayAnchorMin, overlayAnchorMax, overlayPivot, overlaySize;

        /// <summary>只有本 UI 的 Canvas/子节点允许在 VR 中获取、改变输入状态。</summary>
        public bool OwnsScreenElement(Behaviour element) => canvas != null && element != null && element.transform.IsChildOf(canvas.transform);
        /// <summary>
        /// With no rig assigned, only the display decides; with a rig assigned, it must also be
        /// active and enabled.
        /// </summary>
        private bool VRActive => display != null && display.isActiveAndEnabled && (rig == null || rig.isActiveAndEnabled);
        public bool IsVRMode => VRActive;
        public bool AreSettingsVisible => isActiveAndEnabled && VRActive && panel != null && panel.gameObject.activeInHierarchy;
        public bool IsAdjustmentControl(Selectable control) => panel != null && control != null && control.transform.IsChildOf(panel);
        private bool FrameRateVisible
        {
            get
            {
                if (!Application.isPlaying)
                {
                    return showFrameRate;
                }
                // Later changes go through SetFrameRateVisible or ResetSettings, which set the
                // cache directly, so the stored value is not read again.
                currentShowFrameRate ??= PortableVRPreferences.LoadShowFrameRate(showFrameRate);
                return currentShowFrameRate.Value;
            }
        }

        /// <summary>
        /// Restores the canvas before RefreshUI, which may detach it again, and clears the cached
        /// values so the layout and labels are rebuilt on the first frame.
        /// </summary>
        private void OnEnable() { RestoreCanvasParent(); expanded = false; shownValues.x = float.NaN; lastScreen = Vector2Int.zero; ResetFrameRate(); RefreshUI(); }
        private void LateUpdate()
        {
            // Saving comes first so queued preference writes go out before this frame's UI work.
            PortableVRPreferences.SavePendingChanges();
            // Safe area, values and FPS are only updated while the canvas is shown.
            RefreshUI(); if (canvas == null || !canvas.gameObject.activeInHierarchy) return;
            UpdateSafeArea(); RefreshValues(); RefreshFrameRate();
        }

        private void RefreshUI()
        {
            if (canvas == null || panel == null || overlayEventSystem == null) return;
            // The mode button needs only the rig and its permission, so the canvas can be shown
            // outside VR with just that button.
            bool vr = VRActive; bool showMode = rig != null && rig.isActiveAndEnabled && rig.AllowModeSwitchUI;
            bool show = isActiveAndEnabled && (vr || showMode);
            // Entering or leaving VR collapses the panel and restarts the FPS sample window.
            if (vr != wasVRMode) { expanded = false; ResetFrameRate(); wasVRMode = vr; }
            // Detaching happens before activation so the canvas never turns on while still nested.
            if (show) DetachNestedCanvas();
            canvas.gameObject.SetActive(show); if (!show) RestoreCanvasParent();
            // The panel and the open button are mutually exclusive, and neither appears outside
            // VR.
            panel.gameObject.SetActive(vr && expanded); if (showButton != null) showButton.SetActive(vr && !expanded);
            if (modeButton != null) modeButton.SetActive(showMode); if (modeLabel != null) modeLabel.text = vr ? "退出 VR" : "开启 VR";
            if (fpsOverlay != null) fpsOverlay.SetActive(vr && FrameRateVisible);
            if (fpsToggle != null) fpsToggle.SetIsOnWithoutNotify(FrameRateVisible);
            if (show) AcquireInput(); else ReleaseInput();
            // Set on every refresh so the overlay EventSystem never sends keyboard or gamepad
            // navigation.
            overlayEventSystem.sendNavigationEvents = false;
        }
        public void ToggleVRMode() { if (rig != null) rig.ToggleVRMode(); RefreshUI(); }
        public void ShowHideSettings() { if (!VRActive) return; expanded = !expanded; RefreshUI(); }
        /// <summary>
        /// No VR check is needed here; RefreshUI shows the panel only when VR is also active.
        /// </summary>
        public void ShowSettings() { expanded = true; RefreshUI(); }
        public void HideSettings() { expanded = false; RefreshUI(); }
        public void ResetSettings()
        {
            if (display != null) display.ResetImageAdjustment();
            // The cache is set to the inspector default and the stored value is cleared; the save
            // is forced rather than left pending.
            currentShowFrameRate = showFrameRate;
            if (Application.isPlaying)
            {
                PortableVRPreferences.ClearShowFrameRate();
                PortableVRPreferences.SavePendingChanges(true);
            }
            ResetFrameRate();
            RefreshUI(); RefreshValues();
        }
        public void SetSpacing(float value) => SetAxis(0, value);
        public void SetHeight(float value) => SetAxis(1, value);
        public void SetScale(float value) => SetAxis(2, value);
        public void DecreaseSpacing() => StepAxis(0, -0.01f);
        public void IncreaseSpacing() => StepAxis(0, 0.01f);
        public void DecreaseHeight() => StepAxis(1, -0.02f);
        public void IncreaseHeight() => StepAxis(1, 0.02f);
        public void DecreaseScale() => StepAxis(2, -0.05f);
        public void IncreaseScale() => StepAxis(2, 0.05f);
        /// <summary>
        /// Steps add to the current value, e.g. spacing 0.10 plus 0.01 asks for 0.11; any limit is
        /// left to SetImageAdjustment.
        /// </summary>
        private void StepAxis(int axis, float step) { if (display != null) SetAxis(axis, display.ImageAdjustment[axis] + step); }
        private void SetAxis(int axis, float value)
        {
            if (display == null) return;
            // Axis 0, 1 and 2 pick spacing, height and scale in the Vector3 indexer.
            Vector3 values = display.ImageAdjustment; values[axis] = value;
            display.SetImageAdjustment(values.x, values.y, values.z); RefreshValues();
        }
        private void RefreshValues()
        {
            if (display == null) return;
            Vector3 values = display.ImageAdjustment;
            // Unity's Vector3 equality is approximate, so tiny changes do not rewrite the widgets.
            if (values == shownValues) return;
            for (int index = 0; index < 3; index++)
            {
                if (index < sliders.Length && sliders[index] != null) sliders[index].SetValueWithoutNotify(values[index]);
                // Values are shown as percents: scale 1.05 gives "105%", spacing 0.03 gives "+3%",
                // -0.02 gives "-2%", and zero gives "0%" with no sign.
                if (index < this.values.Length && this.values[index] != null) this.values[index].text = (values[index] * 100).ToString(index == 2 ? "0'%'" : "+0'%';-0'%';0'%'", CultureInfo.InvariantCulture);
            }
            shownValues = values;
        }
        public void SetFrameRateVisible(bool visible)
        {
            // Only an actual change is saved, but the counters reset and the UI refreshes either
            // way.
            if (visible != FrameRateVisible)
            {
                currentShowFrameRate = visible;
                if (Application.isPlaying) PortableVRPreferences.SaveShowFrameRate(visible);
            }
            ResetFrameRate();
            RefreshUI();
        }
        private void ResetFrameRate() { fpsFrames = 0; fpsElapsed = 0; if (fpsLabel != null) fpsLabel.text = "FPS: --"; }
        private void RefreshFrameRate()
        {
            if (!VRActive || !FrameRateVisible || fpsLabel == null) return;
            // Frames collect for at least half a second of unscaled time; e.g. 30 frames over 0.5
            // s shows "FPS: 60.0 | 16.7 ms".
            fpsFrames++; fpsElapsed += Time.unscaledDeltaTime; if (fpsElapsed < 0.5) return;
            fpsLabel.text = string.Format(CultureInfo.InvariantCulture, "FPS: {0:F1} | {1:F1} ms", fpsFrames / fpsElapsed, fpsElapsed * 1000 / fpsFrames);
            fpsFrames = 0; fpsElapsed = 0;
        }
        private void UpdateSafeArea()
        {
            if (safeRoot == null) return;
            // An empty safe area falls back to the full screen.
            Rect area = Screen.safeArea; if (area.width <= 0 || area.height <= 0) area = new Rect(0, 0, Screen.width, Screen.height);
            // Nothing is recomputed unless the safe area or screen size changed.
            Vector2Int screen = new(Screen.width, Screen.height); if (area == lastSafeArea && screen == lastScreen) return;
            // Max(1) keeps the divide below from hitting zero.
            lastSafeArea = area; lastScreen = screen; Vector2 size = new(Mathf.Max(1, screen.x), Mathf.Max(1, screen.y));
            // Safe-area pixels become normalized anchors, e.g. a left inset of 60 px on a 2400 px
            // screen gives anchorMin.x 0.025.
            safeRoot.anchorMin = area.min / size; safeRoot.anchorMax = area.max / size; safeRoot.offsetMin = safeRoot.offsetMax = Vector2.zero;
            // Canvas updates are forced so scaleFactor is current, then the panel scale fits it
            // with 40 units of width and 100 of height to spare, capped at 1: a 1000-unit-wide
            // area and a 1200-unit panel give (1000-40)/1200 = 0.8.
            Canvas.ForceUpdateCanvases(); float s = Mathf.Min(1, Mathf.Min((area.width / canvas.scaleFactor - 40) / panel.sizeDelta.x, (area.height / canvas.scaleFactor - 100) / panel.sizeDelta.y));
            panel.localScale = Vector3.one * Mathf.Max(0.1f, s);
        }
        private void AcquireInput()
        {
            if (inputAcquired) return;
            // FindObjectsOfType returns only active EventSystems, so only those are disabled and
            // later restored.
            previousEventSystems = FindObjectsOfType<EventSystem>(); previousEventSystemStates = new bool[previousEventSystems.Length];
            for (int index = 0; index < previousEventSystems.Length; index++) { var eventSystem = previousEventSystems[index]; if (eventSystem == overlayEventSystem) continue; previousEventSystemStates[index] = eventSystem.enabled; eventSystem.enabled = false; }
            // The overlay system is activated only after the others are disabled, so one
            // EventSystem is left enabled.
            overlayEventSystem.gameObject.SetActive(true); inputAcquired = true;
        }
        private void ReleaseInput()
        {
            // The overlay system is switched off even when nothing was captured.
            if (overlayEventSystem != null) overlayEventSystem.gameObject.SetActive(false);
            if (!inputAcquired) return;
            // Destroyed systems are skipped; the rest get back the enabled state saved at capture.
            for (int index = 0; index < previousEventSystems.Length; index++) if (previousEventSystems[index] != null && previousEventSystems[index] != overlayEventSystem) previousEventSystems[index].enabled = previousEventSystemStates[index];
            previousEventSystems = null; previousEventSystemStates = null; inputAcquired = false;
        }
        private void DetachNestedCanvas()
        {
            // Detaches only when an ancestor, active or not, has a Canvas, and at most once until
            // restored.
            if (overlayDetached || canvas.transform.parent == null || canvas.transform.parent.GetComponentInParent<Canvas>(true) == null) return;
            RectTransform rect = (RectTransform)canvas.transform; overlayParent = rect.parent; overlaySibling = rect.GetSiblingIndex();
            overlayPosition = rect.localPosition; overlayRotation = rect.localRotation; overlayScale = rect.localScale;
            overlayAnchorMin = rect.anchorMin; overlayAnchorMax = rect.anchorMax; overlayPivot = rect.pivot; overlaySize = rect.sizeDelta;
            overlayAnchoredPosition = rect.anchoredPosition3D;
            // Made a scene root with unit scale and no rotation; the zero lastScreen forces the
            // safe-area layout to be redone.
            rect.SetParent(null, false); rect.localScale = Vector3.one; rect.localRotation = Quaternion.identity;
            overlayDetached = true; lastScreen = Vector2Int.zero;
        }
        private void RestoreCanvasParent()
        {
            if (!overlayDetached || canvas == null || overlayParent == null) return;
            if (!overlayParent.gameObject.activeInHierarchy) return; // HUD 本身正在关闭，避免无效激活警告。
            // The sibling index and anchors, pivot and size are restored before the positions, so
            // anchoredPosition3D is applied against the original anchors.
            RectTransform rect = (RectTransform)canvas.transform; rect.SetParent(overlayParent, false); rect.SetSiblingIndex(overlaySibling);
            rect.anchorMin = overlayAnchorMin; rect.anchorMax = overlayAnchorMax; rect.pivot = overlayPivot; rect.sizeDelta = overlaySize;
            rect.localPosition = overlayPosition; rect.anchoredPosition3D = overlayAnchoredPosition; rect.localRotation = overlayRotation; rect.localScale = overlayScale;
            overlayParent = null; overlayDetached = false; lastScreen = Vector2Int.zero;
        }
        /// <summary>
        /// Input is released and the canvas hidden before it is reparented, and the flags are
        /// cleared so the next OnEnable starts collapsed.
        /// </summary>
        private void OnDisable() { PortableVRPreferences.SavePendingChanges(true); ReleaseInput(); if (canvas != null) canvas.gameObject.SetActive(false); RestoreCanvasParent(); expanded = wasVRMode = false; ResetFrameRate(); }
        private void OnApplicationPause(bool paused) { if (paused) PortableVRPreferences.SavePendingChanges(true); }
        private void OnApplicationFocus(bool focused) { if (!focused) PortableVRPreferences.SavePendingChanges(true); }
        private void OnApplicationQuit() => PortableVRPreferences.SavePendingChanges(true);
        /// <summary>
        /// A detached canvas is a scene root that is not destroyed with this object, so it is
        /// destroyed here.
        /// </summary>
        private void OnDestroy() { if (overlayDetached && canvas != null) Destroy(canvas.gameObject); }
    }
}
