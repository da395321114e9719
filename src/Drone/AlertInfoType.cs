namespace Drone
{
    /// <summary>
    /// Kind of on-screen alert. AlertInfoView indexes its items by this value, so the order
    /// matches that list.
    /// </summary>
    public enum AlertInfoType
    {
        General,
        Warning,
        Error,
        BigGeneral
    }
}
