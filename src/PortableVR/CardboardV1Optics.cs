/*
 * Models Cardboard V1 lens distortion with a radial polynomial and uses it to build one distortion
 * mesh per eye. CalculateEye turns the physical screen size into an Eye: field-of-view tangents
 * clamped per side, plus screen size and lens-center offset, both divided by the screen-to-lens
 * distance. TextureToScreen maps an eye-texture UV through those tangents and InverseDistort to a
 * normalized screen position. CreateMesh samples that mapping on a grid to place clip-space
 * vertices that keep the grid UVs, and Eye.Projection gives the matching frustum.
 */
using UnityEngine;

namespace PortableVR
{
    /// Cardboard V1 (k1/k2 polynomial) optics. Units are meters unless noted.
    public static class CardboardV1Optics
    {
        // Default-viewer "Device parameters": the phone's own panel plus a nominal V1
        // Cardboard viewer.
        public const float InterLensDistance = 0.06f;
        public const float ScreenToLensDistance = 0.042f;
        public const float EyeHeight = 0.032f;
        public const int MeshResolution = 40;
        private const float K1 = 0.441f;
        private const float K2 = 0.156f;

        /// <summary>
        /// Scales a tangent-space point by 1 + K1·r² + K2·r⁴; for example (0.5, 0) gives r² = 0.25
        /// and a factor of 1.12, so the result is (0.56, 0).
        /// </summary>
        public static Vector2 Distort(Vector2 point)
        {
            float squaredRadius = point.sqrMagnitude;
            return point * (1f + K1 * squaredRadius + K2 * squaredRadius * squaredRadius);
        }

        public static Vector2 InverseDistort(Vector2 point)
        {
            float targetRadius = point.magnitude;
            // The center maps to itself and would otherwise divide by zero below.
            if (targetRadius < 1e-7f) return Vector2.zero;
            float lower = 0f;
            float upper = targetRadius;
            // Bisection on the radius: with positive K1 and K2 the factor is at least 1 and grows
            // with radius, so the answer lies in [0, targetRadius], and 32 halvings shrink that
            // interval below float precision.
            for (int i = 0; i < 32; i++)
            {
                float candidate = (lower + upper) * 0.5f;
                if (Distort(new Vector2(candidate, 0f)).x < targetRadius) lower = candidate;
                else upper = candidate;
            }
            // Keeps the point's direction and rescales it to the found radius.
            return point * ((lower + upper) * 0.5f / targetRadius);
        }

        public struct Eye
        {
            /// <summary>
            /// Positive tangents of the left, right, bottom and top half-angles; Projection negates
            /// left and bottom.
            /// </summary>
            public Vector4 tangents;
            public Vector2 screenSize;
            public Vector2 screenEyeOffset;

            public Matrix4x4 Projection(float near, float far) => Matrix4x4.Frustum(
                -tangents.x * near, tangents.y * near, -tangents.z * near, tangents.w * near, near, far);
        }

        public static Eye CalculateEye(Vector2 screenMeters, bool rightEye)
        {
            float distance = ScreenToLensDistance;
            // Each side is clamped to 40°, a tangent of about 0.839.
            float outerLimit = Mathf.Tan(40f * Mathf.Deg2Rad);
            float outer = Mathf.Min(outerLimit, Distort(new Vector2((screenMeters.x - InterLensDistance) * 0.5f / distance, 0f)).x);
            // Half the lens spacing is 0.03 / 0.042 ≈ 0.714, which distorts to about 0.904 and so
            // is clamped to 0.839.
            float inner = Mathf.Min(outerLimit, Distort(new Vector2((InterLensDistance * 0.5f) / distance, 0f)).x);
            float bottom = Mathf.Min(outerLimit, Distort(new Vector2(0f, EyeHeight / distance)).y);
            float top = Mathf.Min(outerLimit, Distort(new Vector2(0f, (screenMeters.y - EyeHeight) / distance)).y);
            return new Eye
            {
                tangents = new Vector4(rightEye ? inner : outer, rightEye ? outer : inner, bottom, top),
                screenSize = screenMeters / distance,
                screenEyeOffset = new Vector2((screenMeters.x + (rightEye ? InterLensDistance : -InterLensDistance)) * 0.5f, EyeHeight) / distance,
            };
        }

        public static Vector2 TextureToScreen(Eye eye, Vector2 uv)
        {
            // Maps uv 0..1 linearly onto the distorted tangent range from -left to +right and from
            // -bottom to +top.
            Vector2 distortedTangent = new Vector2(
                uv.x * (eye.tangents.x + eye.tangents.y) - eye.tangents.x,
                uv.y * (eye.tangents.z + eye.tangents.w) - eye.tangents.z);
            // Shifting by the lens offset moves the origin to the screen corner, and dividing by
            // screenSize normalizes it to 0..1.
            Vector2 undistorted = InverseDistort(distortedTangent) + eye.screenEyeOffset;
            return new Vector2(undistorted.x / eye.screenSize.x, undistorted.y / eye.screenSize.y);
        }

        // `normalizedSafeArea` restricts the mesh to the actually visible part of the
        // display so the notch region stays black instead of being warped over.
        public static Mesh CreateMesh(Eye eye, Rect normalizedSafeArea, string name)
        {
            int n = MeshResolution;
            Vector3[] vertices = new Vector3[n * n];
            Vector2[] uvs = new Vector2[n * n];
            int[] triangles = new int[(n - 1) * (n - 1) * 6];
            int t = 0;
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    int index = y * n + x;
                    uvs[index] = new Vector2((float)x / (n - 1), (float)y / (n - 1));
                    Vector2 face = TextureToScreen(eye, uvs[index]);
                    // Places the normalized position inside the safe-area rectangle, then maps
                    // 0..1 to the -1..1 clip range.
                    vertices[index] = new Vector3(
                        (normalizedSafeArea.x + face.x * normalizedSafeArea.width) * 2f - 1f,
                        (normalizedSafeArea.y + face.y * normalizedSafeArea.height) * 2f - 1f,
                        0f);
                    // The last row and column start no quad.
                    if (x == n - 1 || y == n - 1) continue;
                    // Alternates each row's diagonal direction.
                    if ((y & 1) == 0)
                    {
                        triangles[t++] = index;
                        triangles[t++] = index + n;
                        triangles[t++] = index + 1;
                        triangles[t++] = index + 1;
                        triangles[t++] = index + n;
                        triangles[t++] = index + n + 1;
                    }
                    else
                    {
                        triangles[t++] = index;
                        triangles[t++] = index + n;
                        triangles[t++] = index + n + 1;
                        triangles[t++] = index;
                        triangles[t++] = index + n + 1;
                        triangles[t++] = index + 1;
                    }
                }
            }
            Mesh mesh = new Mesh
            {
                name = name,
                hideFlags = HideFlags.DontSave,
                vertices = vertices,
                uv = uvs,
                triangles = triangles,
            };
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
