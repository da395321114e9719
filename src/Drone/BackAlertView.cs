/*
 * Runs a pause menu with a back-to-main-scene action and a set of setting panels. Escape toggles
 * the menu unless an animation is running or the back action has fired, and it does not open the
 * menu while the score view is showing. Showing requests a pause from TimeScaleManager and fades
 * and bounces the content in; hiding releases the pause, raises the config-save event and animates
 * the content out. The _isShow and _isAnimating flags gate Escape between these animations.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class BackAlertView : MonoBehaviour
    {
        private bool _isAnimating;
        private const float Duration = 0.3f;
        private bool _isShow;
        /// <summary>
        /// Set once by OnBack and never cleared, so Escape and further back presses are ignored
        /// while the scene loads.
        /// </summary>
        private bool _isBacked = false;
        public CanvasGroup canvasGroup;

        public Button backBtn;
        public Button hideBtn;


        public LoadingView loadingView;
        public ScoreView scoreView;
        public Transform content;
        public GameView gameView;

        public System.Collections.Generic.List<UIView> settingViews;
        public System.Collections.Generic.List<CustomButton> settingBtns;

        private void Start()
        {
            backBtn.onClick.AddListener(OnBack);

            foreach (UIView uiView in settingViews)
            {
                uiView.Init();
            }

            for (var i = 0; i < settingBtns.Count; i++)
            {
                var settingBtn = settingBtns[i];
                // The button's index selects the panel at the same position in settingViews, so
                // both lists must line up.
                settingBtn.index = i;
                settingBtn.onClick1 += ShowSettingView;
            }

            hideBtn.onClick.AddListener(Hide);
            // Calling Hide here leaves the menu closed at start, running the full hide path,
            // including the pause release and the save event.
            Hide();
        }

        private void ShowSettingView(CustomButton button)
        {
            var index = button.index;
            settingViews[index].Show(true);
        }

        private void Update()
        {
            if (_isBacked)
            {
                return;
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (_isAnimating) return;
                if (_isShow)
                {
                    Hide();
                }
                else
                {
                    if (scoreView == null || !scoreView.IsShow)
                    {
                        Show();
                    }
                }
            }
        }

        public void OnBack()
        {
            if (_isBacked)
            {
                return;
            }

            _isBacked = true;
            MonoSingleton<TimeScaleManager>.Instance.ForceResumeAll();
            SceneLoader.Load(MonoSingleton<GameManager>.Instance.mainSceneName, loadingView);
        }

        public void Show()
        {
            // Killing both tweens with completion runs any pending hide OnComplete, which hides
            // the canvas, before the canvas is shown again below.
            canvasGroup.DOKill(true);
            content.DOKill(true);
            MonoSingleton<TimeScaleManager>.Instance.RequestPause();
            _isAnimating = true;
            _isShow = true;
            canvasGroup.Show(true);
            canvasGroup.alpha = 0f;
            content.localScale = Vector3.one * 2;
            // SetUpdate(true) runs the tween on unscaled time, so it still plays while the game is
            // paused.
            canvasGroup.DOFade(1f, Duration).SetUpdate(true);
            content.DOScale(Vector3.one, Duration).SetEase(Ease.OutBounce).SetUpdate(true)
                .OnComplete(() => { _isAnimating = false; });
        }

        // 模拟鼠标点击
        private void SimulateMouseClick()
        {
            // 获取当前的 EventSystem
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                Debug.LogError("No EventSystem found in the scene.");
                return;
            }

            // 创建一个模拟的 PointerEventData
            PointerEventData eventData = new PointerEventData(eventSystem);
            eventData.position = new Vector2(Screen.width / 2, 10); // 点击位置为屏幕底部中央

            // 模拟点击事件
            eventSystem.SetSelectedGameObject(null, eventData); // 清除选中的对象

            // 发送 Pointer Down 和 Pointer Up 事件来模拟点击
            ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerDownHandler); // 模拟按下
            ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerUpHandler); // 模拟松开
        }

        public void Hide()
        {
            MonoSingleton<TimeScaleManager>.Instance.ReleasePause();
            GameManager.onConfigSave?.Invoke();
            _isAnimating = true;
            _isShow = false;
            canvasGroup.DOFade(0f, Duration);
            // A synthetic pointer down and up is sent to this object's own handlers both before
            // and after the close animation.
            SimulateMouseClick();
            content.DOScale(Vector3.one * 2, Duration).SetEase(Ease.InBounce).SetUpdate(true).OnComplete(() =>
            {
                canvasGroup.Show(false);
                _isAnimating = false;
                SimulateMouseClick();
            });
        }
    }
}
