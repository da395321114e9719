// Stand-in for the Universal Render Pipeline's renderer asset: the game marks it dirty after changing a renderer feature's settings.
namespace UnityEngine.Rendering.Universal
{
    public class ScriptableRendererData : ScriptableObject
    {
        /// <summary>Set when the features must be rebuilt before the next frame is drawn.</summary>
        public bool isInvalidated { get; private set; }

        public void SetDirty() => isInvalidated = true;
    }

    public class UniversalRendererData : ScriptableRendererData
    {
    }
}
