/*
 * Runs one practice session over a fixed, ordered list of question IDs drawn from a
 * QuestionBankRepository. The static TryCreateStudy and TryCreateAssessment factories check the
 * repository and choose the IDs. Study takes a chapter's questions, and assessment takes a seeded
 * random subset of publishable questions. Callers step through with MoveNext and MovePrevious,
 * read CurrentQuestion and call SubmitAnswer, which grades the answer and stores it by question
 * ID. Complete tallies the stored answers into a PracticeResult with per-chapter and per-question
 * detail, while Abandon clears the answers and blocks further use.
 */
using System;
using System.Collections.Generic;

namespace DroneUI.QuestionBank
{
    /// <summary>
    /// Mutable state is the current index, the answer map and the completed and abandoned flags;
    /// the ID list is fixed at creation.
    /// </summary>
    public sealed class PracticeSession
    {
        private readonly QuestionBankRepository repository;
        /// <summary>
        /// The order of this array is the order of navigation, of detail rows and of their 1-based
        /// positions in Complete; it holds IDs only, so each lookup goes back to the repository.
        /// </summary>
        private readonly string[] questionIds;
        private readonly TheoryLicenseType assessmentLicense;
        private readonly int assessmentPassingScorePercent;
        /// <summary>
        /// Keyed by question ID with ordinal comparison, so each question has at most one stored
        /// answer and AnsweredCount is simply its size.
        /// </summary>
        private readonly Dictionary<string, PracticeAnswer> answers = new Dictionary<string, PracticeAnswer>(StringComparer.Ordinal);
        private int currentIndex;

        /// <summary>
        /// Private so that sessions come only from the Try factories, which have already checked
        /// the repository and built a non-empty ID array; the license and passing-score defaults
        /// are what study sessions get.
        /// </summary>
        private PracticeSession(QuestionBankRepository bankRepository, PracticeMode practiceMode,
            string selectedChapterId, int randomSeed, string[] orderedQuestionIds,
            TheoryLicenseType selectedAssessmentLicense = TheoryLicenseType.VisualLinePilot,
            int selectedAssessmentPassingScorePercent = 0)
        {
            repository = bankRepository;
            Mode = practiceMode;
            // A null chapter (the whole bank) is stored as empty text so ChapterId never returns
            // null.
            ChapterId = selectedChapterId ?? string.Empty;
            Seed = randomSeed;
            questionIds = orderedQuestionIds;
            assessmentLicense = selectedAssessmentLicense;
            assessmentPassingScorePercent = selectedAssessmentPassingScorePercent;
            EvrenoBankLog.Info("答题会话", $"会话已创建：模式={Mode}，章节ID={EvrenoBankLog.Value(ChapterId)}，随机种子={Seed}，题目数={questionIds.Length}，题库版本={repository.BankVersion}");
        }

        public PracticeMode Mode { get; }
        public string ChapterId { get; }
        public int Seed { get; }
        public int CurrentIndex => currentIndex;
        public int TotalQuestions => questionIds.Length;
        public int AnsweredCount => answers.Count;
        public bool IsCompleted { get; private set; }
        public bool IsAbandoned { get; private set; }
        public TheoryLicenseType AssessmentLicense => assessmentLicense;
        public int AssessmentPassingScorePercent => assessmentPassingScorePercent;
        public IReadOnlyList<string> QuestionIds => questionIds;
        public IReadOnlyDictionary<string, PracticeAnswer> Answers => answers;
        public QuestionRecord CurrentQuestion
        {
            get
            {
                // Returns null instead of throwing when abandoned, out of range, or when the ID no
                // longer resolves in the repository; SubmitAnswer treats null as an unavailable
                // question.
                if (IsAbandoned || questionIds.Length == 0 || currentIndex < 0 || currentIndex >= questionIds.Length) return null;
                return repository.TryGetQuestion(questionIds[currentIndex], out QuestionRecord question) ? question : null;
            }
        }

        /// <summary>
        /// Uses every question GetQuestions returns for the chapter (called with true as its second
        /// argument). With randomize false the repository order is kept. Returns false with a
        /// message when the repository is unusable or the chapter yields no questions.
        /// </summary>
        public static bool TryCreateStudy(QuestionBankRepository repository, string chapterId, bool randomize, int seed,
            out PracticeSession session, out string error)
        {
            session = null;
            error = ValidateRepository(repository);
            if (!string.IsNullOrEmpty(error)) return false;
            var questions = repository.GetQuestions(chapterId, true);
            if (questions.Count == 0)
            {
                // A null or empty chapterId gets the whole-bank message, any other ID the
                // chapter-specific one.
                error = string.IsNullOrEmpty(chapterId) ? "题库没有可学习的题目" : "所选章节没有可学习的题目";
                return false;
            }
            var ids = ToIdArray(questions);
            if (randomize) Shuffle(ids, seed);
            session = new PracticeSession(repository, PracticeMode.Study, chapterId, seed, ids);
            return true;
        }

        /// <summary>
        /// Overload that takes its license type from TheoryLicenseProfiles.Default.
        /// </summary>
        public static bool TryCreateAssessment(QuestionBankRepository repository, int seed,
            out PracticeSession session, out string error)
        {
            return TryCreateAssessment(repository, seed, TheoryLicenseProfiles.Default.Type, out session, out error);
        }

        public static bool TryCreateAssessment(QuestionBankRepository repository, int seed, TheoryLicenseType licenseType,
            out PracticeSession session, out string error)
        {
            session = null;
            error = ValidateRepository(repository);
            if (!string.IsNullOrEmpty(error)) return false;
            // The profile supplies the question count here and the license type and passing
            // percentage stored in the session.
            var profile = TheoryLicenseProfiles.Get(licenseType);
            int assessmentCount = profile.QuestionCount;
            var pool = repository.PublishableQuestions;
            // Rejects a count of zero or less, or one larger than the publishable pool, so
            // Array.Copy below never reads past the shuffled array; for example, a count of 100
            // with 80 publishable questions fails here.
            if (assessmentCount <= 0 || assessmentCount > pool.Count)
            {
                error = "考核题量配置无效";
                return false;
            }
            var all = ToIdArray(pool);
            // Shuffling the whole pool and keeping the first N gives a subset without repeats, and
            // the same seed over the same pool order gives the same paper; with a pool of 5 and a
            // count of 3, the first 3 shuffled IDs are kept.
            Shuffle(all, seed);
            var selected = new string[assessmentCount];
            Array.Copy(all, selected, assessmentCount);
            session = new PracticeSession(repository, PracticeMode.Assessment, string.Empty, seed, selected,
                profile.Type, profile.PassingScorePercent);
            return true;
        }

        /// <summary>
        /// Grades the answer for the question at currentIndex and records it; every rejection
        /// returns through PracticeAnswerResult.Reject and leaves the stored answers as they were.
        /// </summary>
        public PracticeAnswerResult SubmitAnswer(IReadOnlyList<string> selectedOptionIds, string textAnswer = null)
        {
            if (IsAbandoned || IsCompleted)
            {
                EvrenoBankLog.Warning("答题", $"提交被拒绝：会话已结束=true，模式={Mode}，当前索引={currentIndex}，已答题数={answers.Count}/{questionIds.Length}");
                return PracticeAnswerResult.Reject("当前会话已经结束");
            }
            var question = CurrentQuestion;
            if (question == null)
            {
                EvrenoBankLog.Error("答题", $"提交被拒绝：当前题目=空，模式={Mode}，当前索引={currentIndex}，总题数={questionIds.Length}");
                return PracticeAnswerResult.Reject("当前题目不可用");
            }
            // Assessment answers may be resubmitted and overwritten until Complete; in study mode
            // the first valid submission is final.
            bool reEditable = answers.ContainsKey(question.QuestionId) && Mode == PracticeMode.Assessment;
            if (answers.ContainsKey(question.QuestionId) && !reEditable)
            {
                EvrenoBankLog.Warning("答题", $"提交被拒绝：已提交=true，题目ID={question.QuestionId}，模式={Mode}，题目位置={currentIndex + 1}/{questionIds.Length}");
                return PracticeAnswerResult.Reject("当前题目已经提交");
            }

            // Options are trimmed, deduplicated and sorted before grading, and that same array is
            // stored, so the stored answer matches what was graded.
            var normalized = NormalizeOptions(selectedOptionIds);
            var state = Grade(question, normalized, textAnswer);
            // An Invalid grade (nothing chosen, not exactly one option for a judgement, blank free
            // text) is not stored, so the question stays unanswered.
            if (state == PracticeAnswerState.Invalid)
            {
                EvrenoBankLog.Warning("答题", $"提交被拒绝：答案无效=true，题目ID={question.QuestionId}，题型={question.Type}，选项数={normalized.Length}，文本长度={(textAnswer ?? string.Empty).Length}");
                return PracticeAnswerResult.Reject("请选择或填写答案后再提交");
            }
            // The indexer replaces an earlier assessment answer for the same ID instead of adding
            // a second entry.
            answers[question.QuestionId] = new PracticeAnswer(question.QuestionId, normalized, textAnswer, state);
            EvrenoBankLog.Info("答题", $"提交成功：模式={Mode}，题目ID={question.QuestionId}，题型={question.Type}，题目位置={currentIndex + 1}/{questionIds.Length}，" +
                $"已选选项=[{string.Join(",", normalized)}]，文本长度={(textAnswer ?? string.Empty).Length}，判定状态={state}，已答题数={answers.Count}");
            return PracticeAnswerResult.Success(state);
        }

        /// <summary>
        /// Stops at the last index without wrapping and returns false when nothing moved, including
        /// after completion or abandonment; with zero questions the bound is -1, so it never moves.
        /// </summary>
        public bool MoveNext()
        {
            if (IsAbandoned || IsCompleted || currentIndex >= questionIds.Length - 1) return false;
            currentIndex++;
            return true;
        }

        public bool MovePrevious()
        {
            if (IsAbandoned || IsCompleted || currentIndex <= 0) return false;
            currentIndex--;
            return true;
        }

        public bool TryGetAnswer(string questionId, out PracticeAnswer answer)
        {
            return answers.TryGetValue(questionId, out answer);
        }

        /// <summary>
        /// Walks the questions in session order to build counts and details, then sets nothing
        /// else; returns null only for an abandoned session. IsCompleted is set first, so later
        /// submits and navigation are refused.
        /// </summary>
        public PracticeResult Complete()
        {
            if (IsAbandoned) return null;
            IsCompleted = true;
            int correct = 0, incorrect = 0, manualReview = 0;
            var chapterStats = new Dictionary<string, MutableChapterResult>(StringComparer.Ordinal);
            var details = new List<QuestionPracticeResult>(questionIds.Length);
            for (int i = 0; i < questionIds.Length; i++)
            {
                string id = questionIds[i];
                // An ID missing from the repository yields an Unanswered detail with an empty
                // chapter and is counted in no chapter's stats.
                if (!repository.TryGetQuestion(id, out QuestionRecord question))
                {
                    details.Add(new QuestionPracticeResult(i + 1, id, string.Empty, false, Array.Empty<string>(), string.Empty, QuestionPracticeResultState.Unanswered));
                    continue;
                }
                if (!chapterStats.TryGetValue(question.ChapterId, out MutableChapterResult chapterResult))
                {
                    chapterResult = new MutableChapterResult(question.ChapterId);
                    chapterStats.Add(question.ChapterId, chapterResult);
                }
                // Total counts every resolved question in the chapter, answered or not, so Total
                // minus Answered gives the chapter's unanswered questions.
                chapterResult.Total++;
                if (!answers.TryGetValue(question.QuestionId, out PracticeAnswer answer))
                {
                    details.Add(new QuestionPracticeResult(i + 1, question.QuestionId, question.ChapterId, false, Array.Empty<string>(), string.Empty, QuestionPracticeResultState.Unanswered));
                    continue;
                }
                chapterResult.Answered++;
                QuestionPracticeResultState detailState;
                switch (answer.State)
                {
                    case PracticeAnswerState.Correct: correct++; chapterResult.Correct++; detailState = QuestionPracticeResultState.Correct; break;
                    case PracticeAnswerState.Incorrect: incorrect++; chapterResult.Incorrect++; detailState = QuestionPracticeResultState.Incorrect; break;
                    case PracticeAnswerState.ManualReview: manualReview++; chapterResult.ManualReview++; detailState = QuestionPracticeResultState.ManualReview; break;
                    // Any other stored state is shown as Unanswered in the detail and is counted
                    // in none of the three totals.
                    default: detailState = QuestionPracticeResultState.Unanswered; break;
                }
                details.Add(new QuestionPracticeResult(i + 1, question.QuestionId, question.ChapterId, true, answer.SelectedOptionIds, answer.TextAnswer, detailState));
            }
            // Chapter stats follow the repository's chapter order, not the order the questions
            // appeared in; a chapter ID absent from repository.Chapters is left out.
            var orderedStats = new List<ChapterPracticeResult>(chapterStats.Count);
            for (int i = 0; i < repository.Chapters.Count; i++)
            {
                string chapterId = repository.Chapters[i].ChapterId;
                if (chapterStats.TryGetValue(chapterId, out MutableChapterResult stat)) orderedStats.Add(stat.ToImmutable());
            }
            // Passing percentage and license come from the session only for assessments; study
            // results get 0 and VisualLinePilot.
            var result = new PracticeResult(Mode, repository.BankVersion, Seed, questionIds.Length, answers.Count,
                correct, incorrect, manualReview,
                Mode == PracticeMode.Assessment ? assessmentPassingScorePercent : 0,
                Mode == PracticeMode.Assessment ? assessmentLicense : TheoryLicenseType.VisualLinePilot,
                orderedStats, details);
            EvrenoBankLog.Info("答题会话", $"会话已完成：模式={Mode}，随机种子={Seed}，总题数={result.Total}，已答题数={result.Answered}，未答题数={result.Unanswered}，" +
                $"正确数={result.Correct}，错误数={result.Incorrect}，人工复核数={result.ManualReview}，" +
                $"得分={result.Score}/{result.MaxScore}，得分百分比={result.ScorePercent}，是否通过={result.Passed}");
            return result;
        }

        /// <summary>
        /// Clears the answers and resets the index. IsAbandoned then blocks submit, navigation and
        /// Complete, and CurrentQuestion returns null; nothing sets it back.
        /// </summary>
        public void Abandon()
        {
            EvrenoBankLog.Warning("答题会话", $"会话已放弃：模式={Mode}，随机种子={Seed}，题目位置={currentIndex + 1}/{questionIds.Length}，已答题数={answers.Count}");
            IsAbandoned = true;
            IsCompleted = false;
            answers.Clear();
            currentIndex = 0;
        }

        /// <summary>
        /// Free-text questions, and any question with AutoGrade off, need non-blank text and go to
        /// ManualReview with the options ignored. Judgement questions need exactly one option,
        /// "true" or "false" in any case, compared with JudgementAnswer. Other types need at least
        /// one option and must match CorrectOptionIds as a set.
        /// </summary>
        private static PracticeAnswerState Grade(QuestionRecord question, IReadOnlyList<string> selectedOptionIds, string textAnswer)
        {
            if (!question.AutoGrade || question.Type == QuestionType.FreeText)
                return string.IsNullOrWhiteSpace(textAnswer) ? PracticeAnswerState.Invalid : PracticeAnswerState.ManualReview;
            if (question.Type == QuestionType.Judgement)
            {
                if (selectedOptionIds.Count != 1) return PracticeAnswerState.Invalid;
                bool selectedTrue = string.Equals(selectedOptionIds[0], "true", StringComparison.OrdinalIgnoreCase);
                bool selectedFalse = string.Equals(selectedOptionIds[0], "false", StringComparison.OrdinalIgnoreCase);
                if (!selectedTrue && !selectedFalse) return PracticeAnswerState.Invalid;
                return selectedTrue == question.JudgementAnswer ? PracticeAnswerState.Correct : PracticeAnswerState.Incorrect;
            }
            if (selectedOptionIds.Count == 0) return PracticeAnswerState.Invalid;
            return SetEquals(selectedOptionIds, question.CorrectOptionIds) ? PracticeAnswerState.Correct : PracticeAnswerState.Incorrect;
        }

        /// <summary>
        /// Compares without regard to order or case: counts must match, then each left item must
        /// remove a distinct entry from the right set. For example, {"a","b"} against {"B","A"} is
        /// true, and {"a","b"} against {"a","c"} fails on removing "b".
        /// </summary>
        private static bool SetEquals(IReadOnlyList<string> left, IReadOnlyList<string> right)
        {
            if (left.Count != right.Count) return false;
            var remaining = new HashSet<string>(right, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < left.Count; i++)
            {
                if (!remaining.Remove(left[i])) return false;
            }
            return remaining.Count == 0;
        }

        /// <summary>
        /// Null or empty input gives an empty array. Blank entries are dropped and the rest
        /// trimmed, case-insensitive duplicates keep their first spelling, and the result is sorted
        /// ignoring case. For example, [" b", "A", "a", ""] becomes ["A", "b"].
        /// </summary>
        private static string[] NormalizeOptions(IReadOnlyList<string> selectedOptionIds)
        {
            if (selectedOptionIds == null || selectedOptionIds.Count == 0) return Array.Empty<string>();
            var unique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < selectedOptionIds.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(selectedOptionIds[i])) unique.Add(selectedOptionIds[i].Trim());
            }
            var result = new string[unique.Count];
            unique.CopyTo(result);
            Array.Sort(result, StringComparer.OrdinalIgnoreCase);
            return result;
        }

        /// <summary>
        /// Returns empty text when the repository is usable; callers treat any non-empty string as
        /// the error message.
        /// </summary>
        private static string ValidateRepository(QuestionBankRepository repository)
        {
            if (repository == null) return "题库仓储未创建";
            return repository.IsAvailable ? string.Empty : repository.UnavailableReason;
        }

        private static string[] ToIdArray(IReadOnlyList<QuestionRecord> questions)
        {
            var ids = new string[questions.Count];
            for (int i = 0; i < questions.Count; i++) ids[i] = questions[i].QuestionId;
            return ids;
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: each step swaps position i with a random j in 0..i.
        /// Because System.Random is seeded, the same seed and input order give the same result on
        /// the same runtime.
        /// </summary>
        private static void Shuffle(string[] ids, int seed)
        {
            var random = new Random(seed);
            for (int i = ids.Length - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                string value = ids[i];
                ids[i] = ids[j];
                ids[j] = value;
            }
        }

        /// <summary>
        /// Per-chapter counters that Complete increments while walking the questions, then freezes
        /// through ToImmutable into a ChapterPracticeResult.
        /// </summary>
        private sealed class MutableChapterResult
        {
            public MutableChapterResult(string chapterId) { ChapterId = chapterId; }
            public string ChapterId { get; }
            public int Total { get; set; }
            public int Answered { get; set; }
            public int Correct { get; set; }
            public int Incorrect { get; set; }
            public int ManualReview { get; set; }
            public ChapterPracticeResult ToImmutable() { return new ChapterPracticeResult(ChapterId, Total, Answered, Correct, Incorrect, ManualReview); }
        }
    }
}
