/*
 * Shows one row of an assessment result review: the question ordinal, the chapter name and a
 * correct, incorrect or unanswered status, with colours that depend on that status and a highlight
 * for the current row. Bind takes a live result and BindSnapshot takes stored values; both set
 * resultState and then share BindCore. Clicking reports the row's ReviewIndex to the handler from
 * the latest bind. SetCurrent only moves the highlight.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DroneUI.QuestionBank.UI
{
    public sealed class AssessmentResultQuestionItem : MonoBehaviour
    {
        [Header("UGUI components")]
        [SerializeField] private Button button;
        [SerializeField] private Text ordinalLabel;
        [SerializeField] private Text chapterLabel;
        [SerializeField] private Text statusLabel;
        [SerializeField] private Image statusIcon;
        [SerializeField] private Image background;
        [SerializeField] private Image stateBar;

        [Header("State colors")]
        [SerializeField] private Color defaultBackground = new Color(0.067f, 0.129f, 0.165f, 1f);
        [SerializeField] private Color currentBackground = new Color(0.086f, 0.192f, 0.224f, 1f);
        [SerializeField] private Color correctColor = new Color(0.337f, 0.851f, 0.608f, 1f);
        [SerializeField] private Color incorrectColor = new Color(1f, 0.42f, 0.42f, 1f);
        [SerializeField] private Color unansweredColor = new Color(0.62f, 0.69f, 0.73f, 1f);

        /// <summary>
        /// Each bind replaces this handler, so a reused row reports only to its newest owner.
        /// </summary>
        private Action<int> selected;
        private QuestionPracticeResultState resultState;

        public Button Button => button;
        /// <summary>
        /// Stays -1 until the first bind.
        /// </summary>
        public int ReviewIndex { get; private set; } = -1;
        public string StatusText => statusLabel != null ? statusLabel.text : string.Empty;
        public bool IsCurrent { get; private set; }

        private void Awake()
        {
            // Missing references fall back to components on the same GameObject before the
            // listener is attached.
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            if (background == null)
            {
                background = GetComponent<Image>();
            }

            if (button != null)
            {
                button.onClick.AddListener(HandleClicked);
            }
        }

        private void OnDestroy()
        {
            if (button != null)
            {
                button.onClick.RemoveListener(HandleClicked);
            }
        }

        public void Bind(int reviewIndex, QuestionPracticeResult result, string chapterName, Action<int> onSelected, bool isCurrent)
        {
            // A null result is shown as unanswered with ordinal 0, which produces the "question
            // unavailable" label.
            resultState = result == null ? QuestionPracticeResultState.Unanswered : result.State;
            BindCore(reviewIndex, result == null ? 0 : result.Ordinal, chapterName, onSelected, isCurrent);
        }

        public void BindSnapshot(int reviewIndex, int ordinal, string chapterName, QuestionPracticeResultState state, Action<int> onSelected, bool isCurrent)
        {
            resultState = state;
            BindCore(reviewIndex, ordinal, chapterName, onSelected, isCurrent);
        }

        private void BindCore(int reviewIndex, int ordinal, string chapterName, Action<int> onSelected, bool isCurrent)
        {
            ReviewIndex = reviewIndex;
            selected = onSelected;
            if (ordinalLabel != null)
            {
                // Only positive ordinals are numbered; for example, ordinal 3 gives "第 3 题", while
                // 0 or below shows the unavailable text.
                ordinalLabel.text = ordinal > 0 ? $"第 {ordinal} 题" : "题目不可用";
            }

            if (chapterLabel != null)
            {
                chapterLabel.text = string.IsNullOrWhiteSpace(chapterName) ? "未知章节" : chapterName;
            }

            if (statusLabel != null)
            {
                statusLabel.text = GetStatusText(resultState);
            }

            // ApplyVisualState reads resultState, which is why both Bind methods assign it before
            // calling BindCore.
            ApplyVisualState(isCurrent);
        }

        /// <summary>
        /// Changes only the highlight and colours; the bound labels and status stay as they are.
        /// </summary>
        public void SetCurrent(bool isCurrent)
        {
            ApplyVisualState(isCurrent);
        }

        private void HandleClicked()
        {
            selected?.Invoke(ReviewIndex);
        }

        private void ApplyVisualState(bool isCurrent)
        {
            IsCurrent = isCurrent;
            var stateColor = GetStateColor(resultState);
            if (background != null)
            {
                // Only the background shows the current row; the bar, icon and label keep the
                // status colour.
                background.color = isCurrent ? currentBackground : defaultBackground;
            }

            if (stateBar != null)
            {
                stateBar.color = stateColor;
            }

            if (statusIcon != null)
            {
                statusIcon.color = stateColor;
            }

            if (statusLabel != null)
            {
                statusLabel.color = stateColor;
            }
        }

        private Color GetStateColor(QuestionPracticeResultState state)
        {
            if (state == QuestionPracticeResultState.Correct)
            {
                return correctColor;
            }

            // Any state other than Correct or Unanswered is coloured as incorrect, in step with
            // GetStatusText.
            return state == QuestionPracticeResultState.Unanswered ? unansweredColor : incorrectColor;
        }

        private static string GetStatusText(QuestionPracticeResultState state)
        {
            if (state == QuestionPracticeResultState.Correct)
            {
                return "正确";
            }

            // The same three-way split as GetStatusColor: correct, unanswered, and everything else
            // as wrong.
            return state == QuestionPracticeResultState.Unanswered ? "未答" : "错误";
        }
    }
}
