// Stand-in for the Unity engine's Camera: projection values and the screen/viewport/world conversions (nothing is drawn).
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { SolidColor }

    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Object.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;

        private Matrix4x4? customProjection;

        /// <summary>A matrix set by the game, else the perspective of the field of view, clip planes and pixel aspect.</summary>
        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? Matrix4x4.Perspective(fieldOfView, PixelSize.y > 0 ? PixelSize.x / PixelSize.y : 1f, nearClipPlane, farClipPlane);
            set => customProjection = value;
        }

        public void ResetProjectionMatrix() => customProjection = null;

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }

        /// <summary>The pixels the camera draws to: its target texture's, else the screen's.</summary>
        private Vector2 PixelSize => targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);

        /// <summary>Half the view's width and height at distance z (the same at every distance when orthographic).</summary>
        private Vector2 HalfExtents(float z)
        {
            var pixels = PixelSize;
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * (pixels.y > 0 ? pixels.x / pixels.y : 1f), h);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfExtents(local.z);
            var pixels = PixelSize;
            if (half.x == 0 || half.y == 0) return new Vector3(pixels.x / 2, pixels.y / 2, local.z);
            return new Vector3((0.5f + local.x / (2 * half.x)) * pixels.x, (0.5f + local.y / (2 * half.y)) * pixels.y, local.z);
        }

        /// <summary>The ray from the near plane through the viewport point (0..1 across the view).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var half = HalfExtents(nearClipPlane);
            var origin = transform.position + transform.rotation * new Vector3((position.x - 0.5f) * 2 * half.x, (position.y - 0.5f) * 2 * half.y, nearClipPlane);
            var dir = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var pixels = PixelSize;
            return ViewportPointToRay(new Vector3(position.x / pixels.x, position.y / pixels.y, position.z));
        }
    }
}
