/*
 * Turns a finished practice or assessment into score totals, keeps completed CAAC theory
 * assessments in a JSON history file, and tracks whether each one has been synced to a remote
 * copy. PracticeResult derives the unanswered count, the auto-gradable maximum, the percentage and
 * the pass flag from raw counts. EvrenoExamHistorySnapshot.Create flattens a result into an
 * EvrenoExamAttemptRecord, and EvrenoExamHistoryRepository appends that record and rewrites the
 * whole file through a temporary file. New records start Pending; GetPending hands them out, and
 * MarkSynced, MarkSyncFailed and MergeRemote update them, each saving the full list. The
 * repository reads its file only in the constructor. A second instance on the same path would not
 * see the first one's changes and would overwrite them on its next save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace DroneUI.QuestionBank
{
    /// <summary>记录一次题目练习或考核中的答案和结果。</summary>
    public sealed class PracticeAnswer
    {
        /// <summary>
        /// Null selections and text become empty values so callers can read them without null
        /// checks; questionId is stored as given, including null.
        /// </summary>
        public PracticeAnswer(string questionId, IReadOnlyList<string> selectedOptionIds, string textAnswer, PracticeAnswerState state)
        {
            QuestionId = questionId; SelectedOptionIds = selectedOptionIds ?? Array.Empty<string>(); TextAnswer = textAnswer ?? string.Empty; State = state;
        }
        public string QuestionId { get; }
        public IReadOnlyList<string> SelectedOptionIds { get; }
        public string TextAnswer { get; }
        public PracticeAnswerState State { get; }
    }

    /// <summary>一道题在理论考核复盘中的逐题结果。</summary>
    /// <remarks>空字段已转换为空数组或空字符串，复盘界面不需要重复处理空引用。</remarks>
    public sealed class QuestionPracticeResult
    {
        public QuestionPracticeResult(
            int ordinal,
            string questionId,
            string chapterId,
            bool answered,
            IReadOnlyList<string> selectedOptionIds,
            string textAnswer,
            QuestionPracticeResultState state)
        {
            Ordinal = ordinal;
            QuestionId = questionId ?? string.Empty;
            ChapterId = chapterId ?? string.Empty;
            Answered = answered;
            SelectedOptionIds = CopyToReadOnly(selectedOptionIds);
            TextAnswer = textAnswer ?? string.Empty;
            State = state;
        }

        /// <summary>题目在本次考核卷面中的序号。</summary>
        public int Ordinal { get; }

        /// <summary>题目的题库ID。</summary>
        public string QuestionId { get; }

        /// <summary>题目所属章节ID。</summary>
        public string ChapterId { get; }

        /// <summary>考生是否提交了任何选择项或文本。</summary>
        public bool Answered { get; }

        /// <summary>考生选择的选项ID副本。</summary>
        public IReadOnlyList<string> SelectedOptionIds { get; }

        /// <summary>考生填写的辅助文本。</summary>
        public string TextAnswer { get; }

        /// <summary>该题自动判分、人工复核或未作答的复盘状态。</summary>
        public QuestionPracticeResultState State { get; }

        private static IReadOnlyList<string> CopyToReadOnly(IReadOnlyList<string> values)
        {
            // Null entries inside the list become empty strings, and copying into a new array
            // means later changes to the caller's list do not show up here.
            if (values == null || values.Count == 0) return Array.AsReadOnly(Array.Empty<string>());
            var copy = new string[values.Count];
            for (int i = 0; i < values.Count; i++) copy[i] = values[i] ?? string.Empty;
            return Array.AsReadOnly(copy);
        }
    }
    /// <summary>
    /// Outcome of submitting one answer: Success carries the resulting state with an empty message,
    /// while Reject always reports PracticeAnswerState.Invalid together with the reason text.
    /// </summary>
    public sealed class PracticeAnswerResult
    {
        private PracticeAnswerResult(bool accepted, PracticeAnswerState state, string message)
        {
            Accepted = accepted; State = state; Message = message ?? string.Empty;
        }
        public bool Accepted { get; }
        public PracticeAnswerState State { get; }
        public string Message { get; }
        public static PracticeAnswerResult Success(PracticeAnswerState state) => new PracticeAnswerResult(true, state, string.Empty);
        public static PracticeAnswerResult Reject(string message) => new PracticeAnswerResult(false, PracticeAnswerState.Invalid, message);
    }

    /// <summary>
    /// Per-chapter counts, stored exactly as passed; unlike PracticeResult, nothing here is derived
    /// or clamped.
    /// </summary>
    public sealed class ChapterPracticeResult
    {
        public ChapterPracticeResult(string chapterId, int total, int answered, int correct, int incorrect, int manualReview)
        {
            ChapterId = chapterId; Total = total; Answered = answered; Correct = correct; Incorrect = incorrect; ManualReview = manualReview;
        }
        public string ChapterId { get; }
        public int Total { get; }
        public int Answered { get; }
        public int Correct { get; }
        public int Incorrect { get; }
        public int ManualReview { get; }
    }

    /// <summary>
    /// Whole-paper outcome whose derived fields are computed once in the constructor from the raw
    /// counts.
    /// </summary>
    public sealed class PracticeResult
    {
        public PracticeResult(
            PracticeMode mode,
            string bankVersion,
            int seed,
            int total,
            int answered,
            int correct,
            int incorrect,
            int manualReview,
            int passingScorePercent,
            TheoryLicenseType assessmentLicense,
            IReadOnlyList<ChapterPracticeResult> chapterResults,
            IReadOnlyList<QuestionPracticeResult> questionResults)
        {
            Mode = mode;
            BankVersion = bankVersion;
            Seed = seed;
            Total = total;
            Answered = answered;
            Correct = correct;
            Incorrect = incorrect;
            ManualReview = manualReview;
            // Clamped at zero, so counts where answered exceeds total give 0 rather than a
            // negative value.
            Unanswered = Math.Max(0, total - answered);
            Score = correct;
            // Manual-review questions are dropped from the maximum, so they neither add to nor
            // lower the percentage. Example: total 20 with manualReview 2 gives MaxScore 18.
            MaxScore = Math.Max(0, total - manualReview);
            // Math.Round defaults to round-half-to-even: 12 of 18 is 66.67 and becomes 67, while 5
            // of 8 is exactly 62.5 and becomes 62. With MaxScore 0 (an empty paper or only
            // manual-review questions) the percent is 0 instead of a division by zero.
            ScorePercent = MaxScore > 0 ? (int)Math.Round(100.0 * Score / MaxScore) : 0;
            // A passing score of zero or less means there is no pass line, and Passed is then
            // always false, not true.
            HasPassThreshold = passingScorePercent > 0;
            Passed = HasPassThreshold && ScorePercent >= passingScorePercent;
            AssessmentLicense = assessmentLicense; ChapterResults = chapterResults ?? Array.Empty<ChapterPracticeResult>();
            QuestionResults = CopyQuestionResults(questionResults);
        }

        /// <summary>产生本结果的练习或考核模式。</summary>
        public PracticeMode Mode { get; }

        /// <summary>题库资产版本，保存到本地历史中。</summary>
        public string BankVersion { get; }

        /// <summary>本次出题使用的随机种子。</summary>
        public int Seed { get; }

        /// <summary>本次卷面总题量。</summary>
        public int Total { get; }

        /// <summary>实际提交过答案的题量。</summary>
        public int Answered { get; }

        /// <summary>正确题量，对应历史字段correctCount。</summary>
        public int Correct { get; }

        /// <summary>错误题量，对应历史字段incorrectCount。</summary>
        public int Incorrect { get; }

        /// <summary>需要人工复核的题量，这类题不计入可自动判分总分。</summary>
        public int ManualReview { get; }

        /// <summary>总题量减去已作答题量后的未作答数量。</summary>
        public int Unanswered { get; }

        /// <summary>正确自动判分题数量；与Correct保持相同值。</summary>
        public int Score { get; }

        /// <summary>扣除人工复核题后的自动判分满分。</summary>
        public int MaxScore { get; }

        /// <summary>四舍五入后的百分比分数。</summary>
        public int ScorePercent { get; }

        /// <summary>当前结果是否配置了合格分数线。</summary>
        public bool HasPassThreshold { get; }

        /// <summary>百分比分数是否达到合格线。</summary>
        public bool Passed { get; }

        /// <summary>本次考核对应的执照类型。</summary>
        public TheoryLicenseType AssessmentLicense { get; }

        /// <summary>按章节统计的结果。</summary>
        public IReadOnlyList<ChapterPracticeResult> ChapterResults { get; }

        /// <summary>逐题复盘结果。</summary>
        public IReadOnlyList<QuestionPracticeResult> QuestionResults { get; }

        private static IReadOnlyList<QuestionPracticeResult> CopyQuestionResults(IReadOnlyList<QuestionPracticeResult> values)
        {
            // Null and empty input both yield an empty read-only list, so QuestionResults is never
            // null; ChapterResults, by contrast, keeps the caller's list object itself.
            if (values == null || values.Count == 0) return Array.AsReadOnly(Array.Empty<QuestionPracticeResult>());
            var copy = new QuestionPracticeResult[values.Count];
            // Only the array is new; the entries are the same QuestionPracticeResult objects,
            // which expose get-only properties.
            for (int i = 0; i < values.Count; i++) copy[i] = values[i];
            return new System.Collections.ObjectModel.ReadOnlyCollection<QuestionPracticeResult>(copy);
        }
    }

    /// <summary>
    /// Owns the JSON history file at FilePath and the list loaded from it; every mutating method
    /// changes the in-memory list first and then rewrites the entire file.
    /// </summary>
    public sealed class EvrenoExamHistoryRepository
    {
        /// <summary>
        /// Load accepts only files whose schemaVersion equals this value; any other version makes
        /// the constructor throw.
        /// </summary>
        public const int CurrentSchemaVersion = 1;
        private const string DefaultFileName = "evreno-exam-history.json";
        private readonly string filePath;
        private EvrenoExamHistoryFile data;

        public EvrenoExamHistoryRepository(string customFilePath = null)
        {
            // Without a custom path, the file lives in Unity's persistent data folder.
            filePath = string.IsNullOrWhiteSpace(customFilePath)
                ? Path.Combine(Application.persistentDataPath, DefaultFileName)
                : customFilePath;
            // Load throws InvalidDataException for an unreadable or wrong-version file, so
            // construction fails; it does not fall back to an empty history.
            data = Load();
            EvrenoBankLog.Info(
                "本地历史",
                $"本地历史仓库已就绪：文件={filePath}，记录数={data.attempts.Count}，数据版本={data.schemaVersion}");
        }

        public string FilePath => filePath;
        /// <summary>
        /// The live list is returned, not a copy, so it reflects later saves and merges.
        /// </summary>
        public IReadOnlyList<EvrenoExamAttemptRecord> Attempts => data.attempts;
        public EvrenoExamStatisticsRecord GetStatistics(string activeCode)
        {
            // A null argument becomes an empty string, so it only matches records whose activeCode
            // is empty.
            string normalizedActiveCode = (activeCode ?? string.Empty).Trim();
            EvrenoExamAttemptRecord[] matchingRecords = data.attempts
                .Where(item => item != null &&
                               string.Equals(item.activeCode, normalizedActiveCode, StringComparison.Ordinal))
                .ToArray();
            long passedCount = matchingRecords.LongCount(item => item.passed);
            long total = matchingRecords.Length;

            // passRate is a percentage from 0 to 100; for example, 3 passed out of 4 gives 75.
            // When nothing matches, every field is 0.
            return new EvrenoExamStatisticsRecord
            {
                completedCount = total,
                passedCount = passedCount,
                failedCount = total - passedCount,
                passRate = total == 0 ? 0f : (100f * passedCount / total)
            };
        }

        public bool Contains(string attemptId)
        {
            // The match is exact and case-sensitive, and blank ids are never found.
            if (string.IsNullOrWhiteSpace(attemptId)) return false;
            return data.attempts.Any(item =>
                string.Equals(item.attemptId, attemptId, StringComparison.Ordinal));
        }

        public EvrenoExamAttemptRecord SaveCompleted(PracticeResult result, QuestionBankRepository questions, string activeCode, string machineCode, string deviceType, string deviceName, DateTime startedUtc, DateTime completedUtc)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (result.Mode != PracticeMode.Assessment) throw new InvalidOperationException("只有理论考核结果可以保存到CAAC考核历史");
            // The snapshot built next also rejects a blank activeCode or machineCode, so no record
            // is added in that case.
            if (questions == null || !questions.IsAvailable) throw new InvalidOperationException("题库不可用，无法保存逐题答案");

            var attempt = EvrenoExamHistorySnapshot.Create(
                result,
                questions,
                activeCode,
                machineCode,
                deviceType,
                deviceName,
                startedUtc,
                completedUtc);
            EvrenoBankLog.Info(
                "历史保存",
                $"正在保存：考核记录ID={attempt.attemptId}，" +
                $"{EvrenoBankLog.Identity(activeCode, machineCode)}，得分={result.Score}/{result.MaxScore}，" +
                $"是否通过={result.Passed}，文件={filePath}");

            // The record is added before writing because SaveAtomic serializes the in-memory list.
            // If writing fails it is removed again so memory matches the file, and the exception
            // still reaches the caller.
            data.attempts.Add(attempt);
            try
            {
                SaveAtomic();
            }
            catch
            {
                data.attempts.Remove(attempt);
                throw;
            }
            EvrenoBankLog.Info(
                "历史保存",
                $"保存完成：考核记录ID={attempt.attemptId}，总记录数={data.attempts.Count}，" +
                $"同步状态={attempt.syncState}");
            // This is the same object now held in Attempts, with syncState Pending.
            return attempt;
        }

        public IReadOnlyList<EvrenoExamAttemptRecord> GetPending(string activeCode, string machineCode, int maximum)
        {
            // A zero or negative maximum returns an empty array without scanning. Results are
            // ordered by completedTime as an ordinal string; because Create writes that field in
            // the fixed-width yyyy-MM-dd HH:mm:ss form, this follows the recorded clock time.
            if (maximum <= 0) return Array.Empty<EvrenoExamAttemptRecord>();
            // Codes are compared exactly as passed in. Records built by EvrenoExamHistorySnapshot
            // hold trimmed codes, so untrimmed arguments match none of those records.
            return data.attempts
                .Where(item => item.syncState == EvrenoExamSyncState.Pending &&
                               string.Equals(item.activeCode, activeCode, StringComparison.Ordinal) &&
                               string.Equals(item.machineCode, machineCode, StringComparison.Ordinal))
                .OrderBy(item => item.completedTime, StringComparer.Ordinal)
                .Take(maximum)
                .ToArray();
        }

        public void MarkSynced(IEnumerable<string> attemptIds)
        {
            // The set removes duplicate ids; null or empty input returns without writing or
            // logging.
            var ids = new HashSet<string>(attemptIds ?? Array.Empty<string>(), StringComparer.Ordinal);
            if (ids.Count == 0) return;
            bool changed = false;
            foreach (var item in data.attempts)
                if (ids.Contains(item.attemptId))
                {
                    // Clearing lastSyncError removes any earlier failure text from a record that
                    // has now been sent.
                    item.syncState = EvrenoExamSyncState.Synced;
                    item.lastSyncError = string.Empty;
                    changed = true;
                }
            // Ids not present in the history are ignored, and the file is rewritten only if at
            // least one record changed.
            if (changed) SaveAtomic();
            EvrenoBankLog.Info(
                "同步状态",
                $"已标记为同步成功：请求记录数={ids.Count}，是否发生变更={changed}");
        }

        /// <summary>
        /// Stores the error text on each matching record but leaves syncState untouched, so Pending
        /// records are still returned by GetPending. Unlike MarkSynced, it rewrites the file even
        /// when no id matched.
        /// </summary>
        public void MarkSyncFailed(IEnumerable<string> attemptIds, string error)
        {
            var ids = new HashSet<string>(attemptIds ?? Array.Empty<string>(), StringComparer.Ordinal);
            if (ids.Count == 0) return;
            foreach (var item in data.attempts)
                if (ids.Contains(item.attemptId)) item.lastSyncError = error ?? string.Empty;
            SaveAtomic();
            EvrenoBankLog.Warning(
                "同步状态",
                $"已标记为同步失败：考核记录数={ids.Count}，错误={EvrenoBankLog.Value(error)}");
        }

        /// <summary>
        /// Adds only remote records whose attemptId is not already known; existing local records
        /// are never replaced.
        /// </summary>
        public void MergeRemote(IEnumerable<EvrenoExamAttemptRecord> remoteAttempts)
        {
            if (remoteAttempts == null) return;
            var known = new HashSet<string>(data.attempts.Select(item => item.attemptId), StringComparer.Ordinal);
            bool changed = false;
            int mergedCount = 0;
            foreach (var item in remoteAttempts)
            {
                // known.Add fails both for ids already stored locally and for repeats within the
                // same remote batch, so only the first copy of an id is kept.
                if (item == null || string.IsNullOrWhiteSpace(item.attemptId) || !known.Add(item.attemptId)) continue;
                // The incoming objects themselves are changed and stored as Synced with no error,
                // so GetPending never offers them for upload.
                item.syncState = EvrenoExamSyncState.Synced;
                item.lastSyncError = string.Empty;
                data.attempts.Add(item);
                changed = true;
                mergedCount++;
            }
            if (changed) SaveAtomic();
            EvrenoBankLog.Info(
                "历史合并",
                $"远端记录合并完成：新增记录数={mergedCount}，总记录数={data.attempts.Count}，是否已保存={changed}");
        }

        private EvrenoExamHistoryFile Load()
        {
            // A missing file gives an empty history, which is written to disk only on the first
            // save.
            if (!File.Exists(filePath))
            {
                EvrenoBankLog.Info("历史读取", "未找到本地文件，将创建空历史：文件=" + filePath);
                return new EvrenoExamHistoryFile();
            }
            try
            {
                var file = JsonUtility.FromJson<EvrenoExamHistoryFile>(File.ReadAllText(filePath, Encoding.UTF8));
                // This exception is thrown inside the try and caught below, so callers receive it
                // wrapped as the inner exception of a second InvalidDataException.
                if (file == null || file.schemaVersion != CurrentSchemaVersion)
                    throw new InvalidDataException("CAAC考核历史版本不受支持");
                // A file without an attempts field is treated as an empty list, so the rest of the
                // class can rely on a non-null list.
                if (file.attempts == null) file.attempts = new List<EvrenoExamAttemptRecord>();
                EvrenoBankLog.Info(
                    "历史读取",
                    $"读取完成：文件={filePath}，记录数={file.attempts.Count}，" +
                    $"数据版本={file.schemaVersion}");
                return file;
            }
            catch (Exception exception)
            {
                EvrenoBankLog.Error(
                    "历史读取",
                    $"读取失败：文件={filePath}，异常={exception}");
                throw new InvalidDataException("读取CAAC考核历史失败", exception);
            }
        }

        /// <summary>
        /// Writes the whole history to a .tmp file beside the target and only then swaps it in, so
        /// a failure while writing leaves the existing file as it was.
        /// </summary>
        private void SaveAtomic()
        {
            string directory = Path.GetDirectoryName(filePath);
            // A bare file name has no directory part; then nothing is created and the path
            // resolves against the current directory.
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            string temp = filePath + ".tmp";
            // The JSON is indented and encoded as UTF-8 without a byte order mark.
            File.WriteAllText(temp, JsonUtility.ToJson(data, true), new UTF8Encoding(false));
            if (File.Exists(filePath))
            {
                string backup = filePath + ".bak";
                // File.Replace needs an existing destination, which is why a first save uses
                // File.Move instead; the backup Replace produces is deleted right away, so only
                // the target remains.
                File.Replace(temp, filePath, backup);
                if (File.Exists(backup)) File.Delete(backup);
            }
            else File.Move(temp, filePath);
            EvrenoBankLog.Info(
                "历史落盘",
                $"原子保存完成：文件={filePath}，记录数={data.attempts.Count}，" +
                $"文件字节数={new FileInfo(filePath).Length}");
        }
    }

    /// <summary>由完成后的CAAC理论考核结果构造本地/远端共用的历史快照。</summary>
    public static class EvrenoExamHistorySnapshot
    {
        /// <summary>
        /// Validates the inputs, then copies the result totals and each question's answer into a
        /// new record with a fresh GUID and Pending state. Per-question correctness and chapter are
        /// not stored; Evaluate can re-derive a state from a stored answer and the bank's
        /// QuestionRecord.
        /// </summary>
        public static EvrenoExamAttemptRecord Create(
            PracticeResult result,
            QuestionBankRepository repository,
            string activeCode,
            string machineCode,
            string deviceType,
            string deviceName,
            DateTime startedUtc,
            DateTime completedUtc)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (repository == null) throw new ArgumentNullException(nameof(repository));
            if (string.IsNullOrWhiteSpace(activeCode)) throw new ArgumentException("CAAC激活码不能为空", nameof(activeCode));
            if (string.IsNullOrWhiteSpace(machineCode)) throw new ArgumentException("机器码不能为空", nameof(machineCode));
            // Format D is the 36-character hyphenated GUID form. The stored pass line comes from
            // the license profile, because PracticeResult does not keep the value it was built
            // with; 0 is stored when there is no threshold.
            var attempt = new EvrenoExamAttemptRecord
            {
                attemptId = Guid.NewGuid().ToString("D"),
                activeCode = activeCode.Trim(),
                machineCode = machineCode.Trim(),
                deviceType = (deviceType ?? string.Empty).Trim(),
                deviceName = (deviceName ?? string.Empty).Trim(),
                bankVersion = result.BankVersion,
                randomSeed = result.Seed,
                startedTime = FormatLocal(startedUtc),
                completedTime = FormatLocal(completedUtc),
                totalCount = result.Total,
                answeredCount = result.Answered,
                correctCount = result.Correct,
                incorrectCount = result.Incorrect,
                unansweredCount = result.Unanswered,
                passingScorePercent = result.HasPassThreshold ? TheoryLicenseProfiles.Get(result.AssessmentLicense).PassingScorePercent : 0,
                scorePercent = result.ScorePercent,
                passed = result.Passed,
                syncState = EvrenoExamSyncState.Pending,
                lastSyncError = string.Empty
            };
            foreach (var question in result.QuestionResults) attempt.questions.Add(CreateQuestion(question));
            return attempt;
        }

        private static EvrenoExamQuestionRecord CreateQuestion(QuestionPracticeResult result)
        {
            // The selections go into a new List, so the record does not share storage with the
            // result.
            return new EvrenoExamQuestionRecord
            {
                ordinal = result.Ordinal,
                questionId = result.QuestionId,
                selectedOptionIds = new List<string>(result.SelectedOptionIds),
                textAnswer = result.TextAnswer
            };
        }

        /// <summary>
        /// 依据考生实际提交的数据和当前题库定义复核一道题的作答状态。
        /// </summary>
        public static QuestionPracticeResultState Evaluate(
            EvrenoExamQuestionRecord answer,
            QuestionRecord question)
        {
            // Checks run in order: missing answer, manual review, judgement, then option sets. A
            // blank answer to a free-text question is therefore Unanswered, not ManualReview.
            if (answer == null || question == null) return QuestionPracticeResultState.Unanswered;
            IReadOnlyList<string> selected = answer.selectedOptionIds ?? (IReadOnlyList<string>)Array.Empty<string>();
            bool answered = selected.Count > 0 || !string.IsNullOrWhiteSpace(answer.textAnswer);
            if (!answered) return QuestionPracticeResultState.Unanswered;

            // Answered questions that are not auto-graded, and every free-text question, go to
            // review regardless of what was selected.
            if (!question.AutoGrade || question.Type == QuestionType.FreeText)
                return QuestionPracticeResultState.ManualReview;

            if (question.Type == QuestionType.Judgement)
            {
                bool expected = question.JudgementAnswer;
                // Exactly one selection equal to "true" or "false", ignoring case, is required.
                // With JudgementAnswer true, ["TRUE"] is correct, while ["true","false"] or a
                // text-only answer is incorrect.
                bool correct = selected.Count == 1 &&
                               string.Equals(
                                   selected[0],
                                   expected ? "true" : "false",
                                   StringComparison.OrdinalIgnoreCase);
                return correct
                    ? QuestionPracticeResultState.Correct
                    : QuestionPracticeResultState.Incorrect;
            }

            // The sets ignore order, duplicates and letter case: against correct {A, C}, a
            // selection of [c, a, a] is Correct, while [a] or [a, b, c] is Incorrect. A text-only
            // answer gives an empty selected set, which matches only an empty correct set.
            var selectedSet = new HashSet<string>(
                selected,
                StringComparer.OrdinalIgnoreCase);
            var correctSet = new HashSet<string>(
                question.CorrectOptionIds,
                StringComparer.OrdinalIgnoreCase);
            return selectedSet.SetEquals(correctSet)
                ? QuestionPracticeResultState.Correct
                : QuestionPracticeResultState.Incorrect;
        }

        /// <summary>
        /// 将DateTime转换为本地时间字符串。
        /// </summary>
        private static string FormatLocal(DateTime value)
        {
            // ToLocalTime treats an Unspecified kind as UTC and leaves Local values unchanged; the
            // resulting string carries no zone offset.
            return value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
