namespace Drone
{
    /// <summary>
    /// Drone model. The value indexes the drone dropdown and the controllers' prefab lists, and a
    /// name containing "General" selects the arcade DroneController.
    /// </summary>
    public enum DroneType
    {
        FPV,
        FPV5,
        General,
        FPVFootBall
    }
}
