/*
 * Lists the stored examination batches for selectMode as rows. The rows are rebuilt by
 * RefreshLibrary, which also runs on enable when autoRefreshOnEnable is set. Rows call back into
 * ViewBatch and DeleteBatch, and currentItems tracks the live rows so the next rebuild can destroy
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using JALSALOR.Foundation;
using DG.Tweening;
using UnityEngine.UI;

namespace Drone
{
    public class UIFlightDataLibraryView : MonoBehaviour
    {
        [Header("UI 引用")]
        public Transform content;               // ScrollView 内容容器
        public UIFlightDataLibraryItem itemPrefab; // 预制体（须为 UI 预制体）
        public UIFlightDataView detailView;        // 详情界面

        public EVRENOMode selectMode;

        [Header("刷新设置")]
        public bool autoRefreshOnEnable = true;

        private List<UIFlightDataLibraryItem> currentItems = new List<UIFlightDataLibraryItem>();

        private void OnEnable()
        {
            if (autoRefreshOnEnable)
                RefreshLibrary();
        }

        /// <summary>
        /// 刷新飞行数据库：从存储中读取所有批次并重建条目
        /// </summary>
        public void RefreshLibrary()
        {
            // Tracked rows are destroyed first, so a refresh doesn't duplicate entries.
            ClearAllItems();
            List<FlightDataStorage.RecordBatch> batches = FlightDataStorage.GetAllBatches(selectMode);
            
            foreach (var batch in batches)
            {
                CreateItem(batch);
            }
            Debug.Log($"飞行数据库刷新完毕，共 {batches.Count} 个考核批次。");
        }

        /// <summary>
        /// 清空当前所有条目（销毁对象）
        /// </summary>
        public void ClearAllItems()
        {
            foreach (var item in currentItems)
            {
                // Skips rows Unity has already destroyed, which compare equal to null.
                if (item != null)
                    Destroy(item.gameObject);
            }
            currentItems.Clear();
        }

        /// <summary>
        /// 创建单个条目
        /// </summary>
        private void CreateItem(FlightDataStorage.RecordBatch batch)
        {
            UIFlightDataLibraryItem item = Instantiate(itemPrefab, content);
            // Activated explicitly in case the prefab template is kept inactive.
            item.gameObject.SetActive(true); // 确保激活
            item.Init(this, batch);
            currentItems.Add(item);
        }

        /// <summary>
        /// 查看批次详情（由条目点击回调触发）
        /// </summary>
        public void ViewBatch(UIFlightDataLibraryItem item)
        {
            FlightDataStorage.RecordBatch batch = item.GetBatch();

            // Opens the detail view with the first entry selected; a batch whose items are null
            // only logs a warning.
            if (detailView != null && batch.items != null)
            {
                detailView.SetData(batch.items, true);
                detailView.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogWarning("detailView 未赋值或批次无数据，无法显示详情");
            }
        }

        /// <summary>
        /// 删除批次（由条目删除按钮触发）
        /// </summary>
        public void DeleteBatch(UIFlightDataLibraryItem item)
        {
            string batchTime = item.GetBatch().batchTime;
            // Storage is keyed by batch time. The row is removed only when storage reports
            // success, so a failed delete leaves it on screen.
            if (FlightDataStorage.DeleteBatch(batchTime))
            {
                // 从列表和 UI 中移除
                if (currentItems.Contains(item))
                {
                    currentItems.Remove(item);
                    Destroy(item.gameObject);
                }
                Debug.Log("已删除考核批次：" + batchTime);
            }
            else
            {
                Debug.LogError("删除失败：" + batchTime);
            }
        }
    }
}
