/*
 * Defines the plain data shapes for the local history file and for the backend exchange, as public
 * fields on `[Serializable]` classes. The history file holds a schema version and a list of
 * attempt records, and each attempt holds per-question answers. An upload request carries attempts
 * converted by `From`, which leaves out the local sync state and sync error. Responses are read
 * through a generic envelope wrapping an acknowledgement list, a history page or a statistics
 * record.
 */
using System;

namespace DroneUI.QuestionBank
{
    /// <summary>
    /// 记录整套考核历史数据的簇。
    /// </summary>
    [Serializable]
    public sealed class EvrenoExamHistoryFile
    {
        /// <summary>本地考核记录 JSON 结构版本。</summary>
        public int schemaVersion = EvrenoExamHistoryRepository.CurrentSchemaVersion;
        /// <summary>已保存的考核记录列表。</summary>
        public System.Collections.Generic.List<EvrenoExamAttemptRecord> attempts =
            new System.Collections.Generic.List<EvrenoExamAttemptRecord>();
    }

    /// <summary>
    /// 记录一整场考核的数据簇。
    /// </summary>
    [Serializable]
    public sealed class EvrenoExamAttemptRecord
    {
        /// <summary>
        /// Identifies an attempt in the repository lookup, in the server's acknowledgements, and in
        /// the sync marks.
        /// </summary>
        public string attemptId;
        /// <summary>
        /// Downloaded attempts have this replaced with the locally bound active code.
        /// </summary>
        public string activeCode;
        public string machineCode;
        public string deviceType;
        public string deviceName;
        public string bankVersion;
        public int randomSeed;
        /// <summary>
        /// Stored as strings, and the coordinator sorts `completedTime` by ordinal string
        /// comparison, not as parsed dates.
        /// </summary>
        public string startedTime;
        public string completedTime;
        public int totalCount;
        public int answeredCount;
        public int correctCount;
        public int incorrectCount;
        public int unansweredCount;
        public int passingScorePercent;
        public int scorePercent;
        public bool passed;
        /// <summary>
        /// Local-only sync status; it is not copied into the upload request.
        /// </summary>
        public EvrenoExamSyncState syncState;
        public string lastSyncError;
        public System.Collections.Generic.List<EvrenoExamQuestionRecord> questions =
            new System.Collections.Generic.List<EvrenoExamQuestionRecord>();
    }

    /// <summary>
    /// 记录单道题考核结果的数据簇。
    /// </summary>
    [Serializable]
    public sealed class EvrenoExamQuestionRecord
    {
        public int ordinal;
        public string questionId;
        /// <summary>
        /// Initialized to an empty list, so a new record never holds a null list.
        /// </summary>
        public System.Collections.Generic.List<string> selectedOptionIds =
            new System.Collections.Generic.List<string>();
        public string textAnswer;
    }

    /// <summary>
    /// 批量提交考核历史时使用的请求体。
    /// </summary>
    [Serializable]
    public sealed class EvrenoExamSyncRequestData
    {
        public string machineCode;
        public System.Collections.Generic.List<EvrenoExamSyncAttemptData> attempts =
            new System.Collections.Generic.List<EvrenoExamSyncAttemptData>();
    }

    /// <summary>
    /// 单场考核同步请求数据簇。
    /// </summary>
    [Serializable]
    public sealed class EvrenoExamSyncAttemptData
    {
        /// <summary>
        /// Mirrors `EvrenoExamAttemptRecord` field for field, except for `syncState` and
        /// `lastSyncError`.
        /// </summary>
        public string attemptId;
        public string activeCode;
        public string machineCode;
        public string deviceType;
        public string deviceName;
        public string bankVersion;
        public int randomSeed;
        public string startedTime;
        public string completedTime;
        public int totalCount;
        public int answeredCount;
        public int correctCount;
        public int incorrectCount;
        public int unansweredCount;
        public int passingScorePercent;
        public int scorePercent;
        public bool passed;
        public System.Collections.Generic.List<EvrenoExamQuestionRecord> questions =
            new System.Collections.Generic.List<EvrenoExamQuestionRecord>();

        /// <summary>
        /// Copies each field one by one. A null source throws `ArgumentNullException`, and null
        /// questions become an empty list.
        /// </summary>
        public static EvrenoExamSyncAttemptData From(EvrenoExamAttemptRecord source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The questions list is new, so changing its membership does not affect the source.
            // The question objects inside it are the same instances as in the source.
            return new EvrenoExamSyncAttemptData
            {
                attemptId = source.attemptId,
                activeCode = source.activeCode,
                machineCode = source.machineCode,
                deviceType = source.deviceType,
                deviceName = source.deviceName,
                bankVersion = source.bankVersion,
                randomSeed = source.randomSeed,
                startedTime = source.startedTime,
                completedTime = source.completedTime,
                totalCount = source.totalCount,
                answeredCount = source.answeredCount,
                correctCount = source.correctCount,
                incorrectCount = source.incorrectCount,
                unansweredCount = source.unansweredCount,
                passingScorePercent = source.passingScorePercent,
                scorePercent = source.scorePercent,
                passed = source.passed,
                questions = source.questions == null
                    ? new System.Collections.Generic.List<EvrenoExamQuestionRecord>()
                    : new System.Collections.Generic.List<EvrenoExamQuestionRecord>(source.questions)
            };
        }
    }

    /// <summary>
    /// 考核历史同步响应数据簇。
    /// </summary>
    [Serializable]
    public sealed class EvrenoExamSyncResponseData
    {
        /// <summary>
        /// Attempt IDs the server acknowledged; the coordinator marks only these as synced.
        /// </summary>
        public System.Collections.Generic.List<string> acknowledgedAttemptIds =
            new System.Collections.Generic.List<string>();
    }

    /// <summary>
    /// 统一响应外壳数据簇。
    /// </summary>
    [Serializable]
    public sealed class EvrenoResultEnvelope<T>
    {
        public int code;
        public string message;
        /// <summary>
        /// Payload of the response, typed by the caller, such as a page or a statistics record.
        /// </summary>
        public T data;
        public long timestamp;
    }

    /// <summary>
    /// 机器码粒度考核历史分页响应数据簇。
    /// </summary>
    [Serializable]
    public sealed class EvrenoExamHistoryPage
    {
        /// <summary>
        /// The coordinator stops paging once the running count of rows reaches this value.
        /// </summary>
        public long total;
        public System.Collections.Generic.List<EvrenoExamAttemptRecord> rows =
            new System.Collections.Generic.List<EvrenoExamAttemptRecord>();
    }

    /// <summary>
    /// 机器码粒度考核汇总统计数据簇。
    /// </summary>
    [Serializable]
    public sealed class EvrenoExamStatisticsRecord
    {
        public long completedCount;
        public long passedCount;
        public long failedCount;
        /// <summary>
        /// Stored as received; no scale is implied by this class.
        /// </summary>
        public float passRate;
    }
}
