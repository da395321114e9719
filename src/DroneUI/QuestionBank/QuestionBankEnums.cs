namespace DroneUI.QuestionBank
{
    /// <summary>
    /// Study shows each answer's grading and explanation; Assessment is the timed licence exam.
    /// </summary>
    public enum PracticeMode
    {
        Study,
        Assessment
    }

    /// <summary>
    /// Grading of one submission. Invalid submissions are rejected and never stored.
    /// </summary>
    public enum PracticeAnswerState
    {
        Invalid,
        Correct,
        Incorrect,
        ManualReview
    }

    /// <summary>
    /// Per-question state in a finished session's result list.
    /// </summary>
    public enum QuestionPracticeResultState
    {
        Unanswered,
        Correct,
        Incorrect,
        ManualReview
    }

    /// <summary>
    /// Stored as an int in the bank asset, so members keep these values.
    /// </summary>
    public enum QuestionType
    {
        SingleChoice = 0,
        MultipleChoice = 1,
        Judgement = 2,
        FreeText = 3
    }

    /// <summary>
    /// Stored as an int in the bank asset. Ready is 0, so a record without a review state is
    /// ready, as in the interchange form.
    /// </summary>
    public enum QuestionReviewState
    {
        Ready = 0,
        NeedsReview = 1
    }

    /// <summary>
    /// The licence types of TheoryLicenseProfiles, in the table's order.
    /// </summary>
    public enum TheoryLicenseType
    {
        Instructor,
        BeyondVisualLinePilot,
        VisualLinePilot
    }

    /// <summary>
    /// Upload status of a stored exam attempt; stored as an int in the history file.
    /// </summary>
    public enum EvrenoExamSyncState
    {
        Pending = 0,
        Synced = 1
    }
}
