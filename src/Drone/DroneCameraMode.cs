namespace Drone
{
    /// <summary>
    /// Camera views in the order the view switch cycles through them.
    /// </summary>
    public enum DroneCameraMode
    {
        FirstPerson,
        ThirdPerson,
        Fixed
    }
}
