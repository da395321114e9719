/*
 * Switches the phone display into a side-by-side lens view and puts it back afterwards. OnEnable
 * records the source camera, hidden screen elements, audio listener, sleep timeout and, outside
 * the editor, the orientation and autorotate flags, then forces landscape; OnDisable restores
 * those same values, and the initialized flag gates both sides. Every LateUpdate disables the
 * source camera and hidden elements again, creates a PortableVRLensRenderer on first use with the
 * shader for the active pipeline, and passes it the source camera, panel size and image
 * adjustment. The image adjustment is clamped, cached after its first read from
 * PortableVRPreferences, and saved back when changed at play time.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace PortableVR
{
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(10000)]
    public sealed class PortableVRDisplay : MonoBehaviour
    {
        /// <summary>
        /// Bounds for the z (scale) component in ClampImageAdjustment.
        /// </summary>
        private const float MinimumImageScale = 0.4f;
        private const float MaximumImageScale = 1.2f;

        [SerializeField] private Camera sourceCamera;
        [SerializeField] private Camera leftEye;
        [SerializeField] private Camera rightEye;
        [SerializeField] private GameObject headPivot;
        [SerializeField] private AudioListener headListener;
        /// <summary>
        /// Starts as an empty array, and Configure turns a null argument into one, because
        /// OnEnable, ApplyOutput and OnDisable index it without a null check.
        /// </summary>
        [SerializeField] private Behaviour[] hiddenScreenElements = new Behaviour[0];
        [SerializeField] private Shader distortionShader;
        [SerializeField] private Shader urpDistortionShader;
        [SerializeField] private PortableVRUrpSettings urpSettings;
        [Tooltip("首次启动或重置时的默认值：X 图像间距，Y 上下位置，Z 缩放比例。运行时优先读取 PlayerPrefs。")]
        [SerializeField] private Vector3 imageAdjustment = new Vector3(0f, 0f, 1f);

        [Tooltip("Optional full landscape panel size in metres; zero uses the platform's physical DPI.")]
        [SerializeField] private Vector2 physicalScreenSizeMeters;
        /// <summary>
        /// Created on the first ApplyOutput, then disposed and cleared in OnDisable, so the next
        /// enable builds a new one.
        /// </summary>
        private PortableVRLensRenderer lensRenderer;
        /// <summary>
        /// Null until the first play-mode read; SetImageAdjustment and ResetImageAdjustment fill it
        /// directly.
        /// </summary>
        private Vector3? currentImageAdjustment;
        /// <summary>
        /// Enabled states captured in OnEnable, index for index with hiddenScreenElements; entries
        /// for null elements stay false.
        /// </summary>
        private bool[] savedEnabled;
        /// <summary>
        /// initialized is set once OnEnable has captured state and is cleared at the end of
        /// OnDisable; ApplyOutput does nothing without it, and Configure refuses to run while it is
        /// set.
        /// </summary>
        private bool sourceEnabled, listenerEnabled, initialized;
        private int savedSleep;
        private ScreenOrientation savedOrientation;
        /// <summary>
        /// waitingForLandscape is true while orientation is pinned to LandscapeLeft because the
        /// screen was portrait when landscape was requested.
        /// </summary>
        private bool savedLandscapeLeft, savedLandscapeRight, savedPortrait, savedPortraitUpsideDown, waitingForLandscape;

        public Vector3 ImageAdjustment
        {
            get
            {
                // In edit mode the serialized default is returned without reading preferences or
                // filling the cache.
                if (!Application.isPlaying)
                {
                    return DefaultImageAdjustment;
                }
                if (!currentImageAdjustment.HasValue)
                {
                    // The stored value is clamped as well, so a saved scale of 2 reads back as
                    // 1.2.
                    currentImageAdjustment = ClampImageAdjustment(PortableVRPreferences.LoadImageAdjustment(DefaultImageAdjustment));
                }
                return currentImageAdjustment.Value;
            }
        }
        private Vector3 DefaultImageAdjustment => ClampImageAdjustment(imageAdjustment);

        /// <summary>
        /// Before the lens renderer exists this is the requested z; afterwards the renderer reports
        /// the scale it actually applied, which can differ.
        /// </summary>
        public float AppliedImageScale =>
            lensRenderer == null ? ImageAdjustment.z : lensRenderer.AppliedImageScale;

        public void SetImageAdjustment(float spacing, float vertical, float scale)
        {
            // Non-finite input is ignored completely, whereas ClampImageAdjustment would replace
            // it with 0 or 1.
            if (float.IsNaN(spacing) || float.IsInfinity(spacing) ||
                float.IsNaN(vertical) || float.IsInfinity(vertical) ||
                float.IsNaN(scale) || float.IsInfinity(scale))
            {
                return;
            }
            Vector3 next = ClampImageAdjustment(new Vector3(spacing, vertical, scale));
            // Comparing after clamping skips needless saves: spacing 0.5 and 0.3 both clamp to
            // 0.2. Unity's Vector3 == also treats nearly equal vectors as equal.
            if (next == ImageAdjustment)
            {
                return;
            }
            currentImageAdjustment = next;
            if (Application.isPlaying)
            {
                // In edit mode only the cache changes; nothing is written to preferences.
                PortableVRPreferences.SaveImageAdjustment(next);
            }
        }

        public void ResetImageAdjustment()
        {
            // Setting the cache to the default stops the next read from reloading the preference
            // that is cleared below.
            currentImageAdjustment = DefaultImageAdjustment;
            if (!Application.isPlaying)
            {
                return;
            }
            PortableVRPreferences.ClearImageAdjustment();
            // Passes true, as the focus-loss, pause and disable handlers do, unlike the per-frame
            // false call in LateUpdate.
            PortableVRPreferences.SavePendingChanges(true);
        }

        /// <summary>
        /// Non-finite components become the neutral 0, 0, 1 before clamping to x ±0.2, y ±0.3, z
        /// 0.4 to 1.2; for example (0.5, NaN, 0.1) becomes (0.2, 0, 0.4).
        /// </summary>
        private static Vector3 ClampImageAdjustment(Vector3 value)
        {
            if (float.IsNaN(value.x) || float.IsInfinity(value.x))
            {
                value.x = 0f;
            }
            if (float.IsNaN(value.y) || float.IsInfinity(value.y))
            {
                value.y = 0f;
            }
            if (float.IsNaN(value.z) || float.IsInfinity(value.z))
            {
                value.z = 1f;
            }
            return new Vector3(
                Mathf.Clamp(value.x, -0.2f, 0.2f),
                Mathf.Clamp(value.y, -0.3f, 0.3f),
                Mathf.Clamp(value.z, MinimumImageScale, MaximumImageScale));
        }

        public void Configure(Camera camera, Behaviour[] hiddenElements)
        {
            // The values saved in OnEnable belong to the current camera and element array, so
            // rebinding is allowed only while VR is off.
            if (initialized)
            {
                throw new System.InvalidOperationException("Disable VR before rebinding the source camera.");
            }
            sourceCamera = camera;
            hiddenScreenElements = hiddenElements ?? new Behaviour[0];
            CopyPostProcessing(leftEye);
            CopyPostProcessing(rightEye);
            // Eye cameras get URP camera data only when the active pipeline is URP.
            if (UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset)
            {
                ConfigureUrpEye(leftEye);
                ConfigureUrpEye(rightEye);
            }
        }

        /// <summary>
        /// Gives an eye camera URP settings taken from the source camera when it has any, otherwise
        /// fixed defaults, and then forces the settings each eye needs whichever path ran.
        /// </summary>
        private void ConfigureUrpEye(Camera eye)
        {
            UniversalAdditionalCameraData source = sourceCamera.GetComponent<UniversalAdditionalCameraData>();
            UniversalAdditionalCameraData data = eye.GetComponent<UniversalAdditionalCameraData>();
            if (data == null)
            {
                data = eye.gameObject.AddComponent<UniversalAdditionalCameraData>();
            }
            if (source != null)
            {
                // A JSON round trip copies the source's serialized fields onto the eye's existing
                // component.
                JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(source), data);
            }
            else
            {
                data.SetRenderer(-1);
                data.renderShadows = true;
                data.requiresDepthOption = data.requiresColorOption = CameraOverrideOption.UsePipelineSettings;
                // Layer mask 1 selects only the Default layer for volumes.
                data.volumeLayerMask = 1;
                data.antialiasing = AntialiasingMode.None;
                data.stopNaN = data.dithering = false;
            }
            // Each eye is rendered as a stand-alone base camera.
            data.renderType = CameraRenderType.Base;
            // A camera stack copied from the source would make each eye also render the source's
            // overlay cameras.
            data.cameraStack?.Clear();
            data.allowXRRendering = false;
            // Volumes are evaluated from the source's trigger, or the source camera's transform,
            // rather than from each eye's own position.
            data.volumeTrigger = source != null && source.volumeTrigger != null ? source.volumeTrigger : sourceCamera.transform;
            if (source == null)
            {
                data.renderPostProcessing = false;
            }
            // TAA is replaced by SMAA on the eye cameras.
            if (data.antialiasing == AntialiasingMode.TemporalAntiAliasing)
            {
                data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            }
        }

        private void CopyPostProcessing(Camera eye)
        {
        }

        private void OnEnable()
        {
            // Missing references disable the component before any state is captured, so the
            // following OnDisable has nothing to restore.
            if (sourceCamera == null || leftEye == null || rightEye == null || headPivot == null)
            {
                Debug.LogError("[PortableVR] Assign source camera, head pivot and both eyes.", this);
                enabled = false;
                return;
            }
            sourceEnabled = sourceCamera.enabled; savedEnabled = new bool[hiddenScreenElements.Length];
            for (int i = 0; i < hiddenScreenElements.Length; i++) if (hiddenScreenElements[i] != null) savedEnabled[i] = hiddenScreenElements[i].enabled;
            savedSleep = Screen.sleepTimeout; listenerEnabled = headListener && headListener.enabled; initialized = true;
            // Orientation and autorotate settings are captured and changed only on devices, never
            // in the editor.
            if (!Application.isEditor)
            {
                savedOrientation = Screen.orientation; savedLandscapeLeft = Screen.autorotateToLandscapeLeft;
                savedLandscapeRight = Screen.autorotateToLandscapeRight; savedPortrait = Screen.autorotateToPortrait;
                savedPortraitUpsideDown = Screen.autorotateToPortraitUpsideDown;
                RequestLandscape();
            }
            // ApplyOutput runs at once so the enabling frame already shows the lens view.
            headPivot.SetActive(true); if (headListener) headListener.enabled = true; Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep; ApplyOutput();
        }
        private void LateUpdate()
        {
            // Runs every frame, so a source camera or element that something else turns back on is
            // switched off again.
            ApplyOutput();
            PortableVRPreferences.SavePendingChanges(false);
        }
        private void RequestLandscape()
        {
            Screen.autorotateToLandscapeLeft = Screen.autorotateToLandscapeRight = true; Screen.autorotateToPortrait = Screen.autorotateToPortraitUpsideDown = false;
            // For example 1080x2400 portrait sets waiting and forces LandscapeLeft, while
            // 2400x1080 goes straight to AutoRotation with only the landscape directions allowed.
            waitingForLandscape = Screen.width <= Screen.height;
            Screen.orientation = waitingForLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.AutoRotation;
        }
        private void OnApplicationFocus(bool focused)
        {
            // Losing focus flushes preferences; regaining it re-issues the landscape request, but
            // only while VR is active on a device.
            if (!focused)
            {
                PortableVRPreferences.SavePendingChanges(true);
            }
            if (focused && initialized && !Application.isEditor)
            {
                RequestLandscape();
            }
        }
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                PortableVRPreferences.SavePendingChanges(true);
            }
        }
        private void ApplyOutput()
        {
            if (!initialized) return;
            // Once the screen is wider than tall in a landscape orientation, the lock is released
            // to AutoRotation so the device can flip between the two landscape directions, since
            // the autorotate flags still block portrait.
            if (waitingForLandscape && Screen.width > Screen.height && (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight))
            { waitingForLandscape = false; Screen.orientation = ScreenOrientation.AutoRotation; }
            sourceCamera.enabled = false;
            for (int i = 0; i < hiddenScreenElements.Length; i++) if (hiddenScreenElements[i] != null) hiddenScreenElements[i].enabled = false;
            try
            {
                if (lensRenderer == null)
                {
                    // The shader is chosen once, when the renderer is created, from the pipeline
                    // active at that moment.
                    Shader selected = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset ? urpDistortionShader : distortionShader;
                    lensRenderer = new PortableVRLensRenderer(transform, leftEye, rightEye, selected, urpSettings);
                }
                lensRenderer.UpdateOutput(sourceCamera, physicalScreenSizeMeters, ImageAdjustment);
            }
            catch (System.Exception exception)
            {
                // Disabling here runs OnDisable, which disposes the renderer and restores the
                // normal screen.
                Debug.LogError("[PortableVR] Optical rendering failed: " + exception.Message, this);
                enabled = false;
            }
        }
        public bool SetPhysicalScreenSizeMeters(float width, float height)
        {
            // Each bound is exclusive, and the negated comparisons also reject NaN; for example
            // 0.15 x 0.07 is accepted but zero is not, so this cannot return to the DPI fallback.
            if (!(width > 0.06f) || !(width < 0.30f) || !(height > 0.032f) || !(height < 0.20f)) return false;
            physicalScreenSizeMeters = new Vector2(width, height); return true;
        }
        private void OnDisable()
        {
            // Preferences are flushed even when OnEnable bailed out before initializing.
            PortableVRPreferences.SavePendingChanges(true);
            if (!initialized) return;
            if (lensRenderer != null) { lensRenderer.Dispose(); lensRenderer = null; }
            if (leftEye != null) leftEye.enabled = false;
            if (rightEye != null) rightEye.enabled = false;
            if (headPivot) headPivot.SetActive(false);
            if (sourceCamera) sourceCamera.enabled = sourceEnabled;
            for (int i = 0; i < hiddenScreenElements.Length; i++) if (hiddenScreenElements[i] != null) hiddenScreenElements[i].enabled = savedEnabled[i];
            if (headListener) headListener.enabled = listenerEnabled;
            Screen.sleepTimeout = savedSleep;
            if (!Application.isEditor)
            {
                Screen.autorotateToLandscapeLeft = savedLandscapeLeft; Screen.autorotateToLandscapeRight = savedLandscapeRight;
                Screen.autorotateToPortrait = savedPortrait; Screen.autorotateToPortraitUpsideDown = savedPortraitUpsideDown;
                // The orientation is restored after the autorotate flags it depends on.
                Screen.orientation = savedOrientation;
            }
            waitingForLandscape = false;
            initialized = false;
        }
    }
}
