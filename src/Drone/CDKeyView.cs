/*
 * Gates play behind an activation code. At start it asks UserCenter whether this device is bound.
 * If it is, the view shows the masked code and a revoke button; if not, it shows an input field
 * and an activate button. Activation and revocation go through UserCenter callbacks and write the
 * result both to GameManager (through currentActiveCode and ActiveEvrenoPro) and to the UI. When
 * the device is unbound, a countdown coroutine can run on unscaled time. When it expires and
 * GameManager still reports no pro activation, the panel opens and a pause is requested; later
 * success paths check isCountdownTriggered to hide the panel and release that pause.
 */
using UnityEngine;
using JALSALOR.UIKit;
using DG.Tweening;
using UnityEngine.UI;
using JALSALOR.Foundation;
using System;
using UnityEngine.Events;
using I2.Loc;

namespace Drone
{
    public class CDKeyView : UIView
    {
        //------------------------------------------------------------------------------
        #region 变量与参数

        public RectTransform contentTrans;
        /// <summary>
        /// Faded in and out by Show; its alpha is what the player sees of this panel.
        /// </summary>
        public CanvasGroup canvasGroup;

        /// <summary>
        /// Seconds of unscaled time an unbound device may run before the panel is forced open;
        /// CountdownCoroutine reads it on every loop step.
        /// </summary>
        [Header("倒计时设置")]
        [SerializeField]
        private float countdownDuration = 60f; // 倒计时时长（秒）
        /// <summary>
        /// Handle of the running countdown, or null when none runs. StartCountdown replaces it, and
        /// both StopCountdown and the coroutine's own end clear it.
        /// </summary>
        private Coroutine countdownCoroutine; // 倒计时协程引用

        [Header("激活码功能")]
        [SerializeField]
        private InputField activationInput; // 激活码输入框
        [SerializeField]
        private Text errorText; // 错误提示文本
        [SerializeField]
        private Button activateBtn; // 激活按钮
        [SerializeField]
        private Button revokeBtn; // 撤销按钮

        /// <summary>
        /// Reads and writes GameManager.Instance.evreNoActiveCode directly, so the code outlives
        /// this view. The query-failure path and OnRevokeClick both rely on that stored value.
        /// </summary>
        public string currentActiveCode
        {
            get
            {
                return GameManager.Instance.evreNoActiveCode;
            }
            set
            {
                GameManager.Instance.evreNoActiveCode = value;
            }
        }

        [SerializeField]
        private UnityEvent onActivated; // 激活成功后的额外回调

        /// <summary>
        /// Checked before the countdown starts after an unbound query result or after a revoke; the
        /// query-failure branch does not consult it.
        /// </summary>
        [SerializeField]
        private bool enableCountdown = false; // 是否在首次使用时显示倒计时
        /// <summary>
        /// Set only when the countdown has forced the panel open and requested a pause. Success
        /// paths use it to know they must hide the panel and release that pause, then they clear
        /// it.
        /// </summary>
        private bool isCountdownTriggered = false; // 倒计时是否已触发显示

        #endregion
        //------------------------------------------------------------------------------
        #region Unity方法
        protected override void Start()
        {
            // IsShow starts false so that the first Show(true) gets past the same-state guard in
            // Show.
            IsShow = false;
            // 绑定按钮事件
            activateBtn.onClick.AddListener(OnActivateClick);
            revokeBtn.onClick.AddListener(OnRevokeClick);

            // The binding query runs only when isEvreno is set; otherwise the buttons stay as laid
            // out and no countdown starts from here.
            if (GameManager.Instance.isEvreno)
            {
                RefreshBindingStatus();
            }
        }
        #endregion
        //---------------------------------------------------------------------------
        #region 其他方法

        public LoadingView loadingView;

        /// <summary>
        /// Set once and not cleared anywhere in this class, so OnBack starts at most one scene load
        /// per instance of this view.
        /// </summary>
        bool _isBacked = false; // 添加标志位防止重复点击
        public void OnBack()
        {
            if (_isBacked) return; // 已经点击过返回，直接返回
            _isBacked = true; // 标记已点击
            // Called before SceneLoader.Load so that a pause this view requested through the
            // countdown is not left standing when the scene changes.
            TimeScaleManager.Instance.ForceResumeAll();
            SceneLoader.Load(GameManager.Instance.mainSceneName, loadingView);
        }


        /// <summary>
        /// Same-state calls return at once, so the repeated Show(false) calls from the success
        /// paths do nothing when the panel is already hidden. SetUpdate(true) runs the 0.3 s fade
        /// on unscaled time, which matters because the countdown opens this panel and then requests
        /// a pause.
        /// </summary>
        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            if (IsShow == isShow) return;
            IsShow = isShow;

            var duration = 0.3f;
            // 处理显示/隐藏
            if (isShow)
            {
                // 显示：背景遮罩淡入
                revokeBtn.interactable = true;
                // The revoke button is enabled on show and disabled on hide, so it cannot be
                // clicked while the panel fades out.
                canvasGroup.DOFade(1, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show();
                });
            }
            else
            {
                // 隐藏：背景遮罩淡出
                revokeBtn.interactable = false;
                canvasGroup.DOFade(0, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }

          /// <summary>
        /// 激活成功时的统一处理方法（供多处调用）
        /// </summary>
        /// <param name="activeCode">激活码</param>
        private void HandleActivationSuccess(string activeCode)
        {

            // The code is stored in GameManager first, then pro is marked active, then the input
            // is swapped for a masked, read-only view. Both branches of RefreshBindingStatus that
            // restore a binding call this method.
            currentActiveCode = activeCode;
            GameManager.Instance.ActiveEvrenoPro(activeCode,true);
            // 激活成功后替换页面为激活状态显示
            activationInput.text = StringUtility.ReplaceFromPosition(activeCode,4, activeCode.Length - 8, '*'); // 显示掩码
            activateBtn.gameObject.SetActive(false); // 隐藏激活按钮
            revokeBtn.gameObject.SetActive(true); // 显示撤销按钮
            activationInput.interactable = false; // 输入框不可编辑
            errorText.gameObject.SetActive(false); // 隐藏错误提示
            // 激活成功，取消倒计时
            StopCountdown();
            // 若倒计时已触发显示过，关闭界面恢复游戏时间
            if (isCountdownTriggered)
            {
                // Only a panel the countdown forced open is closed here. The pause this view
                // requested is released after the hide starts.
                Show(false);
                TimeScaleManager.Instance.ReleasePause();
                isCountdownTriggered = false;
            }
        }

        /// <summary>
        /// 刷新设备绑定状态（核心：界面初始化时查询）
        /// </summary>
        private void RefreshBindingStatus()
        {
            // The device identifier is the key for the binding lookup; the reply's isBound and
            // activeCode decide which UI state appears.
            string deviceUdid = DeviceInfoUtility.DeviceUniqueIdentifier;

            UserCenter.Instance.CheckBindingStatus(deviceUdid,
                // 查询成功回调
                (data) =>
                {
                    if (data.isBound)
                    {
                        // 已绑定：调用统一方法处理激活成功状态
                        HandleActivationSuccess(data.activeCode);
                    }
                    else
                    {
                        // 未绑定：重置为初始状态
                        ResetUIForUnbound();
                        // 在中国境内首次使用时启动倒计时（仅当未绑定时）
                        if (enableCountdown && GameManager.Instance.isEvreno)
                        {
                            StartCountdown();
                        }
                    }
                },
                // 查询失败回调
                (error) =>
                {
                    // On query failure the local pro flag decides. Without it, the countdown
                    // starts regardless of enableCountdown. With it, the stored currentActiveCode
                    // is restored as if the server had confirmed it.
                    if(!GameManager.Instance.isEvrenoPro)
                    {
                        StartCountdown();
                    }
                    else
                    {
                        HandleActivationSuccess(currentActiveCode);
                    }
                    Debug.LogError($"查询绑定状态失败：{error}");
                }
            );
        }


      
        //------------------------------------------------------------------------------
        #region 激活/撤销核心逻辑

        /// <summary>
        /// 激活按钮点击回调
        /// </summary>
        private void OnActivateClick()
        {
            // Whitespace is trimmed before the empty check, so a blank or spaces-only entry shows
            // the localized prompt and sends no request.
            string code = activationInput.text.Trim();
            if (string.IsNullOrEmpty(code))
            {
                ShowError(LocalizationManager.GetTranslation("请输入激活码"));
                return;
            }
            // The request sends the typed code, but on success the server's data.activeCode is the
            // value that gets stored and masked.
            UserCenter.Instance.ActivateDevice(code,
                // 成功回调
                (data) =>
                {
                    currentActiveCode = data.activeCode;

                    GameManager.Instance.ActiveEvrenoPro(data.activeCode,true);
                    // The mask call passes start 4 and span Length − 8. For a 16-character code
                    // that is 8 characters from index 4, which leaves four characters at each end
                    // outside the span.
                    activationInput.text = StringUtility.ReplaceFromPosition(data.activeCode,4, data.activeCode.Length - 8, '*');
                    activateBtn.gameObject.SetActive(false);
                    revokeBtn.gameObject.SetActive(true);
                    activationInput.interactable = false;
                    errorText.gameObject.SetActive(false);
                    // From here the steps match HandleActivationSuccess: stop the countdown, and
                    // if the countdown had forced the panel open, hide it and release the pause.
                    StopCountdown();
                    if (isCountdownTriggered) { Show(false); TimeScaleManager.Instance.ReleasePause(); isCountdownTriggered = false; }
                    // onActivated fires only on this interactive path, not when
                    // RefreshBindingStatus restores an existing binding.
                    onActivated.Invoke();
                    Debug.Log($"激活成功！激活码：{data.activeCode}");
                },
                // 失败回调
                (error) =>
                {
                    // The error string from UserCenter is shown as-is, without the localization
                    // applied to the empty-input prompt.
                    ShowError(error);
                    Debug.LogError($"激活失败：{error}");
                }
            );
        }

        /// <summary>
        /// 撤销按钮点击回调
        /// </summary>
        private void OnRevokeClick()
        {
            // A null or empty stored code skips the request and only logs, so the UI stays as it
            // is.
            if (string.IsNullOrEmpty(currentActiveCode))
            {
                Debug.LogWarning("没有激活码可撤销");
                return;
            }

            UserCenter.Instance.CancelActivation(currentActiveCode,
                // 成功回调
                () =>
                {
                    // On success the stored code is cleared and pro is switched off with an empty
                    // code before the UI resets.
                    currentActiveCode = null;
                    GameManager.Instance.ActiveEvrenoPro("",false);
                    ResetUIForUnbound();
                    // ResetUIForUnbound leaves the text alone, so the masked code is wiped here to
                    // leave an empty field.
                    activationInput.text = "";
                    if (isCountdownTriggered) { Show(false); TimeScaleManager.Instance.ReleasePause(); isCountdownTriggered = false; }
                    // After a revoke the countdown starts again from zero, under the same gate
                    // used for an unbound query result.
                    if (enableCountdown && GameManager.Instance.isEvreno)
                    {
                        StartCountdown();
                    }
                    Debug.Log("撤销激活成功");
                },
                // 失败回调
                (error) =>
                {
                    ShowError(error);
                    Debug.LogError($"撤销激活失败：{error}");
                }
            );
        }


        /// <summary>
        /// 重置为初始状态（可输入+激活按钮）
        /// </summary>
        private void ResetUIForUnbound()
        {
            // This is the inverse of the bound layout: activate shown, revoke hidden, input
            // editable, error hidden. The input text is left untouched.
            activateBtn.gameObject.SetActive(true);
            revokeBtn.gameObject.SetActive(false);
            activationInput.interactable = true;
            errorText.gameObject.SetActive(false);
        }

        /// <summary>
        /// 显示错误提示
        /// </summary>
        private void ShowError(string message)
        {
            // The message stays visible until a success path or ResetUIForUnbound hides the error
            // line.
            errorText.text = message;
            errorText.gameObject.SetActive(true);
        }

        #endregion
        #endregion
        //---------------------------------------------------------------------------
        #region 倒计时方法

        /// <summary>
        /// 启动倒计时协程
        /// </summary>
        private void StartCountdown()
        {
            // A running countdown is stopped first so that two coroutines never run at once; every
            // start counts again from zero.
            if (countdownCoroutine != null)
            {
                StopCoroutine(countdownCoroutine);
            }
            countdownCoroutine = StartCoroutine(CountdownCoroutine());
        }

        /// <summary>
        /// 停止倒计时协程（激活成功/取消时调用）
        /// </summary>
        private void StopCountdown()
        {
            // Does nothing when no countdown runs. Clearing the field tells later calls that no
            // countdown is active.
            if (countdownCoroutine != null)
            {
                StopCoroutine(countdownCoroutine);
                countdownCoroutine = null;
            }
        }

        /// <summary>
        /// 倒计时协程
        /// </summary>
        private System.Collections.IEnumerator CountdownCoroutine()
        {
            // elapsed is local, so each start counts from zero. With the default 60 s at 60 frames
            // per second, the loop yields about 3600 times before falling through.
            float elapsed = 0f;
            Debug.LogWarning("倒计时开始激活");
            // 倒计时循环（unscaledDeltaTime确保不受Time.timeScale影响）
            while (elapsed < countdownDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
            Debug.LogWarning("倒计时");

            // GameManager's pro flag is read again at expiry, so a pro state set during the wait
            // ends the countdown without opening the panel.
            if (!GameManager.Instance.isEvrenoPro)
            {
                Debug.LogWarning("倒计时2");
                // 倒计时结束且未激活：展示CDKeyView并暂停游戏
                isCountdownTriggered = true;
                Show(true); // 显示激活界面
                // The pause is requested right after Show(true). Show fades on unscaled time, so
                // the panel still appears while paused. The activation and revoke success paths
                // release this pause.
                TimeScaleManager.Instance.RequestPause(""); // 暂停游戏
                Debug.Log("倒计时结束，未激活，显示激活界面并暂停游戏");
            }
            // Cleared when the coroutine ends on its own, so StopCountdown and StartCountdown do
            // not act on a finished handle.
            countdownCoroutine = null;
        }

        /// <summary>
        /// 取消倒计时（用户手动关闭界面等场景调用）
        /// </summary>
        public void CancelCountdown()
        {
            // Only stops the coroutine; it neither hides a panel the countdown forced open nor
            // releases that panel's pause.
            StopCountdown();
        }
        #endregion
        //---------------------------------------------------------------------------
    }
}
