/*
 * Loading screen that shows progress as a floored percentage and a slider, and watches for stalls.
 * SetProgress records when the value last changed, in unscaled real time. While the view is shown,
 * Update logs an error with scene and SceneLoader diagnostics once progress has stood still for
 * stuckLogSeconds. It logs again every stuckLogSeconds until the value moves. Show(true) and
 * ResetProgress restart this clock, so a stall is measured from when the screen opens.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JALSALOR.UIKit;

namespace Drone
{
    public class LoadingView : UIView
    {
        [Header("停滞诊断（用于定位偶发的「加载页卡 0%」）")]
        [Tooltip("进度多久没有变化就打印一次诊断日志（秒）。")]
        public float stuckLogSeconds = 3f;

        [Tooltip("是否输出停滞诊断日志。")]
        public bool enableDiagnosticLog = true;

        [Header("淡入时长")]
        public float fadeInDuration = 0.1f;

        public CanvasGroup canvasGroup;
        public Text progressText;
        public Slider progressBar;
        
        // 诊断用
        public bool progressCalled;  // 标记 SetProgress 是否被调用
        /// <summary>
        /// -1 lies outside the normal 0–1 range, so the first SetProgress call, even with 0, counts
        /// as a change.
        /// </summary>
        public float lastProgressValue = -1f;
        private float _lastProgressChangeRealtime;
        private float _nextStuckLogRealtime;

        protected override void Start()
        {
            base.Start();

            if (canvasGroup != null)
            {
                canvasGroup.DOFade(1f, fadeInDuration);
            }
        }

        /// <summary>
        /// Only showing resets the diagnostics. Hide goes through here with false and leaves them
        /// as they were.
        /// </summary>
        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            if (isShow)
            {
                ResetDiagnostics();
            }

            base.Show(isShow, finished);
        }

        public void Hide()
        {
            Show(false);
        }

        /// <summary>
        /// Same reset as ResetDiagnostics, but it also draws 0% and an empty bar.
        /// </summary>
        public void ResetProgress()
        {
            progressCalled = false;
            lastProgressValue = -1f;
            _lastProgressChangeRealtime = Time.realtimeSinceStartup;
            _nextStuckLogRealtime = _lastProgressChangeRealtime + stuckLogSeconds;
            ApplyProgressVisual(0);
        }

        public void SetProgress(float value)
        {
            progressCalled = true;
            // Repeated equal values do not refresh the change time, so a loader that keeps
            // reporting the same number is still logged as stalled.
            if (!Mathf.Approximately(value, lastProgressValue))
            {
                lastProgressValue = value;
                _lastProgressChangeRealtime = Time.realtimeSinceStartup;
                _nextStuckLogRealtime = _lastProgressChangeRealtime + stuckLogSeconds;
            }

            ApplyProgressVisual(value);
        }

        private void ApplyProgressVisual(float value)
        {
            if (progressText != null)
            {
                // Floors the value, so 0.999 shows 99% and only a value of 1 reads 100%.
                progressText.text = $"{Mathf.FloorToInt(value * 100)}%";
            }

            if (progressBar != null)
            {
                progressBar.value = value;
            }
        }

        private void ResetDiagnostics()
        {
            progressCalled = false;
            lastProgressValue = -1f;
            _lastProgressChangeRealtime = Time.realtimeSinceStartup;
            _nextStuckLogRealtime = _lastProgressChangeRealtime + stuckLogSeconds;
        }

        /// <summary>
        /// With stuckLogSeconds at 3 and the last change at 10 s, nothing is logged before 13 s. At
        /// 13 s one error is logged and the next is scheduled for 16 s. Real time is used, so a
        /// timeScale of zero does not hide a stall.
        /// </summary>
        private void Update()
        {
            if (!enableDiagnosticLog) return;
            if (!IsShow) return;
            if (Time.realtimeSinceStartup - _lastProgressChangeRealtime < stuckLogSeconds) return;
            if (Time.realtimeSinceStartup < _nextStuckLogRealtime) return;
            _nextStuckLogRealtime = Time.realtimeSinceStartup + stuckLogSeconds;

            Debug.LogError($"[LoadingView] 加载页进度停滞，诊断信息：\n" +
                           $"  · SetProgress 是否被调用过：{progressCalled}\n" +
                           $"  · 当前进度值：{lastProgressValue:F3}，界面文本：{(progressText != null ? progressText.text : "<null>")}\n" +
                           $"  · 所在对象激活状态：activeInHierarchy={gameObject.activeInHierarchy}，activeSelf={gameObject.activeSelf}\n" +
                           $"  · 当前活动场景名：{SceneManager.GetActiveScene().name}\n" +
                           SceneLoader.BuildDiagnostics());
        }
    }
}
