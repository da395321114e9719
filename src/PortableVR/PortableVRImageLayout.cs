/*
 * Places the two eye images inside the safe area, working in -1 to 1 coordinates. Each eye centre
 * is moved apart by x and shifted by y in fractions of the safe size, then one shared scale is
 * taken as the smaller of the requested z and the largest scale that still fits. Each output maps
 * a point p to p·scale + (offset x, offset y).
 */
using UnityEngine;

namespace PortableVR
{
    public static class PortableVRImageLayout
    {
        public static void Calculate(Bounds left, Bounds right, Rect safe, Vector3 adjustment,
            out Vector4 leftTransform, out Vector4 rightTransform, out float appliedScale)
        {
            // Converts the 0 to 1 safe rect to -1 to 1; a full rect gives a content width of 2, so
            // x = 0.1 moves each centre outward by 0.1.
            Vector2 min = safe.min * 2f - Vector2.one;
            Vector2 max = safe.max * 2f - Vector2.one;
            Vector2 contentSize = max - min;
            Vector2 leftCenter = left.center, rightCenter = right.center;
            leftCenter.x -= adjustment.x * contentSize.x * 0.5f;
            rightCenter.x += adjustment.x * contentSize.x * 0.5f;
            leftCenter.y += adjustment.y * contentSize.y;
            rightCenter.y += adjustment.y * contentSize.y;

            float scale = Mathf.Min(Fit(left.extents, leftCenter, min, max), Fit(right.extents, rightCenter, min, max));
            // Also keeps the two scaled half-widths from overlapping between the moved centres.
            scale = Mathf.Min(scale, (rightCenter.x - leftCenter.x) /
                Mathf.Max(0.0001f, left.extents.x + right.extents.x));
            // This only lets a cramped panel shrink the optical view so it
            // cannot sit outside the safe UV area.
            appliedScale = Mathf.Max(0f, Mathf.Min(adjustment.z, scale));
            leftTransform = Transform(left.center, leftCenter, appliedScale);
            rightTransform = Transform(right.center, rightCenter, appliedScale);
        }

        private static float Fit(Vector3 extents, Vector2 center, Vector2 min, Vector2 max)
        {
            // The largest scale whose extents still fit between the centre and the nearer safe
            // edge on each axis.
            float width = Mathf.Min(center.x - min.x, max.x - center.x) / Mathf.Max(0.0001f, extents.x);
            float height = Mathf.Min(center.y - min.y, max.y - center.y) / Mathf.Max(0.0001f, extents.y);
            return Mathf.Min(width, height);
        }

        private static Vector4 Transform(Vector3 original, Vector2 center, float scale)
        {
            // Chosen so the unshifted centre lands exactly on the moved centre.
            return new Vector4(scale, center.x - original.x * scale, center.y - original.y * scale, 0f);
        }
    }
}
