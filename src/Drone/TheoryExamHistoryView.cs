/*
 * Displays theory exam history. RefreshStatistics asks an Example component for statistics and
 * writes the completed, passed and failed counts and the pass rate into whichever text fields are
 * assigned. The Example comes from the inspector or is found in the scene on demand. Statistics
 * refresh on Init, on enable and on each Show(true) before the fade in; both fades run on unscaled
 * time and call finished when done.
 */
using UnityEngine;
using JALSALOR.UIKit;
using JALSALOR.Foundation;
using UnityEngine.UI;
using DroneUI.QuestionBank;
using DroneUI.QuestionBank.UI;
using DroneSoccerAI;
using DG.Tweening;
using UnityEngine.Events;

namespace Drone
{
    public class TheoryExamHistoryView : UIView
    {

        //---------------------------------------------------------------------------

        #region UI 组件

        [Header("UI 引用")]
        public RectTransform menuTrans;
        public CanvasGroup canvasGroup;
        [Tooltip("考核次数（已完成考试数量）")]
        public Text totalText;
        [Tooltip("考核通过率（0~100%）")]
        public Text passRateText;
        [Tooltip("成功次数（通过考试数量）")]
        public Text passText;
        [Tooltip("失败次数（未通过考试数量）")]
        public Text failText;
        [Tooltip("理论考核入口组件（Example），提供 GetExamHistoryStatistics；为空时自动查找")]
        public Example example;

        #endregion

        //------------------------------------------------------------------------------

        #region 方法

        public override void Init()
        {
            base.Init();
            IsShow = false;

            if (example == null)
            {
                example = FindFirstObjectByType<Example>();
            }

            RefreshStatistics();
        }

        protected override void OnEnable()
        {
            RefreshStatistics();
        }

        public void RefreshStatistics()
        {
            // The lookup is retried on every refresh, so an Example added to the scene later is
            // still picked up; without one, the method logs and leaves the texts unchanged.
            if (example == null)
            {
                example = FindFirstObjectByType<Example>();
            }
            if (example == null)
            {
                Debug.LogWarning("未找到理论考核入口组件 Example，无法获取考核历史");
                return;
            }

            example.GetExamHistoryStatistics(
                (EvrenoExamStatisticsRecord stats) =>
                {
                    // Each text field is optional; unassigned fields are skipped, so a layout can
                    // show any subset.
                    if (totalText != null)
                    {
                        totalText.text = stats.completedCount.ToString();
                    }
                    if (passRateText != null)
                    {
                        // One decimal is kept: a passRate of 87.5 shows as 87.5%, and 100 shows as
                        // 100.0%.
                        passRateText.text = stats.passRate.ToString("0.0") + "%";
                    }
                    if (passText != null)
                    {
                        passText.text = stats.passedCount.ToString();
                    }
                    if (failText != null)
                    {
                        failText.text = stats.failedCount.ToString();
                    }
                },
                (string error) =>
                {
                    // A failure only logs, and the texts keep their previous values.
                    Debug.LogWarning("获取理论考核历史失败：" + error);
                }
            );
        }

        /// <summary>
        /// A call with a single bool binds to this overload, because C# prefers it over filling the
        /// override's optional parameter; it forwards with no callback.
        /// </summary>
        public void Show(bool isShow)
        {
            Show(isShow, null);
        }

        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            if (IsShow == isShow) return;
            IsShow = isShow;

            var duration = 0.3f;

            var originalMenuPos = menuTrans.anchoredPosition;

            if (isShow)
            {
                // The figures are requested before fading in, and the answer arrives through the
                // callback, possibly after the fade has started.
                RefreshStatistics();

                canvasGroup.DOFade(1, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show();
                    // finished runs only after the fade completes and the group's Show call, and
                    // not when the same-state guard returns early.
                    finished?.Invoke();
                });
            }
            else
            {
                canvasGroup.DOFade(0, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                    finished?.Invoke();
                });
            }
        }

        #endregion

        //------------------------------------------------------------------------------
    }
}
