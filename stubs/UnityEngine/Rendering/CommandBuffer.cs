// Stand-in for the Unity engine's scriptable-render-pipeline command buffers and render context: commands are accepted and nothing is drawn.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        public string name { get; set; } = "";
    }

    /// <summary>The context a render pipeline hands its passes; executed buffers draw nothing.</summary>
    public struct ScriptableRenderContext
    {
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer) { }
    }
}
