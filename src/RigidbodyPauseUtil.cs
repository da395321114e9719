/*
 * Freezes a Rigidbody or Rigidbody2D while TimeScaleManager reports a pause by making it
 * kinematic, and restores its earlier kinematic flag on resume. Awake finds the body and
 * subscribes to the manager's pause event, and OnDestroy unsubscribes. When both body types exist,
 * only the 3D one is handled; one recorded flag serves whichever body is used.
 */
using UnityEngine;

public class RigidbodyPauseUtil : MonoBehaviour
{
    [Header("组件引用（自动获取）")]
    [SerializeField] private Rigidbody _rigidbody3D;     // 3D 刚体
    [SerializeField] private Rigidbody2D _rigidbody2D;   // 2D 刚体

    private bool _hasRecorded = false;                   // 是否已记录原始状态
    private bool _originalIsKinematic;                   // 暂停前的 isKinematic 状态

    /// <summary>
    /// The reference is kept so OnDestroy removes the listener from the same instance; it stays
    /// null when Awake returns early, and removal is then skipped.
    /// </summary>
    private TimeScaleManager _timeScaleManager;          // TimeScaleManager 引用

    private void Awake()
    {
        // 自动获取 Rigidbody
        if (_rigidbody3D == null)
            _rigidbody3D = GetComponent<Rigidbody>();
        if (_rigidbody2D == null)
            _rigidbody2D = GetComponent<Rigidbody2D>();

        if (_rigidbody3D == null && _rigidbody2D == null)
        {
            Debug.LogWarning($"RigidbodyPauseUtil：{gameObject.name} 没有 Rigidbody 或 Rigidbody2D，脚本无效。");
            // Returning here leaves no subscription, and SetPauseState does nothing without a
            // body.
            return;
        }

        // 订阅 TimeScaleManager 单例的事件
        _timeScaleManager = JALSALOR.Foundation.MonoSingleton<TimeScaleManager>.Instance;
        if (_timeScaleManager == null)
        {
            Debug.LogWarning("RigidbodyPauseUtil：TimeScaleManager 实例不存在，无法订阅事件。");
            return;
        }
        _timeScaleManager.OnPauseStateChanged.AddListener(OnPauseStateChanged);
    }

    private void OnDestroy()
    {
        // 取消订阅
        if (_timeScaleManager != null)
            _timeScaleManager.OnPauseStateChanged.RemoveListener(OnPauseStateChanged);
    }

    /// <summary>
    /// 响应 TimeScaleManager 的暂停状态变化
    /// </summary>
    private void OnPauseStateChanged(bool isPaused)
    {
        SetPauseState(isPaused);
    }

    /// <summary>
    /// 设置刚体暂停/恢复状态
    /// </summary>
    public void SetPauseState(bool isPaused)
    {
        if (_rigidbody3D != null)
        {
            if (isPaused)
            {
                // 暂停：记录原始状态（仅在第一次记录时）
                if (!_hasRecorded)
                {
                    // A second pause keeps the first record: a dynamic body paused twice still
                    // records false, so resume makes it dynamic again rather than leaving it
                    // kinematic.
                    _originalIsKinematic = _rigidbody3D.isKinematic;
                    _hasRecorded = true;
                }
                _rigidbody3D.isKinematic = true;
            }
            else
            {
                // 取消暂停：恢复原始状态
                if (_hasRecorded)
                {
                    _rigidbody3D.isKinematic = _originalIsKinematic;
                    // Clearing the flag lets the next pause record afresh, picking up any change
                    // made while running.
                    _hasRecorded = false;
                }
                // 如果没有记录过（即暂停之前没有调用过暂停），则什么都不做
            }
        }
        else if (_rigidbody2D != null)
        {
            if (isPaused)
            {
                if (!_hasRecorded)
                {
                    _originalIsKinematic = _rigidbody2D.isKinematic;
                    _hasRecorded = true;
                }
                _rigidbody2D.isKinematic = true;
            }
            else
            {
                if (_hasRecorded)
                {
                    _rigidbody2D.isKinematic = _originalIsKinematic;
                    _hasRecorded = false;
                }
            }
        }
    }
}
