/*
 * Keeps a score for each configured ScoreItem and lowers it while the owning SubExamination's
 * CheckError reports true for that item, failing the task when the total drops below a threshold.
 * UpdateScore handles every item but Time, and CheckTimeout handles Time from the countdown; both
 * do nothing unless the task is running and not failed. Alongside the scores it accumulates the
 * maximum, sum and count of absolute errors for every ScoreItem value, which the getters turn into
 * current, maximum and average reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// 得分项配置（可在 Inspector 中配置）
    /// </summary>
    [Serializable]
    public class ScoreConfig
    {
        public ScoreItem item;
        public float initialScore = 20;
        public float deductionRate = 2; // 每秒扣分
    }

    /// <summary>
    /// 定点悬停任务得分管理器
    /// </summary>
    public class EVRENOTaskScoreManager : MonoBehaviour
    {
        [SerializeField] private List<ScoreConfig> configs;
        [SerializeField] private float totalFailThreshold = 60f;

        private SubExamination task;
        /// <summary>
        /// Holds only the items listed in configs, so TotalScore sums just those and GetItemScore
        /// returns 0 for any other item.
        /// </summary>
        private Dictionary<ScoreItem, float> currentScores;
        /// <summary>
        /// Time of the last check for each item; deductions are measured from it, so it is stamped
        /// on every check whether or not points were taken.
        /// </summary>
        private Dictionary<ScoreItem, float> lastDeductTime;

        // 误差统计累计器
        public Dictionary<ScoreItem, float> errorMax;
        /// <summary>
        /// Unlike the score dictionaries, the error accumulators have a key for every ScoreItem
        /// value.
        /// </summary>
        public Dictionary<ScoreItem, float> errorSum;
        public Dictionary<ScoreItem, int> errorCount;

        public float TotalScore => currentScores.Values.Sum();

        // 公共方法：获取所有得分（供UI/结果使用）
        public Dictionary<ScoreItem, float> GetAllScores()
        {
            return new Dictionary<ScoreItem, float>(currentScores);
        }

        public float GetItemScore(ScoreItem item)
        {
            return currentScores.TryGetValue(item, out var score) ? score : 0f;
        }

        private void Awake()
        {
            task = GetComponent<SubExamination>();
            currentScores = new Dictionary<ScoreItem, float>();
            lastDeductTime = new Dictionary<ScoreItem, float>();

            // currentScores and lastDeductTime must exist before ResetScores fills them.
            InitErrorAccumulators();
            ResetScores();
        }

        private void InitErrorAccumulators()
        {
            errorMax = new Dictionary<ScoreItem, float>();
            errorSum = new Dictionary<ScoreItem, float>();
            errorCount = new Dictionary<ScoreItem, int>();

            foreach (ScoreItem item in Enum.GetValues(typeof(ScoreItem)))
            {
                errorMax[item] = 0f;
                errorSum[item] = 0f;
                errorCount[item] = 0;
            }
        }

        private void ResetErrors()
        {
            if (errorMax == null || errorSum == null || errorCount == null)
            {
                InitErrorAccumulators();
                return;
            }

            foreach (ScoreItem item in Enum.GetValues(typeof(ScoreItem)))
            {
                errorMax[item] = 0f;
                errorSum[item] = 0f;
                errorCount[item] = 0;
            }
        }

        public void ResetScores()
        {
            foreach (var config in configs)
            {
                currentScores[config.item] = config.initialScore;
                // Starting each item's clock at reset means its first deduction is measured from
                // the reset.
                lastDeductTime[config.item] = Time.time;
            }

            ResetErrors();
        }

        /// <summary>
        /// 在 SubExamination 的 Update 中调用
        /// </summary>
        public void UpdateScore(float deltaTime)
        {
            if (task == null || !task.isRun || task.isFail) return;

            foreach (var config in configs)
            {
                // 时间项由倒计时处理，这里跳过
                if (config.item == ScoreItem.Time) continue;

                // The absolute value makes errors on either side count the same toward the maximum
                // and the average.
                float error = Mathf.Abs(task.GetErrorValue(config.item));

                // 更新极值和平均值累计
                if (error > errorMax[config.item]) errorMax[config.item] = error;
                errorSum[config.item] += error;
                errorCount[config.item]++;

                if (task.CheckError(config.item))
                {
                    float deltaT = Time.time - lastDeductTime[config.item];
                    // Points taken are floor(elapsed * rate) but at least 1 per failing check;
                    // e.g. 1.5 s since the last check at rate 2 takes 3, and the score never goes
                    // below 0.
                    int deduction = Mathf.Max(1, Mathf.FloorToInt(deltaT * config.deductionRate));
                    currentScores[config.item] = Mathf.Max(0, currentScores[config.item] - deduction);
                    lastDeductTime[config.item] = Time.time;
                }
                else
                {
                    lastDeductTime[config.item] = Time.time;
                }
            }

            CheckTotalFail();
        }

        /// <summary>
        /// 在倒计时更新时调用（处理 Time 项）
        /// </summary>
        public void CheckTimeout(float timer)
        {
            if (task == null || !task.isRun || task.isFail) return;

            var timeConfig = configs.Find(c => c.item == ScoreItem.Time);
            if (timeConfig == null) return;

            // The Time item loses points only once the countdown reaches 0; before that its stamp
            // keeps moving, so the first overrun deduction counts from when the timer ran out.
            if (timer <= 0f)
            {
                float deltaT = Time.time - lastDeductTime[ScoreItem.Time];
                int deduction = Mathf.Max(1, Mathf.FloorToInt(deltaT * timeConfig.deductionRate));
                currentScores[ScoreItem.Time] = Mathf.Max(0, currentScores[ScoreItem.Time] - deduction);
                lastDeductTime[ScoreItem.Time] = Time.time;
                CheckTotalFail();
            }
            else
            {
                lastDeductTime[ScoreItem.Time] = Time.time;
            }
        }

        private void CheckTotalFail()
        {
            // A negative threshold turns the check off; e.g. with a threshold of 60, scores of 20,
            // 20 and 15 total 55 and fail the task.
            if (totalFailThreshold >= 0 && TotalScore < totalFailThreshold)
            {
                task.OnTaskFail();
            }
        }

        /// <summary>
        /// 获取所有误差项的当前值
        /// </summary>
        public Dictionary<ScoreItem, float> GetCurrentErrors()
        {
            var result = new Dictionary<ScoreItem, float>();
            foreach (ScoreItem item in Enum.GetValues(typeof(ScoreItem)))
            {
                // These are raw signed values, unlike the absolute ones accumulated in
                // UpdateScore.
                result[item] = task.GetErrorValue(item);
            }
            return result;
        }

        /// <summary>
        /// 获取每项误差的历史最大值
        /// </summary>
        public Dictionary<ScoreItem, float> GetMaxErrors()
        {
            return new Dictionary<ScoreItem, float>(errorMax);
        }

        /// <summary>
        /// 获取每项误差的平均值
        /// </summary>
        public Dictionary<ScoreItem, float> GetAvgErrors()
        {
            var result = new Dictionary<ScoreItem, float>();
            foreach (ScoreItem item in Enum.GetValues(typeof(ScoreItem)))
            {
                // Items never sampled report 0 instead of dividing by zero.
                result[item] = errorCount[item] > 0 ? errorSum[item] / errorCount[item] : 0f;
            }
            return result;
        }

        /// <summary>
        /// 某个得分项是否启用（用于结果显示过滤）
        /// </summary>
        public bool HasItem(ScoreItem item) => configs.Any(c => c.item == item);
    }
}
