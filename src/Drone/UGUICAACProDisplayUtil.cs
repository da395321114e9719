using UnityEngine;
using UnityEngine.Events;

namespace Drone
{
/// <summary>
/// 通用 UGUI 空间显隐工具脚本（适配 AR 无人机项目）
/// 根据 GameManager.isEvrenoPro 的值控制挂载空间的显示/隐藏
/// 挂载到任意 UGUI 空间物体（Image/Text/Button/RawImage/Canvas等）即可使用
/// </summary>
public class UGUICAACProDisplayUtil : MonoBehaviour
{
    [Tooltip("true：Pro 已激活时显示、未激活时隐藏；false：Pro 已激活时隐藏、未激活时显示")]
    public bool showWhenPro = false;

    [Tooltip("显隐状态变化时触发（参数：当前是否处于显示状态）")]
    public UnityEvent<bool> onDisplayStateChanged = new UnityEvent<bool>();

    // 缓存GameManager引用，避免重复GetInstance
    private GameManager _gameManager;

    // ------------- 生命周期 -------------
    private void Start()
    {
        // 获取GameManager单例
        _gameManager = GameManager.Instance;
        // Without GameManager, the object keeps its current visibility and never updates. At
        // startup, Pro counts only when both isEvrenoPro and isEvreno are true; the event passes its
        // own value straight through.
        if (_gameManager == null)
        {
            Debug.LogError("[UGUICAACProDisplayUtil] 未找到 GameManager 单例，无法判断 isEvrenoPro。", this);
            return;
        }

        // 订阅 Pro 版本激活状态变化事件
        _gameManager.onEVRENOActiveEvrenoProEvent.AddListener(OnEvrenoProActiveChanged);

        // 初始化时自动刷新一次显示状态
        SetDisplay(JudgeDisplay(_gameManager.isEvrenoPro && _gameManager.isEvreno));
    }

    private void OnDestroy()
    {
        // 退出时取消订阅，避免内存泄漏
        if (_gameManager != null)
        {
            _gameManager.onEVRENOActiveEvrenoProEvent.RemoveListener(OnEvrenoProActiveChanged);
        }
    }

    // ------------- 核心事件处理 -------------
    /// <summary>
    /// isEvrenoPro 状态变化时的回调
    /// </summary>
    /// <param name="isActive">当前 Pro 是否已激活（EVRENO 联网确认后变为 true）</param>
    private void OnEvrenoProActiveChanged(bool isActive)
    {
         
        SetDisplay(JudgeDisplay(isActive));
    }

    // ------------- 核心逻辑 -------------
    /// <summary>
    /// 判断当前是否应该显示。
    /// 同或判断：isPro 与 showWhenPro 相同时显示，否则隐藏。
    /// </summary>
    private bool JudgeDisplay(bool isPro)
    {
        // Example: showWhenPro false with isPro false shows the object; flipping either one alone
        // hides it.
        return isPro == showWhenPro;
    }

    /// <summary>
    /// 统一设置显示/隐藏
    /// 使用 activeSelf（对象自身开关）而非 activeInHierarchy（含父级状态），
    /// 避免父物体隐藏时子物体收不到通知、或频繁 SetActive 导致 OnEnable/OnDisable 被反复触发。
    /// 直接修改自身 activeSelf，确保直观可控；同时子空间会因父空间隐藏而自动隐藏（符合预期）。
    /// </summary>
    private void SetDisplay(bool show)
    {
        // The listener stays registered while the object is inactive, which is how a hidden object
        // can show itself again. The event fires on every call, even when the state did not
        // change.
        if (gameObject.activeSelf != show)
        {
            gameObject.SetActive(show);
        }
        // 向外广播状态（供同挂载物体上的其他脚本或 Inspector 绑定组件使用）
        onDisplayStateChanged.Invoke(show);
    }

    /// <summary>
    /// （可选）手动触发显示状态刷新
    /// 当外部条件变化但未通过 onEVRENOActiveEvrenoProEvent 通知本脚本时，可调用此方法强制重算。
    /// </summary>
    private void Refresh()
    {
        // this != null uses Unity's equality, which is false once the component is destroyed.
        if (_gameManager != null && this != null)
        {
            SetDisplay(JudgeDisplay(_gameManager.isEvrenoPro));
        }
    }
}
}
