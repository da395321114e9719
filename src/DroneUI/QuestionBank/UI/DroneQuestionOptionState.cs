namespace DroneUI.QuestionBank.UI
{
    /// <summary>
    /// The four looks of an answer option. Suggested is the option chosen during an exam, marked
    /// without revealing correctness, so it shows as Selected.
    /// </summary>
    public enum DroneQuestionOptionState
    {
        Default,
        Selected,
        Correct,
        Incorrect,
        Suggested = Selected
    }
}
