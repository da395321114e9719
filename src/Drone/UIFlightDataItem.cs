/*
 * Shows one examination result: a captured image, one row per scored subject, the summed score
 * with a pass or fail label, and a replay button. SetData and SetReplayData can be called in
 * either order, because each one re-checks whether the replay button should be visible.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Drone
{
    public class UIFlightDataItem : MonoBehaviour
    {
        public RawImage captureImage;
        public List<ScoreItemUI> scoreItemList;
        public Text resultText;
        public Text scoreText;

        [Header("回放")] [Tooltip("回放按钮：点击后回放该次考核的无人机飞行轨迹")] public Button replayBtn;

        private ReplayRecord _replayRecord;
        private UnityAction<ReplayRecord> _onReplayClick;

        public void SetData(Texture2D captureTex, List<ScoreItemUIData> itemsData)
        {
            // 设置截图
            if (captureImage != null && captureTex != null)
            {
                captureImage.texture = captureTex;
            }

            // 设置科目数据
            int score = 0;
            // Only positions present in both lists are filled. Each score is truncated before
            // summing, so 35.7 and 28.9 give 35 + 28 = 63.
            for (int i = 0; i < scoreItemList.Count && i < itemsData.Count; i++)
            {
                var item = scoreItemList[i];
                var data = itemsData[i];
                score += (int)data.score;
                item.SetData(data.score, data.maxError, data.avgError);
            }
            
            // The total is shown as a whole number. A total of 60 or more picks the pass
            // translation, and anything lower picks the fail one.
            scoreText.text = score+"";
            // 根据总分判断是否及格
            resultText.text = score >= 60
                ? LocalizationManager.GetTranslation("及格", true, 0, true)
                : LocalizationManager.GetTranslation("不及格", true, 0, true);

            UpdateReplayButton();
        }

        /// <summary>
        /// 设置回放数据（由 UIFlightDataView 在创建条目时调用）
        /// </summary>
        public void SetReplayData(ReplayRecord record, UnityAction<ReplayRecord> onReplayClick)
        {
            _replayRecord = record;
            _onReplayClick = onReplayClick;

            if (replayBtn != null)
            {
                // Listeners are cleared first, so repeated calls leave a single handler.
                replayBtn.onClick.RemoveAllListeners();
                replayBtn.onClick.AddListener(OnReplayClick);
            }

            UpdateReplayButton();
        }

        private void UpdateReplayButton()
        {
            if (replayBtn == null) return;

            // Requires a record with at least two frames, the same minimum UIFlightReplayView
            // checks before it plays.
            bool hasReplay = _replayRecord != null &&
                             _replayRecord.frames != null &&
                             _replayRecord.frames.Count >= 2;
            replayBtn.gameObject.SetActive(hasReplay);
        }

        private void OnReplayClick()
        {
            _onReplayClick?.Invoke(_replayRecord);
        }

        public void ShowDetail(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
