using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace DroneUI.ThermalVision
{
    /// <summary>
    /// URP渲染器特性：运行时开启后，为每个未标记排除的相机追加热成像全屏处理Pass。
    /// The switch and the effect settings are static, so the HUD and the demo toggle drive the
    /// feature without a reference to the renderer asset. The switch starts off, and the settings
    /// start at the HUD's defaults.
    /// </summary>
    public sealed class ThermalVisionRendererFeature : ScriptableRendererFeature
    {
        private const string ProfilerTag = "Thermal Vision";

        private static readonly int StrengthId = Shader.PropertyToID("_Strength");
        private static readonly int ContrastId = Shader.PropertyToID("_Contrast");
        private static readonly int BrightnessId = Shader.PropertyToID("_Brightness");
        private static readonly int MinColorId = Shader.PropertyToID("_MinColor");
        private static readonly int MidColorId = Shader.PropertyToID("_MidColor");
        private static readonly int MaxColorId = Shader.PropertyToID("_MaxColor");
        private static readonly int ColdGainId = Shader.PropertyToID("_ColdGain");
        private static readonly int HotEdgeLuminanceId = Shader.PropertyToID("_HotEdgeLuminance");
        private static readonly int HotCenterLuminanceId = Shader.PropertyToID("_HotCenterLuminance");
        private static readonly int FresnelPowerId = Shader.PropertyToID("_FresnelPower");

        private static float strength = 1f;
        private static float contrast = 1f;
        private static float brightness;
        private static Color minColor = Color.blue;
        private static Color midColor = Color.yellow;
        private static Color maxColor = Color.red;
        private static float coldGain = 0.35f;
        private static float hotEdgeLuminance = 0.48f;
        private static float hotCenterLuminance = 0.98f;
        private static float fresnelPower = 0.5f;

        [SerializeField, InspectorName("热成像材质"), Tooltip("全屏热成像处理使用的材质；未指定时不添加Pass。")]
        private Material thermalMaterial;

        [SerializeField, InspectorName("插入时机"), Tooltip("热成像Pass在渲染流程中执行的位置。")]
        private RenderPassEvent injectionPoint = RenderPassEvent.BeforeRenderingPostProcessing;

        private ThermalVisionPass pass;

        /// <summary>
        /// A static flag, so the last caller wins. While false no camera gets the pass.
        /// </summary>
        public static bool RuntimeEnabled { get; set; }

        /// <summary>
        /// Takes effect from the next rendered frame; the values are written to the material each
        /// time the pass executes.
        /// </summary>
        public static void ConfigureRuntimeSettings(
            float effectStrength,
            float effectContrast,
            float effectBrightness,
            Color coldColor,
            Color middleColor,
            Color hotColor,
            float coldRegionGain,
            float hotEdgeLum,
            float hotCenterLum,
            float edgeFresnelPower)
        {
            strength = effectStrength;
            contrast = effectContrast;
            brightness = effectBrightness;
            minColor = coldColor;
            midColor = middleColor;
            maxColor = hotColor;
            coldGain = coldRegionGain;
            hotEdgeLuminance = hotEdgeLum;
            hotCenterLuminance = hotCenterLum;
            fresnelPower = edgeFresnelPower;
        }

        public override void Create()
        {
            pass = new ThermalVisionPass { renderPassEvent = injectionPoint };
        }

        /// <summary>
        /// Called by the renderer for every camera each frame. Cameras marked with
        /// ThermalVisionExcludedCamera, such as the mini-map camera, keep their normal image.
        /// </summary>
        public override void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData)
        {
            if (!RuntimeEnabled || thermalMaterial == null || pass == null)
            {
                return;
            }

            Camera camera = renderingData.cameraData.camera;
            if (camera == null || camera.GetComponent<ThermalVisionExcludedCamera>() != null)
            {
                return;
            }

            pass.Setup(thermalMaterial);
            renderer.EnqueuePass(pass);
        }

        private sealed class ThermalVisionPass : ScriptableRenderPass
        {
            private Material material;

            public void Setup(Material thermalMaterial)
            {
                material = thermalMaterial;
            }

            public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
            {
                material.SetFloat(StrengthId, strength);
                material.SetFloat(ContrastId, contrast);
                material.SetFloat(BrightnessId, brightness);
                material.SetColor(MinColorId, minColor);
                material.SetColor(MidColorId, midColor);
                material.SetColor(MaxColorId, maxColor);
                material.SetFloat(ColdGainId, coldGain);
                material.SetFloat(HotEdgeLuminanceId, hotEdgeLuminance);
                material.SetFloat(HotCenterLuminanceId, hotCenterLuminance);
                material.SetFloat(FresnelPowerId, fresnelPower);

                // Draws the camera colour through the thermal material into itself.
                CommandBuffer cmd = CommandBufferPool.Get(ProfilerTag);
                Blit(cmd, ref renderingData, material);
                context.ExecuteCommandBuffer(cmd);
                CommandBufferPool.Release(cmd);
            }
        }
    }
}
