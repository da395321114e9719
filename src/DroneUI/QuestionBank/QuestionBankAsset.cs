/*
 * Defines the stored form of the question bank as a Unity ScriptableObject. It holds bank-level
 * settings plus arrays of chapters and questions, along with the serializable option, source and
 * record types kept inside it. Getters turn null serialized strings and arrays into empty values,
 * so readers see null only from a question's Source. Initialize fills the asset in a single call
 * and clamps the passing percentage. A parallel set of Json classes with public fields mirrors the
 * same shape, holding question type and review state as strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DroneUI.QuestionBank
{
    /// <summary>
    /// Adds a create-menu entry; a new asset starts with the field defaults below.
    /// </summary>
    [CreateAssetMenu(menuName = "Drone UI/Question Bank", fileName = "DroneQuestionBank2026")]
    public sealed class QuestionBankAsset : ScriptableObject
    {
        public const int CurrentSchemaVersion = 1;
        public const int RequiredChapterCount = 19;

        /// <summary>
        /// Private serialized fields, set in the Inspector or by Initialize and read only through
        /// the properties below.
        /// </summary>
        [SerializeField] private int schemaVersion = CurrentSchemaVersion;
        [SerializeField] private string bankVersion = "2026.1";
        [SerializeField] private string contentHash;
        [SerializeField] private string sourceManifestHash;
        /// <summary>
        /// Min(1) and Range(0, 100) constrain Inspector edits only; Initialize stores the count as
        /// given and clamps just the percentage.
        /// </summary>
        [SerializeField, Min(1)] private int assessmentQuestionCount = 100;
        [SerializeField, Range(0, 100)] private int passingScorePercent = 70;
        [SerializeField] private bool publishable;
        [SerializeField] private QuestionChapter[] chapters = Array.Empty<QuestionChapter>();
        [SerializeField] private QuestionRecord[] questions = Array.Empty<QuestionRecord>();

        public int SchemaVersion => schemaVersion;
        public string BankVersion => bankVersion ?? string.Empty;
        public string ContentHash => contentHash ?? string.Empty;
        public string SourceManifestHash => sourceManifestHash ?? string.Empty;
        public int AssessmentQuestionCount => assessmentQuestionCount;
        public int PassingScorePercent => passingScorePercent;
        /// <summary>
        /// A percentage of 0 counts as having no passing score.
        /// </summary>
        public bool HasPassingScore => passingScorePercent > 0;
        public bool Publishable => publishable;
        /// <summary>
        /// The fallbacks cover arrays left null in serialized data.
        /// </summary>
        public IReadOnlyList<QuestionChapter> Chapters => chapters ?? Array.Empty<QuestionChapter>();
        public IReadOnlyList<QuestionRecord> Questions => questions ?? Array.Empty<QuestionRecord>();

        /// <summary>
        /// Replaces every field at once. Null arrays become empty, and passPercent is clamped, so
        /// 150 becomes 100 and -5 becomes 0. Other values, including the question count and the
        /// version, are stored unchecked.
        /// </summary>
        public void Initialize(int version, string questionBankVersion, string questionContentHash, string manifestHash,
            int fixedAssessmentQuestionCount, int passPercent, bool isPublishable,
            QuestionChapter[] bankChapters, QuestionRecord[] bankQuestions)
        {
            schemaVersion = version;
            bankVersion = questionBankVersion;
            contentHash = questionContentHash;
            sourceManifestHash = manifestHash;
            assessmentQuestionCount = fixedAssessmentQuestionCount;
            passingScorePercent = Mathf.Clamp(passPercent, 0, 100);
            publishable = isPublishable;
            chapters = bankChapters ?? Array.Empty<QuestionChapter>();
            questions = bankQuestions ?? Array.Empty<QuestionRecord>();
        }
    }

    [Serializable]
    public sealed class QuestionOption
    {
        [SerializeField] private string id;
        [SerializeField, TextArea] private string text;

        public string Id => id ?? string.Empty;
        public string Text => text ?? string.Empty;
        public QuestionOption(string optionId, string optionText) { id = optionId; text = optionText; }
    }

    /// <summary>
    /// Points a question back to a page and paragraph of a source document, with an excerpt to
    /// check the question against.
    /// </summary>
    [Serializable]
    public sealed class QuestionSourceReference
    {
        [SerializeField] private string documentPath;
        [SerializeField] private int pageNumber;
        [SerializeField] private int paragraphNumber;
        [SerializeField, TextArea] private string verificationExcerpt;

        public string DocumentPath => documentPath ?? string.Empty;
        public int PageNumber => pageNumber;
        public int ParagraphNumber => paragraphNumber;
        public string VerificationExcerpt => verificationExcerpt ?? string.Empty;

        public QuestionSourceReference(string sourceDocumentPath, int sourcePageNumber, int sourceParagraphNumber, string sourceVerificationExcerpt)
        {
            documentPath = sourceDocumentPath;
            pageNumber = sourcePageNumber;
            paragraphNumber = sourceParagraphNumber;
            verificationExcerpt = sourceVerificationExcerpt;
        }
    }

    /// <summary>
    /// PracticeSession grades choice questions against CorrectOptionIds and judgement questions
    /// against JudgementAnswer; free-text questions, or any with AutoGrade off, go to manual
    /// review.
    /// </summary>
    [Serializable]
    public sealed class QuestionRecord
    {
        [SerializeField] private string questionId;
        [SerializeField] private string chapterId;
        [SerializeField] private int sequence;
        [SerializeField] private QuestionType type;
        [SerializeField, TextArea(2, 8)] private string stem;
        [SerializeField] private QuestionOption[] options = Array.Empty<QuestionOption>();
        /// <summary>
        /// PracticeSession compares these IDs with the player's selection as a set, ignoring case
        /// and order.
        /// </summary>
        [SerializeField] private string[] correctOptionIds = Array.Empty<string>();
        [SerializeField] private bool judgementAnswer;
        [SerializeField, TextArea] private string referenceAnswer;
        [SerializeField, TextArea(2, 8)] private string explanation;
        /// <summary>
        /// Defaults to true; when false, PracticeSession sends the question to manual review
        /// whatever its type.
        /// </summary>
        [SerializeField] private bool autoGrade = true;
        [SerializeField] private QuestionReviewState reviewState;
        [SerializeField] private QuestionSourceReference source;
        [SerializeField, TextArea] private string reviewNote;

        public string QuestionId => questionId ?? string.Empty;
        public string ChapterId => chapterId ?? string.Empty;
        public int Sequence => sequence;
        public QuestionType Type => type;
        public string Stem => stem ?? string.Empty;
        public IReadOnlyList<QuestionOption> Options => options ?? Array.Empty<QuestionOption>();
        public IReadOnlyList<string> CorrectOptionIds => correctOptionIds ?? Array.Empty<string>();
        public bool JudgementAnswer => judgementAnswer;
        public string ReferenceAnswer => referenceAnswer ?? string.Empty;
        public string Explanation => explanation ?? string.Empty;
        public bool AutoGrade => autoGrade;
        public QuestionReviewState ReviewState => reviewState;
        /// <summary>
        /// The only reference-typed getter with no fallback, so it can return null.
        /// </summary>
        public QuestionSourceReference Source => source;
        public string ReviewNote => reviewNote ?? string.Empty;
        /// <summary>
        /// Only the Ready review state counts as publishable; any other state keeps the question
        /// out of that set.
        /// </summary>
        public bool IsPublishable => reviewState == QuestionReviewState.Ready;

        /// <summary>
        /// Only the option and correct-ID arrays get null fallbacks here; strings stay as passed
        /// and rely on the getters.
        /// </summary>
        public QuestionRecord(string id, string ownerChapterId, int order, QuestionType questionType, string questionStem,
            QuestionOption[] questionOptions, string[] answerOptionIds, bool expectedJudgementAnswer,
            string expectedReferenceAnswer, string questionExplanation, bool isAutoGrade,
            QuestionReviewState state, QuestionSourceReference sourceReference, string note)
        {
            questionId = id;
            chapterId = ownerChapterId;
            sequence = order;
            type = questionType;
            stem = questionStem;
            options = questionOptions ?? Array.Empty<QuestionOption>();
            correctOptionIds = answerOptionIds ?? Array.Empty<string>();
            judgementAnswer = expectedJudgementAnswer;
            referenceAnswer = expectedReferenceAnswer;
            explanation = questionExplanation;
            autoGrade = isAutoGrade;
            reviewState = state;
            source = sourceReference;
            reviewNote = note;
        }
    }

    [Serializable]
    public sealed class QuestionChapter
    {
        [SerializeField] private string chapterId;
        [SerializeField] private int sequence;
        [SerializeField] private string displayName;
        /// <summary>
        /// Stored as given; this class does not compare it with the length of QuestionIds.
        /// </summary>
        [SerializeField] private int expectedQuestionCount;
        /// <summary>
        /// The chapter's own list of question IDs, kept separately from each QuestionRecord's
        /// ChapterId.
        /// </summary>
        [SerializeField] private string[] questionIds = Array.Empty<string>();

        public string ChapterId => chapterId ?? string.Empty;
        public int Sequence => sequence;
        public string DisplayName => displayName ?? string.Empty;
        public int ExpectedQuestionCount => expectedQuestionCount;
        public IReadOnlyList<string> QuestionIds => questionIds ?? Array.Empty<string>();
        public QuestionChapter(string id, int order, string name, int expectedCount, string[] ownedQuestionIds)
        {
            chapterId = id;
            sequence = order;
            displayName = name;
            expectedQuestionCount = expectedCount;
            questionIds = ownedQuestionIds ?? Array.Empty<string>();
        }
    }

    /// <summary>
    /// Plain public fields in the JSON layout, with defaults matching the asset's field defaults;
    /// it has no contentHash or publishable field.
    /// </summary>
    [Serializable]
    public sealed class QuestionBankJson
    {
        public int schemaVersion = QuestionBankAsset.CurrentSchemaVersion;
        public string bankVersion = "2026.1";
        public string sourceManifestHash;
        public int assessmentQuestionCount = 100;
        public int passingScorePercent = 70;
        public QuestionChapterJson[] chapters = Array.Empty<QuestionChapterJson>();
        public QuestionRecordJson[] questions = Array.Empty<QuestionRecordJson>();
    }

    /// <summary>
    /// Unlike QuestionChapter, it carries no list of question IDs.
    /// </summary>
    [Serializable]
    public sealed class QuestionChapterJson
    {
        public string chapterId;
        public int sequence;
        public string displayName;
        public int expectedQuestionCount;
    }

    /// <summary>
    /// Type and reviewState are strings here, not the enums used by QuestionRecord; reviewState
    /// defaults to "ready" and autoGrade to true.
    /// </summary>
    [Serializable]
    public sealed class QuestionRecordJson
    {
        public string questionId;
        public string chapterId;
        public int sequence;
        public string type;
        public string stem;
        public QuestionOptionJson[] options = Array.Empty<QuestionOptionJson>();
        public string[] correctOptionIds = Array.Empty<string>();
        public bool judgementAnswer;
        public string referenceAnswer;
        public string explanation;
        public bool autoGrade = true;
        public string reviewState = "ready";
        public QuestionSourceJson source;
        public string reviewNote;
    }

    [Serializable]
    public sealed class QuestionOptionJson
    {
        public string id;
        public string text;
    }

    [Serializable]
    public sealed class QuestionSourceJson
    {
        public string documentPath;
        public int pageNumber;
        public int paragraphNumber;
        public string verificationExcerpt;
    }
}
