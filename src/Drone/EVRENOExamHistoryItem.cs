/*
 * Fills one statistics row for a mode: its localized name, total count, pass rate, pass count and
 * fail count, all taken from a FlightDataStorage.ModeStatistics value.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    /// <summary>
    /// 单条 EVRENO 考核统计展示：模式名称 / 总次数 / 通过率
    /// </summary>
    public class EVRENOExamHistoryItem : MonoBehaviour
    {
        [Header("文本引用")]
        [Tooltip("模式名称（如 Examination / SegmentedExamination）")]
        public Text modeLabel;

        [Tooltip("考核次数（RecordBatch 数量）")]
        public Text totalText;

        [Tooltip("考核通过率（0~100%）")]
        public Text passRateText;

        [Tooltip("成功次数")]
        public Text passText;

        [Tooltip("失败次数")]
        public Text failText;

        /// <summary>
        /// 填充数据
        /// </summary>
        public void SetData(EVRENOMode mode, FlightDataStorage.ModeStatistics stats)
        {
            // Each text field is optional; an unassigned reference just skips that value.
            if (modeLabel != null)
                modeLabel.text = GetModeName(mode);

            if (totalText != null)
                totalText.text = stats.totalCount.ToString();

            // The pass rate is written with one decimal and a percent sign, so 66.666 shows as
            // "66.7%".
            if (passRateText != null)
                passRateText.text = stats.passRate.ToString("0.0") + "%";

            if (passText != null)
                passText.text = stats.passCount.ToString();

            if (failText != null)
                failText.text = stats.failCount.ToString();
        }

        private string GetModeName(EVRENOMode mode)
        {
            // Only the two examination modes are looked up in the localization tables. The
            // training modes use fixed English text, and any other value shows its enum name.
            switch (mode)
            {
                case EVRENOMode.Examination: return LocalizationManager.GetTranslation("连贯考核");
                case EVRENOMode.SegmentedExamination: return LocalizationManager.GetTranslation("分段考核");
                case EVRENOMode.Training: return "Training";
                case EVRENOMode.TrainingExamination: return "TrainingExamination";
                default: return mode.ToString();
            }
        }
    }
}
