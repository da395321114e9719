/*
 * Popup that gates entering VR behind device activation through UserCenter. Opening it may request
 * a pause and then queries the binding status. Both panels stay hidden while the query runs, and
 * afterwards either the code input panel or the open-VR panel is shown. Activation sends the
 * trimmed code. On success it clears the field, switches to the open panel and raises
 * onActivateSuccess. isRequesting, set through SetQuerying, rejects overlapping requests and
 * disables both action buttons, and isPaused keeps each pause request matched by one release.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using VrModeController = PortableVR.PortableVRRig;

namespace Drone
{
    public class VRPopView : UIView
    {
        [Header("面板")]
        [Tooltip("激活码输入区：未激活时显示")]
        public GameObject inputPanel;

        [Tooltip("开启 VR 区域：已激活时显示")]
        public GameObject openPanel;

        [Header("激活码输入")]
        [Tooltip("激活码输入框")]
        public InputField activeCodeIF;

        [Tooltip("激活按钮")]
        public Button activateBtn;

        [Header("开启 VR")]
        [Tooltip("开启 VR 按钮")]
        public Button openVrBtn;

        [Tooltip("点击开启 VR 时额外触发的事件（在 Inspector 里绑定）")]
        public UnityEvent onOpenVr;

        [Tooltip("激活成功后触发的事件")]
        public UnityEvent onActivateSuccess;

        [Tooltip("可选：VR 模式控制器。赋值后点击开启会自动调用 EnterVR()")]
        public VrModeController vrModeController;

        [Header("提示文字")]
        [Tooltip("错误文字：服务器返回的错误信息显示在这里")]
        public Text errorText;

        [Header("关闭")]
        [Tooltip("关闭弹窗按钮")]
        public Button closeBtn;

        [Tooltip("进入 VR 后自动关闭本弹窗")]
        public bool hideAfterEnterVr = true;

        [Header("行为")]
        [Tooltip("打开弹窗时是否请求暂停游戏（走 TimeScaleManager 计数）")]
        public bool pauseGameOnShow;

        [Header("运行时状态（只读查看）")]
        [Tooltip("当前设备是否已激活")]
        public bool isActivated;

        [Tooltip("是否有请求进行中")]
        public bool isRequesting;

        [Tooltip("是否已请求暂停")]
        public bool isPaused;

        protected override void Start()
        {
            base.Start();

            if (activeCodeIF != null)
            {
                activeCodeIF.onValueChanged.AddListener(OnCodeInput);
            }

            if (activateBtn != null)
            {
                activateBtn.onClick.AddListener(OnActivateClick);
            }

            if (openVrBtn != null)
            {
                openVrBtn.onClick.AddListener(OnOpenVrClick);
            }

            if (closeBtn != null)
            {
                closeBtn.onClick.AddListener(OnCloseClick);
            }

            HideError();
        }

        /// <summary>
        /// Single-argument form that forwards to the override with no completion callback.
        /// </summary>
        public void Show(bool isShow)
        {
            Show(isShow, null);
        }

        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            base.Show(isShow, finished);

            // Closing releases any pause held by this popup before returning, so hiding it undoes
            // the pause taken on show.
            if (!isShow)
            {
                SetPause(false);
                return;
            }

            SetPause(pauseGameOnShow);
            HideError();

            RefreshBindingStatus();
        }

        /// <summary>
        /// Ignored while a request is running. Without UserCenter it falls back to the input panel
        /// and shows a login message. Otherwise both panels stay hidden until the reply, and a null
        /// reply or one that is not available counts as not activated.
        /// </summary>
        public void RefreshBindingStatus()
        {
            if (isRequesting)
            {
                return;
            }

            if (UserCenter.Instance == null)
            {
                ApplyState(false);
                ShowError("用户信息未初始化，请先登录");
                return;
            }

            HideError();

            HidePanels();
            SetQuerying(true);

            UserCenter.Instance.CheckVrBindingStatus(
                delegate(VrBindingStatusResponseData data)
                {
                    SetQuerying(false);

                    ApplyState(data != null && data.IsAvailable);
                },
                delegate(string error)
                {
                    SetQuerying(false);

                    ApplyState(false);
                    // An empty error from the server is replaced with a generic retry message.
                    ShowError(string.IsNullOrEmpty(error) ? "查询激活状态失败，请稍后重试" : error);
                });
        }

        private void OnCodeInput(string value)
        {
            HideError();
        }

        private void OnActivateClick()
        {
            if (isRequesting)
            {
                return;
            }

            // Surrounding spaces are trimmed, so a code made only of spaces is rejected as empty.
            string code = activeCodeIF != null ? activeCodeIF.text.Trim() : string.Empty;
            
            if (string.IsNullOrEmpty(code))
            {
                ShowError("请输入激活码");
                return;
            }

            if (UserCenter.Instance == null)
            {
                ShowError("用户信息未初始化，请先登录");
                return;
            }

            HideError();
            
            SetQuerying(true);

            // On failure the entered code and the current panels are kept, so the user can correct
            // the code and retry.
            UserCenter.Instance.ActivateVrDevice(code,
                delegate()
                {
                    SetQuerying(false);

                    if (activeCodeIF != null)
                    {
                        activeCodeIF.text = string.Empty;
                    }

                    ApplyState(true);

                    if (onActivateSuccess != null)
                    {
                        onActivateSuccess.Invoke();
                    }
                },
                delegate(string error)
                {
                    SetQuerying(false);
                    
                    ShowError(string.IsNullOrEmpty(error) ? "激活失败，请稍后重试" : error);
                });
        }

        private void OnOpenVrClick()
        {
            if (isRequesting)
            {
                return;
            }

            // When not yet activated, this re-queries the status so the panels match the server's
            // current answer, instead of entering VR.
            if (!isActivated)
            {
                RefreshBindingStatus();
                return;
            }

            // The three steps are independent and each is optional: entering VR on the rig,
            // raising the Inspector event and closing the popup.
            if (vrModeController != null)
            {
                vrModeController.EnterVR();
            }

            if (onOpenVr != null)
            {
                onOpenVr.Invoke();
            }

            if (hideAfterEnterVr)
            {
                Show(false);
            }
        }

        private void OnCloseClick()
        {
            Show(false);
        }

        /// <summary>
        /// The two panels are exclusive: activated shows the open-VR panel, and not activated shows
        /// the code input.
        /// </summary>
        private void ApplyState(bool activated)
        {
            isActivated = activated;

            if (inputPanel != null)
            {
                inputPanel.SetActive(!activated);
            }

            if (openPanel != null)
            {
                openPanel.SetActive(activated);
            }
        }

        private void HidePanels()
        {
            if (inputPanel != null)
            {
                inputPanel.SetActive(false);
            }

            if (openPanel != null)
            {
                openPanel.SetActive(false);
            }
        }

        private void SetQuerying(bool querying)
        {
            isRequesting = querying;
            if (activateBtn != null)
            {
                activateBtn.interactable = !querying;
            }

            if (openVrBtn != null)
            {
                openVrBtn.interactable = !querying;
            }
        }

        /// <summary>
        /// An unchanged state returns early so RequestPause and ReleasePause stay one-to-one. If no
        /// TimeScaleManager exists, isPaused is left unchanged, so a later call tries again.
        /// </summary>
        private void SetPause(bool pause)
        {
            if (pause == isPaused)
            {
                return;
            }
            
            if (MonoSingleton<TimeScaleManager>.Instance == null)
            {
                return;
            }

            isPaused = pause;
            
            if (pause)
            {
                MonoSingleton<TimeScaleManager>.Instance.RequestPause(string.Empty);
                
                return;
            }
            
            MonoSingleton<TimeScaleManager>.Instance.ReleasePause();
        }

        /// <summary>
        /// Without errorText, the message is written to the console as a warning instead.
        /// </summary>
        public void ShowError(string message)
        {
            if (errorText == null)
            {
                Debug.LogWarning("[VRPopView] " + message);
                return;
            }

            errorText.text = message;
            errorText.gameObject.SetActive(true);
        }

        public void HideError()
        {
            if (errorText == null)
            {
                return;
            }

            errorText.text = string.Empty;
            errorText.gameObject.SetActive(false);
        }
    }
}
