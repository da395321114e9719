namespace Drone
{
    /// <summary>
    /// Flight style picked in the single-flight dropdown, in its order: free flight, or the timed
    /// gate course.
    /// </summary>
    public enum FlightStyle
    {
        Free,
        Speed
    }
}
