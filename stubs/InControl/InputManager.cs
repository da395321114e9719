// Stand-in for the InControl asset: the controller manager.
namespace InControl
{
    public static class InputManager
    {
    }
}
