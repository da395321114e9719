/*
 * Turns two controller sticks into navigation and actions on a fixed list of UI controls, with no
 * raycasting of its own. External code feeds axis values through the three setters; each
 * LateUpdate checks that the settings panel is visible, keeps one selected option in sync with the
 * EventSystem, and reads the axes. A stick counts only after it has gone back inside the release
 * threshold and then past the press threshold, and samples older than InputTimeout are ignored.
 * The left stick moves to the nearest control in screen space, and the right stick steps sliders,
 * sets toggles or clicks buttons. The selected option's highlight is recolored and restored from
 * colors saved in OnEnable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PortableVR
{
    /// <summary>把控制器摇杆转换为标准 UI 交互，不做独立的射线碰撞检测。</summary>
    [DisallowMultipleComponent]
    public sealed class PortableVRControllerUI : MonoBehaviour
    {
        [Serializable]
        public sealed class Option
        {
            /// <summary>
            /// The highlight is recolored while selected; step is added per repeat only when
            /// control is a Slider.
            /// </summary>
            public Selectable control;
            public Graphic highlight;
            public float step = 0.01f;
        }

        [SerializeField] private PortableVRAdjustmentUI ui;
        [SerializeField] private Canvas canvas;
        [SerializeField] private Option[] options = Array.Empty<Option>();
        [Header("摇杆操作")]
        [Tooltip("左摇杆按控件位置上下左右选择，右摇杆左右调整；按钮向右执行，开关右开左关。")]
        [Range(0.1f, 1f)] [SerializeField] private float pressThreshold = 0.6f;
        [Range(0f, 0.5f)] [SerializeField] private float releaseThreshold = 0.2f;
        [SerializeField] private Color selectedColor = new(0.08f, 0.48f, 0.56f, 0.85f);
        /// <summary>
        /// Delay after the first move in a new direction; the intervals below set later repeats
        /// while the stick stays held.
        /// </summary>
        [Min(0.1f)] [SerializeField] private float repeatDelay = 0.45f;
        [Min(0.05f)] [SerializeField] private float selectionRepeatInterval = 0.2f;
        [Min(0.02f)] [SerializeField] private float adjustmentRepeatInterval = 0.1f;
        /// <summary>
        /// Colors captured in OnEnable, indexed like options, so restoring a highlight needs no
        /// extra state.
        /// </summary>
        private Color[] originalColors;
        /// <summary>
        /// selected is -1 when nothing is selected; adjustDirection is -1, 0 or 1.
        /// </summary>
        private int selected = -1, adjustDirection;
        private Vector2 selectAxis; private Vector2Int selectDirection;
        private float adjustAxis;
        private double nextSelection, nextAdjustment;
        private bool selectArmed, adjustArmed, wasVisible, wasVRMode;
        /// <summary>
        /// Negative infinity marks no sample yet; a sample counts only within InputTimeout (0.25
        /// s), so an axis that stops being fed acts like a released stick.
        /// </summary>
        private double selectXSampleTime = double.NegativeInfinity;
        private double selectYSampleTime = double.NegativeInfinity;
        private double adjustSampleTime = double.NegativeInfinity;
        private const double InputTimeout = 0.25;
        /// <summary>
        /// Reused buffer for GetWorldCorners to avoid allocating each frame.
        /// </summary>
        private readonly Vector3[] navigationCorners = new Vector3[4];

        public Selectable SelectedControl => selected >= 0 && selected < options.Length ? options[selected].control : null;
        public void SetSelectHorizontalAxis(float value)
        {
            selectAxis.x = FiniteAxis(value);
            selectXSampleTime = Time.unscaledTimeAsDouble;
        }
        public void SetSelectAxis(float value)
        {
            selectAxis.y = FiniteAxis(value);
            selectYSampleTime = Time.unscaledTimeAsDouble;
        }
        public void SetAdjustAxis(float value)
        {
            adjustAxis = FiniteAxis(value);
            adjustSampleTime = Time.unscaledTimeAsDouble;
        }
        /// <summary>
        /// NaN and infinity become 0, i.e. centered; all else is clamped to [-1, 1].
        /// </summary>
        private static float FiniteAxis(float value) => float.IsNaN(value) || float.IsInfinity(value) ? 0f : Mathf.Clamp(value, -1f, 1f);

        private void OnEnable()
        {
            // Highlight colors are captured on each enable, so they must hold their normal colors
            // at that moment.
            originalColors = new Color[options.Length];
            for (int index = 0; index < options.Length; index++)
            {
                if (options[index].highlight != null) originalColors[index] = options[index].highlight.color;
            }
            selected = -1; wasVisible = false;
            ResetInput();
        }

        private void LateUpdate() => ProcessInput(Time.unscaledTimeAsDouble);
        private void ProcessInput(double now)
        {
            bool visible = ui != null && ui.AreSettingsVisible && canvas != null && canvas.isActiveAndEnabled;
            bool vr = ui != null && ui.IsVRMode;
            // A hidden panel drops the selection and all stick state.
            if (!visible) { ClearSelection(); ResetInput(); wasVisible = false; return; }
            // Showing the panel again or a VR mode change starts from a clean, unarmed state.
            if (!wasVisible || vr != wasVRMode) { ClearSelection(); ResetInput(); }
            wasVisible = true; wasVRMode = vr;
            // The clear restores the stale highlight before the first available option is picked.
            if (!Available(selected)) ClearSelection();
            if (!Available(selected)) SelectFirstAvailable();
            if (selected < 0) return;

            // A control selected elsewhere, e.g. by pointer, becomes the stick's selection if it
            // is one of the options.
            GameObject current = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (current != null)
            {
                for (int index = 0; index < options.Length; index++)
                {
                    if (Available(index) && options[index].control.gameObject == current && selected != index)
                    {
                        Select(index);
                        break;
                    }
                }
            }

            bool hasXSample = now - selectXSampleTime <= InputTimeout;
            bool hasYSample = now - selectYSampleTime <= InputTimeout;
            // Selection needs fresh samples on both axes; one stale axis disarms it.
            bool hasSelectSample = hasXSample && hasYSample;
            bool hasAdjustSample = now - adjustSampleTime <= InputTimeout;
            float selectMagnitude = Mathf.Max(Mathf.Abs(selectAxis.x), Mathf.Abs(selectAxis.y));
            if (!hasSelectSample)
            {
                selectArmed = false;
                selectDirection = Vector2Int.zero;
            }
            else if (selectMagnitude <= releaseThreshold)
            {
                selectArmed = true;
                selectDirection = Vector2Int.zero;
            }
            else if (selectArmed && selectMagnitude >= pressThreshold)
            {
                Vector2Int direction = GetSelectionDirection();
                // A new direction moves at once, then waits repeatDelay (0.45 s) before repeating
                // every selectionRepeatInterval (0.2 s) while held.
                if (direction != selectDirection || now >= nextSelection)
                {
                    bool newDirection = direction != selectDirection;
                    selectDirection = direction;
                    SelectInDirection(direction);
                    nextSelection = now + (newDirection ? repeatDelay : selectionRepeatInterval);
                }
            }

            if (!hasAdjustSample)
            {
                adjustArmed = false;
                adjustDirection = 0;
            }
            else if (Mathf.Abs(adjustAxis) <= releaseThreshold)
            {
                adjustArmed = true;
                adjustDirection = 0;
            }
            else if (adjustArmed && Mathf.Abs(adjustAxis) >= pressThreshold)
            {
                int direction = adjustAxis > 0f ? 1 : -1;
                bool newDirection = direction != adjustDirection;
                Option option = options[selected];
                Slider slider = option.control as Slider;
                // Only sliders repeat while held; other controls act once per new direction.
                if (newDirection || (slider != null && now >= nextAdjustment))
                {
                    adjustDirection = direction;
                    nextAdjustment = now + (newDirection ? repeatDelay : adjustmentRepeatInterval);
                    if (slider != null)
                    {
                        slider.value += direction * option.step;
                    }
                    else
                    {
                        // Disarmed so the stick must return inside the release threshold before
                        // the next toggle or click.
                        adjustArmed = false;
                        // Right turns the toggle on, left turns it off; a button reacts only to
                        // right.
                        if (option.control is Toggle toggle) toggle.isOn = direction > 0;
                        // 开关与按钮没有可重复的调整值，只在穿越阈值的单次操作中触发。
                        else if (option.control is Button button && direction > 0) button.onClick.Invoke();
                    }
                }
            }

            // 按钮或开关触发的 UI 回调可能会在其它脚本中隐藏菜单。
            if (!Available(selected))
            {
                ClearSelection();
                SelectFirstAvailable();
            }
        }

        /// <summary>
        /// An option counts only if its control sits under the adjustment panel and is active,
        /// enabled and interactable.
        /// </summary>
        private bool Available(int index) => index >= 0 && index < options.Length && options[index].control != null && ui != null && ui.IsAdjustmentControl(options[index].control) && options[index].control.isActiveAndEnabled && options[index].control.IsInteractable();
        private void SelectFirstAvailable()
        {
            for (int index = 0; index < options.Length; index++) if (Available(index)) { Select(index); return; }
            ClearSelection();
        }

        /// <summary>
        /// The larger axis wins, but a held direction keeps priority within 0.1: x 0.7 and y 0.75
        /// stay horizontal while moving horizontally, since 0.7 + 0.1 &gt;= 0.75.
        /// </summary>
        private Vector2Int GetSelectionDirection()
        {
            float x = Mathf.Abs(selectAxis.x);
            float y = Mathf.Abs(selectAxis.y);
            bool horizontal = x > y;
            // 仍按住时优先保留当前方向，对角附近不会来回抖动。
            if (selectDirection.x != 0 && x >= pressThreshold && x + 0.1f >= y) horizontal = true;
            else if (selectDirection.y != 0 && y >= pressThreshold && y + 0.1f >= x) horizontal = false;

            return horizontal
                ? new Vector2Int(selectAxis.x > 0f ? 1 : -1, 0)
                : new Vector2Int(0, selectAxis.y > 0f ? 1 : -1);
        }

        /// <summary>
        /// Picks the nearest available control more than 0.5 px ahead in screen space; with no
        /// candidate the selection stays put.
        /// </summary>
        private void SelectInDirection(Vector2Int direction)
        {
            Rect origin = GetScreenRect(selected);
            bool horizontal = direction.x != 0;
            int best = -1;
            float bestPrimary = float.PositiveInfinity;
            float bestSecondary = float.PositiveInfinity;

            for (int index = 0; index < options.Length; index++)
            {
                if (index == selected || !Available(index)) continue;
                Rect target = GetScreenRect(index);
                Vector2 offset = target.center - origin.center;
                float primary = horizontal ? offset.x * direction.x : offset.y * direction.y;
                if (primary <= 0.5f) continue;

                // Vertical overlap of more than 0.5 px means the same row: horizontal moves stay
                // in the row, vertical moves must leave it.
                bool overlaps = Mathf.Min(origin.yMax, target.yMax) - Mathf.Max(origin.yMin, target.yMin) > 0.5f;
                if (horizontal != overlaps) continue;
                float secondary = Mathf.Abs(horizontal ? offset.y : offset.x);
                // Distances within 0.5 px tie, and the one closer on the other axis wins.
                if (primary < bestPrimary - 0.5f ||
                    (Mathf.Abs(primary - bestPrimary) <= 0.5f && secondary < bestSecondary))
                {
                    best = index; bestPrimary = primary; bestSecondary = secondary;
                }
            }
            if (best >= 0) Select(best);
        }

        private Rect GetScreenRect(int index)
        {
            RectTransform rect = (RectTransform)options[index].control.transform;
            rect.GetWorldCorners(navigationCorners);
            // Screen-space overlay canvases need a null camera for WorldToScreenPoint.
            Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, navigationCorners[0]);
            Vector2 max = min;
            for (int corner = 1; corner < navigationCorners.Length; corner++)
            {
                Vector2 point = RectTransformUtility.WorldToScreenPoint(camera, navigationCorners[corner]);
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }
            // The bounds of all four projected corners, so rotated or scaled controls still get an
            // axis-aligned rect.
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private void Select(int index)
        {
            if (index == selected) return;
            RestoreHighlight();
            selected = index;
            if (options[index].highlight != null) options[index].highlight.color = selectedColor;
            // Adjustment is disarmed so a right stick already held does not act on the new control
            // until released.
            adjustArmed = false;
            adjustDirection = 0;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(options[index].control.gameObject);
        }
        private void RestoreHighlight()
        {
            if (selected >= 0 && selected < options.Length && originalColors != null && selected < originalColors.Length && options[selected].highlight != null) options[selected].highlight.color = originalColors[selected];
        }
        private void ClearSelection()
        {
            Selectable control = SelectedControl;
            // The EventSystem selection is cleared only when it still points at this option's
            // control.
            if (control != null && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == control.gameObject) EventSystem.current.SetSelectedGameObject(null);
            RestoreHighlight(); selected = -1;
        }
        private void ResetInput()
        { selectArmed = adjustArmed = false; selectDirection = Vector2Int.zero; adjustDirection = 0; selectAxis = Vector2.zero; adjustAxis = 0f; selectXSampleTime = selectYSampleTime = adjustSampleTime = double.NegativeInfinity; }
        /// <summary>
        /// A focus change drops stick state so no stale deflection fires on return.
        /// </summary>
        private void OnApplicationFocus(bool focused) => ResetInput();
        private void OnDisable() { ClearSelection(); ResetInput(); wasVisible = false; }
        private void OnValidate()
        {
            pressThreshold = Mathf.Clamp(pressThreshold, 0.1f, 1f);
            // releaseThreshold is kept at least 0.05 below pressThreshold so the band between them
            // cannot close.
            releaseThreshold = Mathf.Clamp(releaseThreshold, 0f, pressThreshold - 0.05f);
        }
    }
}
