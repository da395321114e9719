/*
 * Runs the exam history screen. It opens from the assessment entry, lists attempts from the
 * coordinator's local data, shows statistics, and syncs them on request. Choosing an attempt hides
 * the panel and hands the attempt to the practice controller for review question by question. When
 * that review returns, the panel shows again and the list is rebuilt. Coordinator events refresh
 * the list or show sync errors only while the panel is active. Open runs in a fixed order: hide
 * the entry, show the panel, render local data, then start the sync.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DroneUI.QuestionBank.UI
{
    public sealed class EvrenoExamHistoryPanelController : MonoBehaviour
    {
        [Header("Data")]
        [SerializeField]
        [Tooltip("考核历史本地保存与同步协调器。")]
        private EvrenoExamHistoryCoordinator coordinator;

        [SerializeField]
        [Tooltip("复用主答题页面显示历史逐题答案。")]
        private DroneQuestionPracticeController practiceController;

        [Header("Navigation")]
        [SerializeField]
        [Tooltip("从理论考核入口页打开考核历史的按钮。")]
        private Button openButton;

        [SerializeField]
        [Tooltip("考核历史页面根节点。")]
        private GameObject historyPanel;

        [SerializeField]
        [Tooltip("历史列表页面。")]
        private GameObject listPanel;

        [SerializeField]
        [Tooltip("关闭历史并返回模式选择页的按钮。")]
        private Button closeButton;

        [SerializeField]
        [Tooltip("刷新同步历史的按钮。")]
        private Button refreshButton;

        [Header("History list")]
        [SerializeField]
        [Tooltip("历史统计文本。")]
        private Text statisticsLabel;

        [SerializeField]
        [Tooltip("加载、空数据或同步失败状态文本。")]
        private Text statusLabel;

        [SerializeField]
        [Tooltip("历史条目预制体实例的父节点。")]
        private Transform itemsRoot;

        [SerializeField]
        [Tooltip("可在 Inspector 替换的历史条目 UGUI 预制体。")]
        private EvrenoExamHistoryListItem itemPrefab;

        /// <summary>
        /// Rows created by RenderList; they are destroyed and rebuilt on every render.
        /// </summary>
        private readonly List<EvrenoExamHistoryListItem> items = new List<EvrenoExamHistoryListItem>();

        private void Awake()
        {
            if (openButton != null)
            {
                openButton.onClick.AddListener(Open);
            }

            if (closeButton != null)
            {
                closeButton.onClick.AddListener(Close);
            }

            if (refreshButton != null)
            {
                refreshButton.onClick.AddListener(Refresh);
            }

            if (coordinator != null)
            {
                // Subscribed in Awake rather than on enable, so events also arrive while the panel
                // is hidden; the handlers check whether it is active.
                coordinator.HistoryChanged += HandleHistoryChanged;
                coordinator.SynchronizationFailed += HandleSynchronizationFailed;
            }

            if (historyPanel != null)
            {
                // The panel always starts hidden, whatever state the scene saved.
                historyPanel.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (coordinator == null)
            {
                return;
            }

            coordinator.HistoryChanged -= HandleHistoryChanged;
            coordinator.SynchronizationFailed -= HandleSynchronizationFailed;
        }

        public void Open()
        {
            if (practiceController != null)
            {
                practiceController.HideAssessmentEntry();
            }

            if (historyPanel != null)
            {
                historyPanel.SetActive(true);
            }

            // Local data is rendered first so the list appears at once. Refresh then replaces the
            // empty-list or error status with the syncing message.
            BackToList();
            RenderList();
            Refresh();
        }

        public void Close()
        {
            if (historyPanel != null)
            {
                historyPanel.SetActive(false);
            }

            if (practiceController != null)
            {
                // Ends any history review on the practice page before the assessment entry shows
                // again.
                practiceController.CloseHistoryReview(false);
                practiceController.ShowAssessmentEntry();
            }
        }

        public void Refresh()
        {
            // Without a coordinator or binding, no request is sent; the locally rendered list
            // stays and an error status is shown.
            if (coordinator == null || !coordinator.IsBindingConfigured)
            {
                SetStatus("当前设备尚未配置 EVRENO 绑定", true);
                return;
            }

            SetStatus("正在同步考核历史...", false);
            // Success only updates the statistics label. A failure message is shown in the error
            // colour.
            coordinator.RequestStatistics(RenderStatistics, message => SetStatus(message, true));
        }

        public void BackToList()
        {
            if (listPanel != null)
            {
                listPanel.SetActive(true);
            }
        }

        private void RenderList()
        {
            ClearItems();
            // Old rows are cleared first, so a misconfigured panel shows no rows left from an
            // earlier render.
            if (coordinator == null || itemPrefab == null || itemsRoot == null)
            {
                SetStatus("考核历史组件未完整配置", true);
                return;
            }

            var attempts = coordinator.CurrentCodeAttempts;
            for (var index = 0; index < attempts.Count; index++)
            {
                var item = Instantiate(itemPrefab, itemsRoot, false);
                item.Bind(attempts[index], OpenAttempt);
                items.Add(item);
            }

            // An empty message hides the status label through SetStatus.
            SetStatus(attempts.Count == 0 ? "暂无考核历史" : string.Empty, false);
            // Local statistics appear immediately; a later sync result from Refresh can overwrite
            // them.
            RenderStatistics(coordinator.GetLocalStatistics());
        }

        private void OpenAttempt(EvrenoExamAttemptRecord attempt)
        {
            // Attempts without stored answers cannot be reviewed, so the panel stays open and
            // shows a status message.
            if (attempt == null || attempt.questions == null || attempt.questions.Count == 0)
            {
                SetStatus("该场考核暂无逐题答案", true);
                return;
            }

            if (practiceController == null)
            {
                SetStatus("主答题页面未配置，无法打开历史详情", true);
                return;
            }

            // Hidden before the handoff and shown again if OpenHistoryAttempt refuses. On success,
            // ReturnFromPracticeReview brings the panel back later.
            if (historyPanel != null)
            {
                historyPanel.SetActive(false);
            }

            if (!practiceController.OpenHistoryAttempt(attempt, ReturnFromPracticeReview))
            {
                if (historyPanel != null)
                {
                    historyPanel.SetActive(true);
                }

                SetStatus("该场考核暂无逐题答案", true);
            }
        }

        /// <summary>
        /// Rebuilds the list from the coordinator's current data once the review page calls back.
        /// </summary>
        private void ReturnFromPracticeReview()
        {
            if (historyPanel != null)
            {
                historyPanel.SetActive(true);
            }

            BackToList();
            RenderList();
        }

        /// <summary>
        /// statistics is read with no null check. passRate is shown with two decimals, so 66.6667
        /// becomes "66.67%".
        /// </summary>
        private void RenderStatistics(EvrenoExamStatisticsRecord statistics)
        {
            if (statisticsLabel != null)
            {
                statisticsLabel.text = "累计 " + statistics.completedCount.ToString() +
                    " 场  通过 " + statistics.passedCount.ToString() +
                    " 场  未通过 " + statistics.failedCount.ToString() +
                    " 场  通过率 " + statistics.passRate.ToString("0.00") + "%";
            }
        }

        private void HandleHistoryChanged()
        {
            // Skipped while hidden, because Open and ReturnFromPracticeReview render again
            // whenever the panel comes back.
            if (historyPanel != null && historyPanel.activeInHierarchy)
            {
                RenderList();
            }
        }

        private void HandleSynchronizationFailed(string message)
        {
            if (historyPanel != null && historyPanel.activeInHierarchy)
            {
                SetStatus(message, true);
            }
        }

        private void SetStatus(string message, bool error)
        {
            if (statusLabel == null)
            {
                return;
            }

            // Any non-blank message is shown, errors in the error colour and the rest (loading,
            // empty list) in white. A blank message clears and hides the label.
            var visible = !string.IsNullOrWhiteSpace(message);
            statusLabel.text = visible ? message : string.Empty;
            // The colour is set even when the label ends up hidden, so the next message starts
            // with the right colour.
            statusLabel.color = error ? new Color(1f, 0.45f, 0.35f) : Color.white;
            statusLabel.gameObject.SetActive(visible);
        }

        private void ClearItems()
        {
            for (var index = 0; index < items.Count; index++)
            {
                // Rows already destroyed elsewhere compare equal to null in Unity and are skipped;
                // the list is emptied either way.
                if (items[index] != null)
                {
                    Destroy(items[index].gameObject);
                }
            }

            items.Clear();
        }
    }
}
