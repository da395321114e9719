/*
 * Shows one past exam attempt in the history list: completion time, score with pass or fail, and
 * source device, with accent and result colours for pass or fail. A click hands the bound record
 * to the handler from the latest bind. Bind can be called again on the same row.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DroneUI.QuestionBank.UI
{
    public sealed class EvrenoExamHistoryListItem : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("打开该场考核详情的按钮。")]
        private Button button;

        [SerializeField]
        [Tooltip("考核完成时间文本。")]
        private Text timeLabel;

        [SerializeField]
        [Tooltip("分数及通过状态文本。")]
        private Text resultLabel;

        [SerializeField]
        [Tooltip("来源设备文本。")]
        private Text deviceLabel;

        [SerializeField]
        [Tooltip("条目中性背景。")]
        private Image background;

        [SerializeField]
        [Tooltip("条目左侧的考核结果状态色条。")]
        private Image statusAccent;

        private EvrenoExamAttemptRecord attempt;
        private Action<EvrenoExamAttemptRecord> selected;

        /// <summary>
        /// value must not be null, because its fields are read with no check.
        /// </summary>
        public void Bind(EvrenoExamAttemptRecord value, Action<EvrenoExamAttemptRecord> onSelected)
        {
            attempt = value;
            selected = onSelected;
            if (timeLabel != null)
            {
                // A blank completion time shows a placeholder text instead.
                timeLabel.text = string.IsNullOrWhiteSpace(value.completedTime) ? "时间未知" : value.completedTime;
            }

            if (resultLabel != null)
            {
                // For example, scorePercent 85 with passed true shows "85%  通过", with two spaces
                // before the status.
                resultLabel.text = value.scorePercent.ToString() + "%  " + (value.passed ? "通过" : "未通过");
            }

            if (deviceLabel != null)
            {
                // Falls back to machineCode when the device name is blank.
                deviceLabel.text = string.IsNullOrWhiteSpace(value.deviceName) ? value.machineCode : value.deviceName;
            }

            if (statusAccent != null)
            {
                statusAccent.color = value.passed
                    ? new Color(0.18f, 0.76f, 0.58f, 1f)
                    : new Color(0.96f, 0.38f, 0.32f, 1f);
            }

            if (resultLabel != null)
            {
                resultLabel.color = value.passed
                    ? new Color(0.42f, 0.91f, 0.70f, 1f)
                    : new Color(1f, 0.54f, 0.48f, 1f);
            }

            if (button != null)
            {
                // Removing before adding keeps rebinds from stacking listeners, so one click
                // invokes the handler once.
                button.onClick.RemoveListener(Select);
                button.onClick.AddListener(Select);
            }
        }

        private void Select()
        {
            // Clicks before any Bind do nothing.
            if (attempt != null)
            {
                selected?.Invoke(attempt);
            }
        }
    }
}
