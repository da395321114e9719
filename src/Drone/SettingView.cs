/*
 * Opens one of several child views when its buttons are pressed, and slides and fades itself in
 * and out. Each button's index selects the view at that position in views, so both lists must be
 * ordered alike.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using UIView = JALSALOR.UIKit.UIView;
using JALSALOR.Foundation;

namespace Drone
{
    public class SettingView : UIView
    {
        public RectTransform contentTrans;
        public CanvasGroup canvasGroup;

        public List<JALSALOR.UIKit.CustomButton> buttons;
        public List<UIView> views;
        public RecordedVideoLibraryView recordedVideoLibraryView;

        public override void Init()
        {
            base.Init();

            IsShow = false;

            foreach (var v in buttons)
            {
                v.onClick1 += OnBtnClick;
            }

            foreach (var v in views)
            {
                v.Init();
                // Every child view starts hidden; a view is shown only when its button is clicked.
                v.Show(false);
            }
        }

        private void OnBtnClick(JALSALOR.UIKit.CustomButton button)
        {
            int index = button.index;
            // button.index must be a valid position in views.
            views[index].Show();
        }
        
        /// <summary>
        /// 显示设置面板
        /// </summary>
        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            if (IsShow == isShow)
                return;

            IsShow = isShow;
            float moveOffset = 200;
            float duration = 0.3f;
            Vector2 contentPos = contentTrans.anchoredPosition;

            if (isShow)
            {
                // The video library is refreshed on each opening, before the animation starts.
                // These tweens have no SetUpdate(true), so they follow Time.timeScale.
                recordedVideoLibraryView.RefreshLibrary();
                // 面板向下动画
                contentTrans.DOAnchorPosY(contentPos.y - moveOffset, duration);
                // 整体淡入
                canvasGroup.DOFade(1, duration).OnComplete(() =>
                {
                    canvasGroup.Show();
                });
            }
            else
            {
                // 还原面板位置
                contentTrans.DOAnchorPosY(contentPos.y + moveOffset, duration);
                // 整体淡出
                canvasGroup.DOFade(0, duration).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }

    }
}
