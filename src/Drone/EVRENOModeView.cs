/*
 * Drives a menu of function buttons, each pairing an EVRENOFunctionItem with an optional sub-view
 * and an extra UnityEvent. Start initializes every sub-view and wires the buttons. Each Show(true)
 * sets the drone type to General, rewires the buttons and slides the content in. The menu and its
 * sub-views are shown one at a time: a button hides this menu before opening its view, Show(true)
 * refuses while any sub-view is open, and hiding the menu closes any open sub-views.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class EVRENOModeView : UIView
    {
        public Image bgImage;
        public RectTransform contentTrans;
        public CanvasGroup canvasGroup;

        public Sprite bgSprite;

        [Header("功能列表")]
        [SerializeField]
        public List<EVRENOFunctionData> functionList;

        [Header("Pro 锁定提示")]
        public GameObject proLockPopup;

        [Header("Pro 图标控制")]
        [Tooltip("是否显示 Pro 图标（全局开关）")]
        public bool showProIcons = true;

        public override void Init()
        {
            base.Init();
            IsShow = false;
        }

        protected override void Start()
        {
            base.Start();
            UpdateFunctionList();

            // 初始化子视图
            foreach (var data in functionList)
            {
                if (data.targetView != null)
                {
                    data.targetView.Init();
                }
            }
        }

        /// <summary>
        /// 更新功能列表显示：Pro 锁定状态、Pro 图标、按钮事件
        /// </summary>
        public void UpdateFunctionList()
        {
            // Pro features are unlocked only when both flags on GameManager are set.
            bool isPro = GameManager.Instance.isEvrenoPro && GameManager.Instance.isEvreno;

            foreach (var data in functionList)
            {
                var item = data.item;
                if (item == null) continue;

                // 更新文本
                if (item.nameText != null && !string.IsNullOrEmpty(item.nameKey))
                {
                    item.nameText.text = LocalizationManager.GetTranslation(item.nameKey);
                }

                bool isProFunction = item.isPro;

                // 更新 Pro 图标
                if (item.proIcon != null)
                {
                    item.proIcon.SetActive(showProIcons && isProFunction);
                }

                // 更新透明度
                bool isLockedFunction = !isPro && isProFunction;
                // Locked items stay interactable but drop to 0.2 alpha, so they look disabled
                // while a click still reaches the popup listener below.
                if (isLockedFunction)
                {
                    if (item.canvasGroup != null)
                    {
                        item.canvasGroup.interactable = true;
                        item.canvasGroup.alpha = 0.2f;
                    }
                }
                else
                {
                    if (item.canvasGroup != null)
                    {
                        item.canvasGroup.interactable = true;
                        item.canvasGroup.alpha = 1f;
                    }
                }

                // 更新按钮事件
                if (item.button != null)
                {
                    // This method runs in Start and on every Show(true). Clearing the listeners
                    // first keeps them from piling up, so one click fires each action once.
                    item.button.onClick.RemoveAllListeners();

                    // Pro 锁定功能：点击弹出提示
                    if (isLockedFunction && proLockPopup != null)
                    {
                        item.button.onClick.AddListener(() => { proLockPopup.SetActive(true); });
                    }
                    // 导航到子视图
                    else if (data.targetView != null)
                    {
                        item.button.onClick.AddListener(() =>
                        {
                            // Hiding comes first because Show(false) closes every open sub-view;
                            // opening the target before it would close the target again at once.
                            Show(false);
                            data.targetView.Show();
                        });
                    }

                    // 外部事件
                    if (!isLockedFunction)
                    {
                        // Locked items never get this event; unlocked ones fire it after any
                        // navigation listener added above.
                        item.button.onClick.AddListener(() =>
                        {
                            data.targetEvent?.Invoke();
                        });
                    }
                }
            }
        }

        void ChangeBGImage()
        {
            bgImage.sprite = bgSprite;
        }

        public void Show(bool isShow)
        {
            Show(isShow, null);
        }

        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            if (isShow == true)
            {
                // 1. 检查模块内所有子视图是否有打开
                if (functionList.FindAll(v => v.targetView != null && v.targetView.IsShow).Count > 0)
                {
                    return; // 如果有子视图打开，则跳出
                }
            }
            if (isShow)
            {
                GameManager.Instance.droneType = DroneType.General;
                ConfigsManager.SelectDroneConfigKey = DroneType.General.ToString();
                ChangeBGImage();
                UpdateFunctionList();
            }

            IsShow = isShow;

            // Offsets are relative to the current position. Showing moves the content down 200
            // units while fading in, and hiding moves it back up 200, so y 0 goes to -200 and
            // returns to 0.
            var moveY = 200;
            var duration = 0.3f;
            var anchoredPosition = contentTrans.anchoredPosition;
            if (isShow)
            {
                contentTrans.DOAnchorPosY(anchoredPosition.y - moveY, duration);
                canvasGroup.DOFade(1, duration).OnComplete(() =>
                {
                    canvasGroup.Show(true);
                });
            }
            else
            {
                // 2. 检查模块内所有子视图是否有打开
                foreach (var data in functionList)
                {
                    // Unity's object check skips entries with no view assigned or with a destroyed
                    // one.
                    if (data.targetView)
                    {
                        if (data.targetView.IsShow)
                        {
                            data.targetView.Show(false);
                        }
                    }
                }
                contentTrans.DOAnchorPosY(anchoredPosition.y + moveY, duration);
                canvasGroup.DOFade(0, duration).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }
        /// <summary>
        /// Serializable so each entry can be set up in the Inspector through functionList.
        /// </summary>
        [Serializable]
        public class EVRENOFunctionData
        {
            public EVRENOFunctionItem item;
            public UIView targetView;
            public UnityEvent targetEvent;
        }
    }
}
