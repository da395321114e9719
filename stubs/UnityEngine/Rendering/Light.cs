// Stand-in for the Unity engine's Light component: a behaviour that is switched on and off (nothing is lit).
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
    }
}
