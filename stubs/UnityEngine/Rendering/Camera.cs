// Stand-in for the Unity engine's Camera: projection values and the screen/viewport/world conversions (nothing is drawn).
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public static Camera main => Object.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera current { get; internal set; }
        public static Camera[] allCameras => Object.FindAll(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray();
        public static int allCamerasCount => allCameras.Length;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                float w = Screen.width, h = Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
        private float? _aspect;
        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }
        public void ResetAspect() => _aspect = null;

        private Vector2 HalfExtents(float z)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfExtents(local.z);
            if (half.x == 0 || half.y == 0) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2 * half.x), 0.5f + local.y / (2 * half.y), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfExtents(position.z);
            var local = new Vector3((position.x - 0.5f) * 2 * half.x, (position.y - 0.5f) * 2 * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var dir = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
