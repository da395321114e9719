// Stand-in for the Universal Render Pipeline's assets: they hold their settings (nothing is rendered).
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
    }
}
