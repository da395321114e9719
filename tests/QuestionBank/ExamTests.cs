/*
 * Tests the theory exam in the question bank. Choosing a licence sets the question count, time
 * limit and pass mark. An exam session moves on by itself after each answer and leaves answers
 * unmarked until the end. The result page opens on the last answer, on hand-in or when the clock
 * runs out. Results can be reopened question by question in a read-only review, restarted or left,
 * and leaving ends the session.
 */
using System.Linq;
using DroneUI.QuestionBank;
using DroneUI.QuestionBank.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.QuestionBank
{
    public class ExamTests : BankTest
    {
        /// <summary>
        /// Licence options are found by name, from LicenseOption00 upwards.
        /// </summary>
        private Button Licence(int i) => ButtonIn(ExamEntry.transform, $"LicenseOption{i:00}");

        private Text Details => ExamEntry.GetComponentsInChildren<Text>(true).First(t => t.name == "LicenseSelectionDetails");

        private void StartVisualLineExam()
        {
            OpenExam();
            Stubs.UI.Click(Licence(2));
            Stubs.UI.Click(ExamStart);
        }

        [Fact]
        public void LicenceSetsTheProfileAndTheClockRunsOutOnUnscaledTime()
        {
            OpenExam();
            Assert.Equal(new[] { "教员", "超视距驾驶员（机长）", "视距内驾驶员" },
                Enumerable.Range(0, 3).Select(i => Licence(i).GetComponentInChildren<Text>().text));
            Stubs.UI.Click(Licence(2));
            Assert.Equal(TheoryLicenseType.VisualLinePilot, Bank.SelectedLicense);
            Assert.Equal("理论题量：100 题　考试时长：120 分钟　合格分数：70 分", Details.text);
            Stubs.UI.Click(Licence(0));
            Assert.Equal("理论题量：40 题　考试时长：60 分钟　合格分数：80 分", Details.text);

            // The exam uses the last licence chosen, the instructor one with 40 questions.
            Stubs.UI.Click(ExamStart);
            Assert.True(Practice.activeSelf);
            Assert.Equal(40, Bank.Session.TotalQuestions);
            Assert.True(HandIn.gameObject.activeSelf);
            // An exam has no next button: after each answer the view moves on by itself half a
            // second later.
            Assert.False(Next.gameObject.activeSelf);
            Stubs.Player.Step();

            bool choice = Bank.Session.CurrentQuestion.Type != QuestionType.FreeText;
            // A wrong answer shows no feedback, no explanation and no correct or incorrect marks
            // until the exam ends.
            Answer(false);
            Assert.Equal("", Feedback.text);
            Assert.Equal("", Explanation.text);
            if (choice) Assert.Equal(DroneQuestionOptionState.Selected, OptionViews.Single(o => o.Toggle.isOn).State);
            Assert.DoesNotContain(OptionViews, o => o.State == DroneQuestionOptionState.Correct || o.State == DroneQuestionOptionState.Incorrect);
            Assert.Equal("1 / 40", Progress.text);
            Stubs.Player.Run(0.5f);
            Assert.Equal("2 / 40", Progress.text);
            Stubs.UI.Click(Previous);
            Assert.Equal("1 / 40", Progress.text);
            var first = Bank.Session.CurrentQuestion.Type;
            // Going back keeps the earlier choice and leaves it open to change.
            if (choice) Assert.True(OptionViews.Single(o => o.Toggle.isOn).Toggle.interactable);
            Answer(true);
            Assert.True(Stubs.Player.RunUntil(() => Progress.text == "2 / 40", 1f));

            // With timeScale 0, scaled time stands still, so the exam ending near the 3600 s mark
            // of 1-second frames shows that its clock runs on unscaled time.
            Time.timeScale = 0f;
            Stubs.Player.FrameTime = 1f;
            Stubs.Player.Run(3590f);
            Assert.True(Practice.activeSelf);
            Assert.True(Stubs.Player.RunUntil(() => ResultPage.activeSelf, 12f));
            var r = Bank.CompletedResult;
            // The first question, answered twice, counts once. It scores only when it is single
            // choice or judgement, so Correct is 1 or 0.
            int replaced = first == QuestionType.SingleChoice || first == QuestionType.Judgement ? 1 : 0;
            Assert.Equal((TheoryLicenseType.Instructor, 40, 1, replaced, false), (r.AssessmentLicense, r.Total, r.Answered, r.Correct, r.Passed));
            Assert.Contains("驾照类型：教员", ResultText.text);
            Assert.EndsWith("未通过", ResultText.text);
        }

        [Fact]
        public void TheStatusLineCountsTheExamDownThenShowsTheNextLicencesSummary()
        {
            StartVisualLineExam();
            Stubs.Player.Run(5.5f);
            // Remaining time is rounded up: 7200 - 5.5 = 7194.5 s shows as 7195 s, or 01:59:55,
            // and 60 s later 7134.5 s shows as 01:58:55.
            Assert.Equal(("视距内驾驶员　剩余时间 01:59:55", true, Color.white), (Status.text, Status.gameObject.activeSelf, Status.color));
            Stubs.Player.Run(60f);
            Assert.Equal("视距内驾驶员　剩余时间 01:58:55", Status.text);

            Stubs.UI.Click(HandIn);
            Stubs.UI.Click(ResultBack);
            Stubs.UI.Click(ExamEntryButton);
            Stubs.Player.Step();
            // Back on the entry page, picking a licence turns the status line into that licence's
            // summary.
            Stubs.UI.Click(Licence(0));
            Assert.Equal(("教员：40 题 / 60 分钟 / 80 分合格", true), (Status.text, Status.gameObject.activeInHierarchy));
        }

        [Fact]
        public void AnExamLeftWithBackDoesNotRunOnInStudy()
        {
            StartVisualLineExam();
            Stubs.Player.Run(5f);
            Stubs.UI.Click(Back);
            Assert.True(Entry.activeSelf);
            Stubs.UI.Click(StudyEntry);
            Stubs.Player.Run(5f);
            // Leaving with Back ends the session, so no countdown shows in study.
            Assert.False(Status.gameObject.activeSelf);
            Assert.Null(Bank.Session);
        }

        [Fact]
        public void AnAnswerJustBeforeTheTimeOutSavesTheExamOnce()
        {
            OpenExam();
            Stubs.UI.Click(ExamStart);
            Stubs.Player.Step();
            // Jumps close to the end with 1-second frames, then slows to 60 fps so the answer can
            // land with under 0.2 s left.
            Stubs.Player.FrameTime = 1f;
            Stubs.Player.Run(3599f);
            Stubs.Player.FrameTime = 1f / 60f;
            Assert.True(Stubs.Player.RunUntil(() => Get<float>(Bank, "assessmentRemainingSeconds") < 0.2f, 2f));
            Answer(true);
            Assert.True(Stubs.Player.RunUntil(() => ResultPage.activeSelf, 1f));
            Stubs.Player.Run(1f);
            // The answer's advance and the time-out both end the exam, yet only one attempt is
            // stored.
            Assert.Single(Coordinator.LocalAttempts);
        }

        [Fact]
        public void TheLastAnswerEndsTheExamThenEachQuestionOpensReadOnly()
        {
            StartVisualLineExam();
            Stubs.Player.Step();
            int multiple = 0, free = 0;
            for (int i = 1; i <= 100; i++)
            {
                var type = Bank.Session.CurrentQuestion.Type;
                multiple += type == QuestionType.MultipleChoice ? 1 : 0;
                free += type == QuestionType.FreeText ? 1 : 0;
                // Every answer is right except the first multiple-choice one, so exactly one is
                // incorrect.
                Answer(type != QuestionType.MultipleChoice || multiple > 1);
                Assert.True(Stubs.Player.RunUntil(() => i == 100 ? ResultPage.activeSelf : Progress.text == $"{i + 1} / 100", 2f));
            }
            var r = Bank.CompletedResult;
            Assert.True(multiple > 1);
            // Free-text answers go to manual review and are left out of the score; for example,
            // with 10 free-text questions Correct is 89 out of 90.
            Assert.Equal((100, 99 - free, 1, free, true), (r.Answered, r.Correct, r.Incorrect, r.ManualReview, r.Passed));
            Assert.Contains($"得分 {r.Correct} / {100 - free}（{r.ScorePercent}%）", ResultText.text);
            Assert.EndsWith("\n通过", ResultText.text);
            Assert.True(Restart.gameObject.activeSelf);
            var items = ResultItems.GetComponentsInChildren<AssessmentResultQuestionItem>();
            Assert.Equal(100, items.Length);

            int wrong = r.QuestionResults.ToList().FindIndex(q => q.State == QuestionPracticeResultState.Incorrect);
            Assert.Equal("错误", items[wrong].StatusText);
            Stubs.UI.Click(items[wrong].Button);
            Assert.True(Practice.activeSelf);
            Assert.True(Bank.IsReviewMode);
            Assert.Equal("本题回答错误", Feedback.text);
            Assert.Equal($"{wrong + 1} / 100", Progress.text);
            // In review the wrong multiple-choice question shows A and C as correct, and no option
            // can be toggled.
            Assert.Equal(new[] { "A", "C" }, OptionViews.Where(o => o.State == DroneQuestionOptionState.Correct).Select(o => o.OptionId));
            Assert.All(OptionViews, o => Assert.False(o.Toggle.interactable));
            var unpicked = OptionViews.First(o => !o.Toggle.isOn).Toggle;
            Stubs.UI.Click(unpicked);
            Assert.False(unpicked.isOn);
            Assert.False(HandIn.gameObject.activeSelf);
            // The last question has no next, so from it the review steps back instead.
            int step = wrong == 99 ? -1 : 1;
            Stubs.UI.Click(step < 0 ? ReviewPrevious : ReviewNext);
            Assert.Equal(wrong + step, Bank.ReviewIndex);
            Assert.Equal($"{wrong + step + 1} / 100", Progress.text);
            Stubs.UI.Click(ReviewBack);
            Assert.True(ResultPage.activeSelf);
            Assert.Equal(r, Bank.CompletedResult);

            // Restart opens a fresh session, and handing it in at once scores 0% and fails.
            Stubs.UI.Click(Restart);
            Stubs.Player.Step();
            Assert.True(Practice.activeSelf);
            Assert.Equal("1 / 100", Progress.text);
            Stubs.UI.Click(HandIn);
            Assert.Equal((0, false), (Bank.CompletedResult.ScorePercent, Bank.CompletedResult.Passed));
            Assert.EndsWith("未通过", ResultText.text);
            Stubs.UI.Click(ResultBack);
            // ResultBack closes the bank root, goes to the entry page and drops the session.
            Assert.False(Root.activeSelf);
            Assert.True(Entry.activeSelf);
            Assert.Null(Bank.Session);
            Stubs.Player.Step();
            NoExceptions();
        }
    }
}
