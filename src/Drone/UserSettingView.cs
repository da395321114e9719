/*
 * Dialog for editing the user's name and region. Opening it fills the name field and region
 * selector from UserCenter's current user and fades the canvas group in before calling the
 * finished callback. Saving validates both inputs, closes without any request when nothing
 * differs, and otherwise sends only the changed fields to UserCenter, closing once both parts
 * report success or showing the first error returned. isSaving blocks a second save while requests
 * are pending.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class UserSettingView : UIView
    {
        public CanvasGroup canvasGroup;
        #region
        [SerializeField] private Text errorText;
        public RegionSelectorUI regionSelector;

        public InputField userNameInput;

        public Button saveBtn;
        public Button closeBtn;
        #endregion
        /// <summary>
        /// Set when a save starts and cleared by its first error or when both parts succeed; while
        /// it is set, OnSave returns at once.
        /// </summary>
        private bool isSaving = false;

        public UnityEvent<string> OnSaveEvent;

        public override void Init()
        {
            base.Init();
        }
        protected override void Start()
        {
            // Each reference is null-checked, so unassigned buttons or error text are skipped.
            IsShow = false;
            if (saveBtn != null) saveBtn.onClick.AddListener(OnSave);
            if (closeBtn != null) closeBtn.onClick.AddListener(OnClose);
            if (errorText != null) errorText.gameObject.SetActive(false);
        }
        public void ShowView()
        {
            Show();
        }
        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            if (IsShow == isShow) return;
            IsShow = isShow;

            float rate = 0.3f;

            if (isShow)
            {
                // 打开时加载用户数据
                LoadUserData();

                // The finished callback runs only after the fade completes, both when opening and
                // when closing.
                canvasGroup.DOFade(1, rate).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show();
                    finished?.Invoke();
                });
            }
            else
            {
                canvasGroup.DOFade(0, rate).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                    finished?.Invoke();
                });
            }
        }

        private void LoadUserData()
        {
            var user = UserCenter.Instance.UserInfo;
            // With no user, the name field is cleared but the region selector keeps whatever it
            // showed before.
            if (user == null)
            {
                Debug.LogWarning("UserInfo 为空，无法加载数据");
                if (userNameInput != null) userNameInput.text = "";
                return;
            }

            if (userNameInput != null)
                userNameInput.text = user.name ?? "";

            // 地区解析：假设 UserInfo 中地区存储的是省名或省市组合字符串
            // 例如 region = "广东" 或 "广东深圳"
            if (regionSelector != null && !string.IsNullOrEmpty(user.region))
            {
                regionSelector.SetSelection(user.region);
            }
        }

        // ===================== 保存逻辑 =====================
        private void OnSave()
        {
            if (isSaving) return;

            HideError(); // 先清空之前的错误提示

            // 1. 获取输入值并做本地校验
            string newName = userNameInput != null ? userNameInput.text.Trim() : "";
            // Trimming first means a name made only of spaces counts as empty.
            if (string.IsNullOrEmpty(newName))
            {
                ShowError("用户名不能为空");
                return;
            }
            string newRegion = GetCurrentRegion();
            if (string.IsNullOrEmpty(newRegion))
            {
                ShowError("请选择地区");
                return;
            }

            // 3. 比较是否有变化，避免无效请求
            var currentUser = UserCenter.Instance.UserInfo;
            // With no current user, both fields count as changed, so both requests are sent.
            bool nameChanged = (currentUser == null || currentUser.name != newName);
            bool regionChanged = (currentUser == null || currentUser.region != newRegion);

            if (!nameChanged && !regionChanged)
            {
                OnClose();
                return;
            }

            // 4. 开始处理
            isSaving = true;

            // Each part reports through onAllSingleSuccess, either from its request or directly
            // when unchanged, so completed reaches 2 only when both are done: an unchanged region
            // counts 1 at once, and a successful name change makes it 2 and closes the view.
            int completed = 0;
            bool hasError = false;

            UnityAction onAllSingleSuccess = () =>
            {
                completed++;
                if (completed >= 2 && !hasError)
                {
                    isSaving = false;
                    OnClose();
                }
            };

            // Only the first error is shown; once hasError is set, later successes no longer close
            // the view, and clearing isSaving lets the user press save again.
            UnityAction<string> onAnyError = (errMsg) =>
            {
                if (hasError) return;
                hasError = true;
                isSaving = false;
                ShowError(errMsg);
            };

            // The event fires with the trimmed name before the requests are sent and does not
            // depend on their outcome.
            OnSaveEvent?.Invoke(newName);
            if (regionChanged)
                UserCenter.Instance.ChangeRegion(newRegion, onAllSingleSuccess, onAnyError);
            else
                onAllSingleSuccess?.Invoke();
            if (nameChanged)
                UserCenter.Instance.ChangeUserName(newName, onAllSingleSuccess, onAnyError);
            else
                onAllSingleSuccess?.Invoke();
        }

        /// <summary>
        /// 获取当前选中的地区字符串
        /// 格式：省名 或 省名+市名（无市时只保留省名）
        /// </summary>
        private string GetCurrentRegion()
        {
            if (regionSelector == null) return "";
            // Reads each dropdown's selected option text; with province "A" and city "B" the
            // result is "AB".
            string province = regionSelector.provinceDropdown.options[regionSelector.provinceDropdown.value].text;
            string city = regionSelector.cityDropdown.options[regionSelector.cityDropdown.value].text;
            // When the city text equals this literal, only the province name is returned.
            if (city == "无") return province;
            return province + city;
        }
        private void ShowError(string message)
        {
            if (errorText != null)
            {
                errorText.text = message;
                errorText.gameObject.SetActive(true);
            }
        }
        private void HideError()
        {
            if (errorText != null)
            {
                errorText.gameObject.SetActive(false);
            }
        }

        private void OnClose()
        {
            Show(false);
        }

    }
}
