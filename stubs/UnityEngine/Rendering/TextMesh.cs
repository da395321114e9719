// Stand-in for the Unity engine's TextMesh: 3D text that holds its string (nothing is drawn).
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
