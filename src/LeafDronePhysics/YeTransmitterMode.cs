namespace LeafDronePhysics
{
    /// <summary>
    /// Transmitter stick layout. Mode 2 (stored as 1) is the default: throttle and yaw on the left
    /// stick, pitch and roll on the right.
    /// </summary>
    public enum YeTransmitterMode
    {
        Mode1,
        Mode2,
        Mode3,
        Mode4
    }
}
