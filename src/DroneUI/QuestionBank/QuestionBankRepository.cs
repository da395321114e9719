/*
 * Indexes a question bank asset by question id and by chapter, and collects its publishable
 * questions, all once in the constructor. ValidateAsset runs first. Any failure is kept in
 * UnavailableReason and logged, and nothing is indexed. While unavailable, TryGetQuestion,
 * GetQuestions, FindChapter, Chapters and PublishableQuestions return false, null or shared empty
 * lists instead of reading the asset. Both dictionaries use ordinal comparison, so id and chapter
 * lookups are exact and case-sensitive.
 */
using System;
using System.Collections.Generic;

namespace DroneUI.QuestionBank
{
    public sealed class QuestionBankRepository
    {
        /// <summary>
        /// Shared empty results for the unavailable state, so those callers receive an empty list
        /// rather than null.
        /// </summary>
        private static readonly IReadOnlyList<QuestionRecord> EmptyQuestions = Array.Empty<QuestionRecord>();
        private static readonly IReadOnlyList<QuestionChapter> EmptyChapters = Array.Empty<QuestionChapter>();
        private readonly QuestionBankAsset asset;
        private readonly Dictionary<string, QuestionRecord> questionsById =
            new Dictionary<string, QuestionRecord>(StringComparer.Ordinal);
        /// <summary>
        /// Each chapter list keeps the asset's order and holds every indexed question of that
        /// chapter, publishable or not; GetQuestions filters it on demand.
        /// </summary>
        private readonly Dictionary<string, List<QuestionRecord>> questionsByChapter =
            new Dictionary<string, List<QuestionRecord>>(StringComparer.Ordinal);
        private readonly List<QuestionRecord> publishableQuestions = new List<QuestionRecord>();

        public QuestionBankRepository(QuestionBankAsset questionBankAsset)
        {
            asset = questionBankAsset;
            // Validation must run before the loop: an empty reason means available, and any other
            // value stops indexing entirely.
            UnavailableReason = ValidateAsset(asset);
            if (!string.IsNullOrEmpty(UnavailableReason))
            {
                EvrenoBankLog.Error("题库", $"题库仓库不可用：原因={UnavailableReason}，资源={(asset == null ? "空" : asset.name)}", asset);
                return;
            }

            for (var index = 0; index < asset.Questions.Count; index++)
            {
                var question = asset.Questions[index];
                // Null entries and blank ids are left out of all three collections, but
                // GetQuestions(null, false) still returns them through asset.Questions.
                if (question == null || string.IsNullOrWhiteSpace(question.QuestionId))
                {
                    continue;
                }

                // With duplicate ids the later question wins here, while both copies stay in their
                // chapter list and, if publishable, in publishableQuestions.
                questionsById[question.QuestionId] = question;
                // ChapterId is used as a dictionary key, so a question with a null ChapterId makes
                // this lookup throw.
                if (!questionsByChapter.TryGetValue(question.ChapterId, out var chapterQuestions))
                {
                    chapterQuestions = new List<QuestionRecord>();
                    questionsByChapter.Add(question.ChapterId, chapterQuestions);
                }

                chapterQuestions.Add(question);
                if (question.IsPublishable)
                {
                    publishableQuestions.Add(question);
                }
            }

            EvrenoBankLog.Info(
                "题库",
                $"题库仓库已就绪：资源={asset.name}，实例ID={asset.GetInstanceID()}，题库版本={BankVersion}，数据版本={asset.SchemaVersion}，" +
                $"章节数={asset.Chapters.Count}，题目数={asset.Questions.Count}，可发布题目数={publishableQuestions.Count}，" +
                $"考核题数={asset.AssessmentQuestionCount}，合格分数百分比={asset.PassingScorePercent}",
                asset);
        }

        public bool IsAvailable => string.IsNullOrEmpty(UnavailableReason);
        public string UnavailableReason { get; }
        public QuestionBankAsset Asset => asset;
        /// <summary>
        /// Unlike the other accessors, this reads the asset even when validation failed; it is
        /// empty only when there is no asset.
        /// </summary>
        public string BankVersion => asset == null ? string.Empty : asset.BankVersion;
        public IReadOnlyList<QuestionChapter> Chapters => IsAvailable ? asset.Chapters : EmptyChapters;
        public IReadOnlyList<QuestionRecord> PublishableQuestions => IsAvailable ? publishableQuestions : EmptyQuestions;

        public bool TryGetQuestion(string questionId, out QuestionRecord question)
        {
            if (!IsAvailable || string.IsNullOrEmpty(questionId))
            {
                question = null;
                return false;
            }

            return questionsById.TryGetValue(questionId, out question);
        }

        /// <summary>
        /// A null or empty chapterId means the whole bank. The unfiltered results are the internal
        /// lists themselves; only the publishable chapter case builds a new list on each call.
        /// </summary>
        public IReadOnlyList<QuestionRecord> GetQuestions(string chapterId, bool publishableOnly = true)
        {
            if (!IsAvailable)
            {
                return EmptyQuestions;
            }

            if (string.IsNullOrEmpty(chapterId))
            {
                return publishableOnly ? publishableQuestions : asset.Questions;
            }

            if (!questionsByChapter.TryGetValue(chapterId, out var chapterQuestions))
            {
                return EmptyQuestions;
            }

            if (!publishableOnly)
            {
                return chapterQuestions;
            }

            // Capacity is preset to the chapter size, which is the most this filter can keep.
            var filtered = new List<QuestionRecord>(chapterQuestions.Count);
            for (var index = 0; index < chapterQuestions.Count; index++)
            {
                if (chapterQuestions[index].IsPublishable)
                {
                    filtered.Add(chapterQuestions[index]);
                }
            }

            return filtered;
        }

        public QuestionChapter FindChapter(string chapterId)
        {
            if (!IsAvailable || string.IsNullOrEmpty(chapterId))
            {
                return null;
            }

            // Linear scan of the asset's chapters, where the first ordinal match wins; the chapter
            // list stays small because validation fixes its count.
            for (var index = 0; index < asset.Chapters.Count; index++)
            {
                if (string.Equals(asset.Chapters[index].ChapterId, chapterId, StringComparison.Ordinal))
                {
                    return asset.Chapters[index];
                }
            }

            return null;
        }

        /// <summary>
        /// The checks run in order and return the first failing reason: missing asset, not
        /// publishable, schema mismatch, wrong chapter count, no questions. An empty string means
        /// the asset passed.
        /// </summary>
        private static string ValidateAsset(QuestionBankAsset candidate)
        {
            if (candidate == null)
            {
                return "题库资源未配置";
            }

            if (!candidate.Publishable)
            {
                return "题库尚未通过发布校验";
            }

            if (candidate.SchemaVersion != QuestionBankAsset.CurrentSchemaVersion)
            {
                return "题库数据版本不兼容";
            }

            if (candidate.Chapters.Count != QuestionBankAsset.RequiredChapterCount)
            {
                return "题库章节数量不完整";
            }

            if (candidate.Questions.Count == 0)
            {
                return "题库没有可用题目";
            }

            return string.Empty;
        }
    }
}
