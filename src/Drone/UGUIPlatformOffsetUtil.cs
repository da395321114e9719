/*
 * Overwrites a RectTransform's anchors, optionally its pivot, and then its anchoredPosition3D,
 * always in that order, because the position is measured from whatever anchor and pivot were just
 * set. Start does this once when ShouldApply is true, which means on OpenHarmony players or in the
 * editor with the preview flag set. Code and the context menu can call ApplyLayout at any time.
 * With AddToCurrent each call adds the offset again, so repeated calls keep moving the element.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Drone
{
/// <summary>
/// UGUI 平台布局偏移工具。
/// <para>
/// 使用场景：项目支持「非鸿蒙第三方 Android」与「鸿蒙」两种平台共用一版界面，
/// 但两个平台的参考分辨率（模拟手机屏幕比例）不同，导致元素应当贴在右下角、
/// 但按统一坐标摆放时错位。本脚本在运行时一次性修改 RectTransform 的锚点 /
/// pivot / 坐标，使元素贴住正确的角落。
/// </para>
/// <para>
/// 设计原则：
/// <list type="bullet">
/// <item>只操作 <see cref="RectTransform"/>，不修改 localScale——避免破坏布局层当前的
/// 缩放机制，也避免缩放变化连带改变子物体的屏幕尺寸与描边线宽。</item>
/// <item>只改锚点与坐标这两项「位置语义」，不动 sizeDelta，保证可读文字的渲染像素
/// 尺寸恒定。</item>
/// </list>
/// </para>
/// </summary>
[DisallowMultipleComponent]
public class UGUIPlatformOffsetUtil : MonoBehaviour
{
    /// <summary>
    /// Filled by Reset when the component is added, and by ApplyLayout from this object's own
    /// transform if it is still empty.
    /// </summary>
    [Header("要操作的目标")]
    [Tooltip("留空则默认取自身；挂在容器上时可以在这里指定真正要改的子节点 RectTransform")]
    public RectTransform rectTransform;

    [Header("① 锚点（先执行）")]
    [Tooltip("勾选后才会修改锚点；不勾则完全保留 prefab 里的锚点设置")]
    public bool applyAnchor = true;

    [Tooltip("锚点左下（anchorMin），取值 0~1。右下角填 (1,0)，左下角 (0,0)，居中 (0.5,0.5)。" +
             "建议与 anchorMax 填成同一个点")]
    public Vector2 harmonyAnchorMin = new Vector2(1f, 0f);

    [Tooltip("锚点右上（anchorMax）。与 anchorMin 相同 = 点锚点（非拉伸），此时 sizeDelta 语义不变")]
    public Vector2 harmonyAnchorMax = new Vector2(1f, 0f);

    [Header("② Pivot（可选，锚点定完再定）")]
    [Tooltip("勾选后才会修改 Pivot（轴心）。Pivot 决定「坐标点」落在元素自身的哪个位置，" +
             "改锚点后位置偏了多半要连它一起调")]
    public bool applyPivot = false;

    [Tooltip("目标 Pivot。右下角对齐通常配 (1,0)：元素右下边缘正好压住锚点")]
    public Vector2 harmonyPivot = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// SetAbsolute overwrites the position with harmonyOffset; AddToCurrent adds harmonyOffset to
    /// the current position.
    /// </summary>
    public enum PositionApplyMode
    {
        SetAbsolute,
        AddToCurrent
    }

    [Tooltip("SetAbsolute：直接赋值（无视编辑器里的旧坐标）；AddToCurrent：在旧坐标上累加")]
    public PositionApplyMode positionMode = PositionApplyMode.SetAbsolute;

    [Header("③ 坐标（最后执行）")]
    [Tooltip("鸿蒙下使用的 anchoredPosition3D（像素；X 右为正、Y 上为正、Z 前为正）")]
    public Vector3 harmonyOffset = Vector3.zero;

    [Header("调试")]
    [Tooltip("仅编辑器调参用：勾上后即使不在鸿蒙平台，Start 时也会应用一次，方便在编辑器里预览效果；打包运行时无效")]
    public bool applyOffsetInEditorPreview = false;

    [Tooltip("布局应用完成后触发，便于在 Inspector 里挂后续联动（如二次刷新、日志埋点）")]
    public UnityEvent onApplied = new UnityEvent();

    private void Reset()
    {
        // Reset is the editor callback for adding or resetting the component; the cast yields null
        // when the object has a plain Transform.
        rectTransform = transform as RectTransform;
    }

    private void Start()
    {
        // Runs only once at Start; later changes to the flags take effect only if ApplyLayout is
        // called again.
        if (ShouldApply())
        {
            ApplyLayout();
        }
    }

    /// <summary>
    /// 是否应该应用布局，外部也可调用此方法提前判断。
    /// </summary>
    public bool ShouldApply()
    {
        // True in the HarmonyOS player, and in the editor with the preview flag set; other players
        // keep the prefab's layout.
        return Application.platform == RuntimePlatform.OpenHarmony || applyOffsetInEditorPreview && Application.isEditor;
    }

    [ContextMenu("立即应用布局")]
    public void ApplyLayout()
    {
        // Parameterless overload used by the context menu; it always raises onApplied.
        ApplyLayout(true);
    }

    /// <summary>
    /// 应用布局。
    /// </summary>
    /// <param name="invokeEvent">是否触发 <see cref="onApplied"/>。
    /// 当本组件被外部脚本每帧/每次刷新反复写回时，可传 false 避免监听器被高频触发。</param>
    public void ApplyLayout(bool invokeEvent)
    {
        if (rectTransform == null)
        {
            // Falls back to this object's transform; on a non-UI object it stays null and the
            // error below is logged.
            rectTransform = transform as RectTransform;
        }

        if (rectTransform == null)
        {
            Debug.LogError("[UGUIPlatformOffsetUtil] 挂载对象不是 UGUI 元素（缺少 RectTransform），无法应用布局。", this);
            return;
        }

        // ① 锚点
        if (applyAnchor)
        {
            // 锚点拉伸（anchorMin != anchorMax）时元素会跟随父物体尺寸变化，
            // 此时 anchoredPosition 的语义也会变（变成「相对锚点参考框的偏移」而非屏幕绝对坐标），
            // 给出醒目提示而不是静默地产生反直觉效果。
            if (!Mathf.Approximately(harmonyAnchorMin.x, harmonyAnchorMax.x)
                || !Mathf.Approximately(harmonyAnchorMin.y, harmonyAnchorMax.y))
            {
                // Only a warning; the stretched anchors are still applied below.
                Debug.LogWarning("[UGUIPlatformOffsetUtil] anchorMin 与 anchorMax 不相等（拉伸锚点），" +
                                 "此时 anchoredPosition 的意义是「跟随父物体尺寸缩放」，确认这是你要的行为。", this);
            }

            rectTransform.anchorMin = harmonyAnchorMin;
            rectTransform.anchorMax = harmonyAnchorMax;
        }

        // ② Pivot
        if (applyPivot)
        {
            rectTransform.pivot = harmonyPivot;
        }

        // ③ 坐标（放最后：锚点 / pivot 改变参考点后，坐标的偏移基准跟着变）
        if (positionMode == PositionApplyMode.AddToCurrent)
        {
            // Example: current (10, 20, 0) plus offset (-50, 30, 0) gives (-40, 50, 0), and a
            // second call gives (-90, 80, 0).
            rectTransform.anchoredPosition3D += harmonyOffset;
        }
        else
        {
            rectTransform.anchoredPosition3D = harmonyOffset;
        }

        if (invokeEvent)
        {
            onApplied.Invoke();
        }
    }
}
}
