// Stand-in for the Unity engine's PlayerLoop namespace (the game imports it; the loop itself is stubs/Runtime/Player.cs).
namespace UnityEngine.PlayerLoop
{
    public struct Update { }
}
