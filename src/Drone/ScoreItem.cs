namespace Drone
{
    /// <summary>
    /// Scored item of an exam task, in the order the results screen lists them.
    /// </summary>
    public enum ScoreItem
    {
        Height,
        Horizontal,
        Course,
        Speed,
        Time
    }
}
