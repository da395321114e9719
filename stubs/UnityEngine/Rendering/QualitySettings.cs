// Stand-in for the Unity engine's graphics settings: the quality level and the active render pipeline asset (nothing is rendered).
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int _level = 2;

        public static string[] names => new[] { "Low", "Medium", "High" };

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        /// <summary>The project's pipeline asset: the Universal pipeline, created on first use (and again after an engine reset destroyed it).</summary>
        private static RenderPipelineAsset _current;

        public static RenderPipelineAsset currentRenderPipeline
        {
            get => _current != null ? _current : _current = ScriptableObject.CreateInstance<Universal.UniversalRenderPipelineAsset>();
            set => _current = value;
        }
    }
}
