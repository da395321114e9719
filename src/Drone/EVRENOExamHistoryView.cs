/*
 * Shows a fading panel with one statistics row per mode in statModes, each filled from
 * FlightDataStorage.GetModeStatistics. Every refresh rebuilds the rows from scratch: ClearItems
 * destroys the ones tracked in items, then a fresh copy of itemPrefab is made per mode. Init
 * builds the rows once and then calls FlightDataStorage.SyncFromServer. Every Show(true) refreshes
 * again before fading in.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    /// <summary>
    /// EVRENO 考核统计视图
    /// 从 <see cref="FlightDataStorage"/> 读取历史记录并按模式统计，
    /// 展示 总次数 和 通过率。
    /// </summary>
    public class EVRENOExamHistoryView : UIView
    {
        [Header("UI 引用")]
        public RectTransform menuTrans;
        public CanvasGroup canvasGroup;

        public Transform container;

        public EVRENOExamHistoryItem itemPrefab;

        [Header("统计模式")]
        [Tooltip("需要统计的考核模式列表，可自行添加")]
        public List<EVRENOMode> statModes = new List<EVRENOMode>
        {
            EVRENOMode.SegmentedExamination,
            EVRENOMode.Examination,
        };

        // 当前实例化的条目列表
        private readonly List<EVRENOExamHistoryItem> items = new List<EVRENOExamHistoryItem>();

        public override void Init()
        {
            base.Init();
            IsShow = false;
            RefreshStatistics();
            // This call comes after the first refresh, so rows built here use the statistics held
            // before it; the next Show(true) rebuilds them.
            FlightDataStorage.SyncFromServer();
        }

        /// <summary>
        /// 刷新统计数据并重新生成条目
        /// </summary>
        public void RefreshStatistics()
        {
            // Clearing comes before the null check, so a missing prefab or container leaves an
            // empty panel rather than stale rows.
            ClearItems();

            if (itemPrefab == null || container == null)
            {
                return;
            }

            // 按模式列表逐个统计并生成条目
            foreach (var mode in statModes)
            {
                var stats = FlightDataStorage.GetModeStatistics(mode);

                // 生成条目
                var itemObj = UnityEngine.Object.Instantiate(itemPrefab, container);
                // The row is activated explicitly so it appears even when the prefab itself is
                // kept inactive.
                itemObj.gameObject.SetActive(true);
                itemObj.SetData(mode, stats);
                items.Add(itemObj);
            }
        }

        public void Show(bool isShow)
        {
            Show(isShow, null);
        }

        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            if (IsShow == isShow) return;

            IsShow = isShow;

            var duration = 0.3f;
            var anchoredPosition = menuTrans.anchoredPosition;

            if (isShow)
            {
                // 刷新数据后再弹出
                RefreshStatistics();

                // The fade runs on unscaled time, and in both directions finished is called only
                // after it completes.
                canvasGroup.DOFade(1, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(true);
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

        #region 内部方法

        /// <summary>
        /// 清除所有已生成的条目
        /// </summary>
        private void ClearItems()
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Unity's null check also catches rows already destroyed elsewhere, so Destroy is
                // not called on them.
                if (items[i] != null)
                    Destroy(items[i].gameObject);
            }
            items.Clear();
        }

        #endregion
    }
}
