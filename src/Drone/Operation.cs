namespace Drone
{
    /// <summary>
    /// A pilot operation broadcast through GameManager.onOperationAction.
    /// </summary>
    public enum Operation
    {
        LockDrone,
        UnLockDrone,
        CameraMode,
        ChangeView,
        Restart
    }
}
