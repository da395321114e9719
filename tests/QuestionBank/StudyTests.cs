/*
 * Drives chapter practice in the question bank through its buttons: opening a chapter, answering
 * each question type, moving back and forth, and finishing the session. Each answer locks once
 * graded, and its feedback and explanation come back when the user returns to that question. Two
 * short tests reach the multiple-choice and judgement questions by first answering the earlier
 * ones right. A last test checks the all-chapters set, both in bank order and shuffled.
 */
using System.Linq;
using DroneUI.QuestionBank.UI;
using UnityEngine.UI;
using Xunit;

namespace Tests.QuestionBank
{
    public class StudyTests : BankTest
    {
        /// <summary>
        /// Opens the chapter page from the entry and lets one frame pass before the next click.
        /// </summary>
        private void OpenStudy()
        {
            Stubs.UI.Click(StudyEntry);
            Stubs.Player.Step();
        }

        /// <summary>Opens chapter practice and answers its first questions right.</summary>
        private void OpenChapterAfterRightAnswers(int chapter, int answered)
        {
            Build();
            Activate();
            OpenStudy();
            Stubs.UI.Click(Chapter(chapter));
            // Each pass answers right, moves on and steps a frame, so answered = 2 leaves chapter
            // 1 on its third question.
            for (int i = 0; i < answered; i++)
            {
                Answer(true);
                Stubs.UI.Click(Next);
                Stubs.Player.Step();
            }
        }

        /// <summary>
        /// Button names are zero-padded to two digits: Chapter(1) looks up ChapterButton01, and
        /// Chapter(0) is the all-chapters button.
        /// </summary>
        private Button Chapter(int i) => ButtonIn(ChapterButtons, $"ChapterButton{i:00}");

        [Fact]
        public void ChapterPracticeGradesShowsTheAnswerAndMovesBothWays()
        {
            Build();
            Activate();
            OpenStudy();
            // Twenty buttons: the all-chapters entry plus one per chapter, each labelled with its
            // question count (chapter 1 holds 6).
            Assert.Equal(20, ChapterButtons.GetComponentsInChildren<Button>().Length);
            Assert.Equal("全部章节", Chapter(0).GetComponentInChildren<Text>().text);
            Assert.Equal("第一章（6题）", Chapter(1).GetComponentInChildren<Text>().text);

            Stubs.UI.Click(Chapter(1));
            Assert.True(Practice.activeSelf);
            Assert.False(ChapterPage.activeSelf);
            Assert.Equal("1 / 6", Progress.text);
            Assert.Equal("第1题（单选题）：占位题干", Question.text);
            Assert.Equal("单选题", TypeLabel.text);
            Assert.Equal(new[] { "A", "B", "C", "D" }, OptionViews.Select(o => o.OptionId));
            Assert.False(Next.interactable);

            // A is wrong here. The test expects B marked correct beside it, the other options
            // locked, and Next enabled only after grading.
            Stubs.UI.Click(Option("A"));
            Assert.Equal("回答错误", Feedback.text);
            Assert.Equal("正确答案：B\n第1题解析", Explanation.text);
            Assert.Equal(DroneQuestionOptionState.Incorrect, OptionViews[0].State);
            Assert.Equal(DroneQuestionOptionState.Correct, OptionViews[1].State);
            Assert.False(Option("C").interactable);
            Assert.True(Next.interactable);

            Stubs.UI.Click(Next);
            Stubs.Player.Step();
            Assert.Equal("2 / 6", Progress.text);
            Assert.Equal("", Feedback.text);
            Answer(true);
            Assert.Equal("回答正确", Feedback.text);

            // Going back restores question 1's recorded choice and grade, still locked.
            Stubs.UI.Click(Previous);
            Stubs.Player.Step();
            Assert.Equal("1 / 6", Progress.text);
            Assert.Equal("回答错误", Feedback.text);
            Assert.True(Option("A").isOn);
            Assert.False(Option("A").interactable);

            // Two clicks followed by one frame skip past the already graded question 2 to question
            // 3, the multiple-choice one.
            Stubs.UI.Click(Next);
            Stubs.UI.Click(Next);
            Stubs.Player.Step();
            Assert.Equal("多选题", TypeLabel.text);
            Answer(true);
            Assert.Equal("正确答案：A、C\n第3题解析", Explanation.text);
            Stubs.UI.Click(Next);
            Stubs.Player.Step();
            Assert.Equal("判断题", TypeLabel.text);
            Assert.Equal(new[] { "true", "false" }, OptionViews.Select(o => o.OptionId));
            Answer(true);
            Assert.Equal("回答正确", Feedback.text);
            Assert.Equal("正确答案：true\n第4题解析", Explanation.text);
            // Only the right answer is marked; the untouched false option keeps its default state.
            Assert.Equal(new[] { DroneQuestionOptionState.Correct, DroneQuestionOptionState.Default }, OptionViews.Select(o => o.State));
            Stubs.UI.Click(Next);
            Stubs.Player.Step();
            Answer(false);
            Stubs.UI.Click(Next);
            Stubs.Player.Step();
            Assert.Equal("综合问答", TypeLabel.text);
            Assert.True(TextAnswer.gameObject.activeSelf);
            Assert.Empty(OptionViews);
            // Empty text is refused with a prompt and no grade, and the field stays editable.
            Stubs.UI.Type(TextAnswer, "");
            Assert.Equal(("请选择或填写答案后再提交", ""), (Status.text, Feedback.text));
            Assert.True(TextAnswer.interactable);
            Answer(true);
            // Open questions are not graded automatically; a reference answer takes the place of
            // the correct option.
            Assert.Equal("需人工判断", Feedback.text);
            Assert.Equal("参考答案：第6题参考答案\n第6题解析", Explanation.text);

            // Next on the last question completes the session, while progress stays at 6 / 6.
            Stubs.UI.Click(Next);
            Assert.True(Bank.Session.IsCompleted);
            Assert.Equal("6 / 6", Progress.text);
            Stubs.Player.Step();
            NoExceptions();
        }

        [Fact]
        public void AMultipleChoiceAnswerIsPickedThenSubmitted()
        {
            OpenChapterAfterRightAnswers(1, 2);
            Assert.Equal("多选题", TypeLabel.text);
            Stubs.UI.Click(Submit);
            // Submitting with nothing picked only prompts and keeps Next disabled.
            Assert.Equal(("请选择或填写答案后再提交", "", false), (Status.text, Feedback.text, Next.interactable));
            Stubs.UI.Click(Option("A"));
            Stubs.UI.Click(Option("C"));
            // Picking options only selects them; nothing is graded or locked until Submit.
            Assert.Equal(("", true), (Feedback.text, Option("B").interactable));
            Stubs.UI.Click(Submit);
            Assert.Equal("回答正确", Feedback.text);
            Assert.Equal(new[] { "A", "C" }, OptionViews.Where(o => o.State == DroneQuestionOptionState.Correct).Select(o => o.OptionId));
        }

        [Fact]
        public void AWrongJudgementAnswerIsMarkedIncorrectBesideTheRightOne()
        {
            // Three right answers in chapter 2 leave it on its fourth question, a judgement one.
            OpenChapterAfterRightAnswers(2, 3);
            Assert.Equal("判断题", TypeLabel.text);
            Answer(false);
            Assert.Equal("回答错误", Feedback.text);
            Assert.Equal(new[] { DroneQuestionOptionState.Correct, DroneQuestionOptionState.Incorrect }, OptionViews.Select(o => o.State));
        }

        [Fact]
        public void AllChaptersComeInBankOrderOrShuffled()
        {
            Build();
            Activate();
            OpenStudy();
            Stubs.UI.Click(Chapter(0));
            var ordered = Bank.Session.QuestionIds.ToArray();
            // All chapters together hold 114 questions, q001 to q114 in bank order.
            Assert.Equal(114, ordered.Length);
            Assert.Equal("q001", ordered[0]);
            Assert.Equal("q114", ordered[113]);

            Assert.True(Stubs.UI.Click(Back));
            RandomOrder.isOn = true;
            OpenStudy();
            Stubs.UI.Click(Chapter(0));
            var shuffled = Bank.Session.QuestionIds.ToArray();
            Assert.NotEqual(ordered, shuffled);
            // Ids are zero-padded to three digits, so sorting the shuffled list restores bank
            // order and shows it holds exactly the same questions.
            Assert.Equal(ordered, shuffled.OrderBy(id => id));
            Assert.Equal("1 / 114", Progress.text);
        }
    }
}
