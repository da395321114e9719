/*
 * Re-raises the pause events of the TimeScaleManager singleton through this component's own
 * UnityEvents, so listeners can be wired in the Inspector. It subscribes in Awake and unsubscribes
 * in OnDestroy, both against the cached manager reference.
 */
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;

namespace Drone
{
/// <summary>
/// 挂载到ZUI游戏中心管理器的时间缩放暂停事件转发器
/// 监听 TimeScaleManager 中 SetPauseState 的结果（是否成功由 SetPauseState 判定），统一转发为可序列化的 UnityEvent
/// </summary>
public class TimeScaleEventRelayUtil : MonoBehaviour
{
    [Header("事件转发")]
    public UnityEvent<bool> OnPauseStateChanged;
    public UnityEvent<bool> OnPauseStateChangedReverse;
    private TimeScaleManager _timeScaleManager;

    void Awake()
    {
        // Looked up once in Awake; if the manager is not available then, this component never
        // subscribes, even if one appears later.
        _timeScaleManager = MonoSingleton<TimeScaleManager>.Instance;
        if (_timeScaleManager == null)
        {
            Debug.LogWarning("TimeScaleEventRelayUtil: TimeScaleManager 实例不存在，无法订阅事件。");
            return;
        }

        // 订阅 TimeScaleManager 的成功事件（SetPauseState 内部保证只有状态变化成功时才触发）
        _timeScaleManager.OnPauseStateChanged.AddListener(OnPauseStateChangedHandler);
        _timeScaleManager.OnPauseStateChangedReverse.AddListener(OnPauseStateChangedReverseHandler);
    }

    void OnDestroy()
    {
        // Skips removal when Awake found no manager, since nothing was added.
        if (_timeScaleManager == null) return;

        _timeScaleManager.OnPauseStateChanged.RemoveListener(OnPauseStateChangedHandler);
        _timeScaleManager.OnPauseStateChangedReverse.RemoveListener(OnPauseStateChangedReverseHandler);
    }

    /// <summary>
    /// 正向暂停事件的回调转发
    /// 发送正向事件：true = 暂停，false = 恢复
    /// </summary>
    private void OnPauseStateChangedHandler(bool isPaused)
    {
        // Passes the value through unchanged; the ?. allows the event field to be unassigned.
        OnPauseStateChanged?.Invoke(isPaused);
    }

    /// <summary>
    /// 反向暂停事件的回调转发
    /// 发送反向事件：true = 恢复，false = 暂停（与正向事件相反）
    /// </summary>
    private void OnPauseStateChangedReverseHandler(bool isResumed)
    {
        OnPauseStateChangedReverse?.Invoke(isResumed);
    }
}
}
