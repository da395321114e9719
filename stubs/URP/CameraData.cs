// Stand-in for the Universal Render Pipeline's per-camera data: it holds its settings in serialized fields, so a JSON round trip copies them (nothing is rendered).
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base, Overlay }
    public enum CameraOverrideOption { Off, On, UsePipelineSettings }
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private int rendererIndex = -1;
        [SerializeField] private CameraRenderType cameraType;
        [SerializeField] private bool shadows = true;
        [SerializeField] private CameraOverrideOption depthOption = CameraOverrideOption.UsePipelineSettings;
        [SerializeField] private CameraOverrideOption colorOption = CameraOverrideOption.UsePipelineSettings;
        [SerializeField] private int volumeMask = 1;
        [SerializeField] private bool postProcessing;
        [SerializeField] private AntialiasingMode antialiasingMode;
        [SerializeField] private bool stopNaNs;
        [SerializeField] private bool dither;
        [SerializeField] private bool xrRendering = true;
        private readonly List<Camera> stack = new List<Camera>();

        /// <summary>-1 is the pipeline's default renderer.</summary>
        public void SetRenderer(int index) => rendererIndex = index;

        public CameraRenderType renderType { get => cameraType; set => cameraType = value; }
        /// <summary>
        /// Here the stack is returned for any render type and is not serialized, whereas URP
        /// serializes it and returns null with a warning for an Overlay camera.
        /// </summary>
        public List<Camera> cameraStack => stack;
        public bool renderShadows { get => shadows; set => shadows = value; }
        public CameraOverrideOption requiresDepthOption { get => depthOption; set => depthOption = value; }
        public CameraOverrideOption requiresColorOption { get => colorOption; set => colorOption = value; }
        public LayerMask volumeLayerMask { get => volumeMask; set => volumeMask = value; }
        /// <summary>
        /// Unlike URP, which keeps the trigger in a serialized field, this auto-property is left
        /// out of a serialized round trip.
        /// </summary>
        public Transform volumeTrigger { get; set; }
        public bool renderPostProcessing { get => postProcessing; set => postProcessing = value; }
        public AntialiasingMode antialiasing { get => antialiasingMode; set => antialiasingMode = value; }
        public bool stopNaN { get => stopNaNs; set => stopNaNs = value; }
        public bool dithering { get => dither; set => dither = value; }
        public bool allowXRRendering { get => xrRendering; set => xrRendering = value; }
    }
}
