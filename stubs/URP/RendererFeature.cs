// Stand-in for the Universal Render Pipeline's renderer features and passes: a renderer asks each feature for its passes per camera and runs them in event order; they draw nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent
    {
        AfterRenderingOpaques = 300,
        BeforeRenderingPostProcessing = 550
    }

    public struct CameraData
    {
        public Camera camera;
    }

    public struct RenderingData
    {
        public CameraData cameraData;
    }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; } = RenderPassEvent.AfterRenderingOpaques;

        public abstract void Execute(ScriptableRenderContext context, ref RenderingData renderingData);

        /// <summary>Draws the camera's colour through the material into itself (nothing is drawn here).</summary>
        public void Blit(CommandBuffer cmd, ref RenderingData data, Material material, int passIndex = 0) { }
    }

    /// <summary>A feature is built (Create) when it loads and again whenever the renderer is rebuilt.</summary>
    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        public abstract void Create();

        public abstract void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData);

        private void OnEnable() => Create();
    }

    /// <summary>Renders one camera a frame: the features queue their passes, which then run sorted by event.</summary>
    public class ScriptableRenderer
    {
        private readonly List<ScriptableRenderPass> queue = new List<ScriptableRenderPass>();

        public void EnqueuePass(ScriptableRenderPass pass) => queue.Add(pass);

        internal List<ScriptableRenderPass> Render(Camera camera, IEnumerable<ScriptableRendererFeature> features)
        {
            queue.Clear();
            var data = new RenderingData { cameraData = new CameraData { camera = camera } };
            foreach (var feature in features)
                if (feature != null) feature.AddRenderPasses(this, ref data);
            var passes = queue.OrderBy(p => (int)p.renderPassEvent).ToList();
            var context = new ScriptableRenderContext();
            foreach (var pass in passes) pass.Execute(context, ref data);
            return passes;
        }
    }
}

namespace UnityEngine.Rendering
{
    public static class CommandBufferPool
    {
        public static CommandBuffer Get(string name) => new CommandBuffer { name = name ?? "" };

        public static void Release(CommandBuffer buffer) { }
    }
}

namespace Stubs
{
    /// <summary>The pipeline's side: draws one frame of a camera through a renderer holding the given features.</summary>
    public static class RenderPipeline
    {
        /// <summary>Returns the passes that ran for the camera, in the order they ran.</summary>
        public static IReadOnlyList<UnityEngine.Rendering.Universal.ScriptableRenderPass> Render(
            UnityEngine.Camera camera, params UnityEngine.Rendering.Universal.ScriptableRendererFeature[] features) =>
            new UnityEngine.Rendering.Universal.ScriptableRenderer().Render(camera, features);
    }
}
