namespace LeafDronePhysics
{
    /// <summary>
    /// Flight mode, in the order of the three-position mode switch: ANGLE and HORIZON level the
    /// craft when the sticks are centred, ACRO holds the rotation rates.
    /// </summary>
    public enum YeDronePhysicsFlightConfiguration
    {
        ANGLE,
        HORIZON,
        ACRO
    }
}
