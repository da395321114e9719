namespace Drone
{
    /// <summary>
    /// Source of a saved binding: none, a keyboard key, or a controller (handle) control.
    /// </summary>
    public enum InputType
    {
        None,
        Keyboard,
        Handle
    }
}
