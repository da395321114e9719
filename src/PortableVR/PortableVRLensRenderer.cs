using System;
using UnityEngine;

namespace PortableVR
{
    /// <summary>
    /// Draws the stereo image through the viewer's lenses. Each eye camera renders into its own
    /// texture with the lens projection; an output camera, seeing only OutputLayer, shows the two
    /// textures on the distortion meshes, laid out in the screen's safe area. The distortion
    /// shader places the meshes' clip-space vertices at p * scale + offset from _EyeTransform.
    /// </summary>
    public sealed class PortableVRLensRenderer : IDisposable
    {
        private const int OutputLayer = 31;
        private const string EyeTransformProperty = "_EyeTransform";
        private readonly Transform root;
        private readonly Camera[] eyes;
        private readonly PortableVRUrpSettings settings;
        private readonly GameObject output;
        private readonly MeshFilter[] lenses = new MeshFilter[2];
        private readonly Material[] materials = new Material[2];
        private readonly CardboardV1Optics.Eye[] optics = new CardboardV1Optics.Eye[2];
        private readonly RenderTexture[] textures = new RenderTexture[2];
        private Vector2Int builtScreen;
        private Rect builtSafeArea;
        private Vector2 builtMeters;

        public float AppliedImageScale { get; private set; } = 1f;

        /// <summary>
        /// The root follows the source camera; the eyes sit below it under the head pivot. A
        /// missing shader throws, since nothing could be shown.
        /// </summary>
        public PortableVRLensRenderer(Transform root, Camera leftEye, Camera rightEye, Shader distortionShader, PortableVRUrpSettings settings)
        {
            if (distortionShader == null) throw new ArgumentNullException(nameof(distortionShader), "No distortion shader for the active render pipeline.");
            this.root = root;
            eyes = new[] { leftEye, rightEye };
            this.settings = settings ?? new PortableVRUrpSettings();
            output = new GameObject("PortableVR Output") { hideFlags = HideFlags.DontSave, layer = OutputLayer };
            output.transform.SetParent(root, false);
            Camera camera = output.AddComponent<Camera>();
            camera.clearFlags = CameraClearFlags.SolidColor; camera.backgroundColor = Color.black;
            camera.cullingMask = 1 << OutputLayer; camera.orthographic = true; camera.depth = 100f;
            for (int index = 0; index < 2; index++)
            {
                GameObject lens = new GameObject(index == 0 ? "Left Lens" : "Right Lens") { hideFlags = HideFlags.DontSave, layer = OutputLayer };
                lens.transform.SetParent(output.transform, false);
                lenses[index] = lens.AddComponent<MeshFilter>();
                materials[index] = new Material(distortionShader) { hideFlags = HideFlags.DontSave };
                lens.AddComponent<MeshRenderer>().sharedMaterial = materials[index];
            }
        }

        /// <summary>
        /// Zero screenMeters use the panel's DPI. The meshes and eye textures are rebuilt only when
        /// the screen, its safe area or its size in metres change; the layout follows the
        /// adjustment (x spacing, y height, z scale) every frame.
        /// </summary>
        public void UpdateOutput(Camera source, Vector2 screenMeters, Vector3 adjustment)
        {
            // A source camera inside the rig already moves with it.
            if (!source.transform.IsChildOf(root)) root.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            Vector2Int screen = new Vector2Int(Mathf.Max(1, Screen.width), Mathf.Max(1, Screen.height));
            // An empty safe area falls back to the full screen.
            Rect area = Screen.safeArea; if (area.width <= 0 || area.height <= 0) area = new Rect(0, 0, screen.x, screen.y);
            Rect safe = new Rect(area.x / screen.x, area.y / screen.y, area.width / screen.x, area.height / screen.y);
            if (screenMeters == Vector2.zero) screenMeters = PanelMeters(screen);
            if (screen != builtScreen || safe != builtSafeArea || screenMeters != builtMeters || lenses[0].sharedMesh == null) Build(screen, safe, screenMeters);

            Vector4 left, right; float scale;
            PortableVRImageLayout.Calculate(lenses[0].sharedMesh.bounds, lenses[1].sharedMesh.bounds, safe, adjustment, out left, out right, out scale);
            materials[0].SetVector(EyeTransformProperty, left);
            materials[1].SetVector(EyeTransformProperty, right);
            AppliedImageScale = scale;
            for (int index = 0; index < 2; index++) UpdateEye(source, index);
        }

        private static Vector2 PanelMeters(Vector2Int screen)
        {
            if (!(Screen.dpi > 0f)) throw new InvalidOperationException("The screen's DPI is unknown; set its physical size.");
            return new Vector2(screen.x, screen.y) / Screen.dpi * 0.0254f;
        }

        private void Build(Vector2Int screen, Rect safe, Vector2 meters)
        {
            for (int index = 0; index < 2; index++)
            {
                optics[index] = CardboardV1Optics.CalculateEye(meters, index == 1);
                if (lenses[index].sharedMesh != null) UnityEngine.Object.Destroy(lenses[index].sharedMesh);
                lenses[index].sharedMesh = CardboardV1Optics.CreateMesh(optics[index], safe, index == 0 ? "PortableVR Left Lens" : "PortableVR Right Lens");
                if (textures[index] != null) textures[index].Release();
                // Each eye covers about half of the panel.
                textures[index] = new RenderTexture(Mathf.Max(1, Mathf.RoundToInt(screen.x * 0.5f * settings.renderScale)), Mathf.Max(1, Mathf.RoundToInt(screen.y * settings.renderScale)), 24)
                {
                    antiAliasing = Mathf.Max(1, settings.msaaSamples), hideFlags = HideFlags.DontSave,
                };
                materials[index].mainTexture = textures[index];
            }
            builtScreen = screen; builtSafeArea = safe; builtMeters = meters;
        }

        /// <summary>
        /// The eye sees what the source sees, from half the lens distance beside the head pivot,
        /// through the lens's field of view.
        /// </summary>
        private void UpdateEye(Camera source, int index)
        {
            Camera eye = eyes[index];
            eye.transform.localPosition = new Vector3((index == 0 ? -0.5f : 0.5f) * CardboardV1Optics.InterLensDistance, 0f, 0f);
            eye.transform.localRotation = Quaternion.identity;
            eye.clearFlags = source.clearFlags; eye.backgroundColor = source.backgroundColor;
            eye.cullingMask = source.cullingMask & ~(1 << OutputLayer);
            eye.nearClipPlane = source.nearClipPlane; eye.farClipPlane = source.farClipPlane; eye.depth = source.depth;
            eye.projectionMatrix = optics[index].Projection(source.nearClipPlane, source.farClipPlane);
            eye.allowMSAA = settings.msaaSamples > 1;
            eye.targetTexture = textures[index];
            eye.enabled = true;
        }

        /// <summary>The eyes keep their cameras but lose the lens projection and textures.</summary>
        public void Dispose()
        {
            foreach (Camera eye in eyes)
            {
                if (eye == null) continue;
                eye.targetTexture = null;
                eye.ResetProjectionMatrix();
            }
            for (int index = 0; index < 2; index++)
            {
                if (lenses[index] != null && lenses[index].sharedMesh != null) UnityEngine.Object.Destroy(lenses[index].sharedMesh);
                if (textures[index] != null) { textures[index].Release(); UnityEngine.Object.Destroy(textures[index]); }
                if (materials[index] != null) UnityEngine.Object.Destroy(materials[index]);
            }
            if (output != null) UnityEngine.Object.Destroy(output);
        }
    }
}
