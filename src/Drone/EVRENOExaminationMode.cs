namespace Drone
{
    /// <summary>
    /// Exam flight mode, in the order of the exam-mode dropdown: 0 flies position hold (POS), the
    /// others altitude hold (ALT).
    /// </summary>
    public enum EVRENOExaminationMode
    {
        POS,
        ALT,
        BVLOS,
        Instructor
    }
}
