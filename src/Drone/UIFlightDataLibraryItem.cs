/*
 * One row of the flight data library: it shows a batch's time and passes delete and row clicks to
 * the owning library view, which does the deletion and opens the details.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Drone
{
    public class UIFlightDataLibraryItem : MonoBehaviour
    {
        [Header("UI组件")]
        public Text timeText;            // 批次时间
        public Button deleteButton;        // 删除按钮

        private FlightDataStorage.RecordBatch currentBatch;
        private UIFlightDataLibraryView parentLibrary;

        // 初始化条目：接收父库的引用和数据
        public void Init(UIFlightDataLibraryView library, FlightDataStorage.RecordBatch batch)
        {
            parentLibrary = library;
            currentBatch = batch;

            // 显示批次时间
            timeText.text = batch.batchTime;

            // 绑定删除按钮事件（通过父库处理）
            deleteButton.onClick.RemoveAllListeners();
            deleteButton.onClick.AddListener(() => { parentLibrary.DeleteBatch(this); });

            // 绑定整行点击事件（打开详情）
            Button itemButton = GetComponent<Button>();
            // A Button is added at runtime if the row has none, so the whole row can be clicked;
            // listeners are cleared so repeated Init calls don't stack.
            if (itemButton == null)
                itemButton = gameObject.AddComponent<Button>();
            itemButton.onClick.RemoveAllListeners();
            itemButton.onClick.AddListener(() => { parentLibrary.ViewBatch(this); });
        }

        // 获取当前记录的批次（供父类删除时使用）
        public FlightDataStorage.RecordBatch GetBatch() => currentBatch;
    }
}
