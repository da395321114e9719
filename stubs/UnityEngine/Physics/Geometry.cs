// Stand-in for the Unity engine's collision geometry: world shapes (box, sphere, capsule) with closest-point, overlap and ray tests.
using System;

namespace UnityEngine
{
    /// <summary>A collider in world space: either a segment with a radius (sphere: a == b; capsule) or an oriented box.</summary>
    internal struct Shape
    {
        public bool box;
        public Vector3 a, b;      // segment shapes
        public float r;
        public Vector3 c, e;      // box: centre and half extents along its own axes
        public Quaternion q;      // box rotation
        public Bounds aabb;

        public static Shape Segment(Vector3 a, Vector3 b, float r)
        {
            var s = new Shape { a = a, b = b, r = r, q = Quaternion.identity };
            var min = Vector3.Min(a, b) - Vector3.one * r;
            var max = Vector3.Max(a, b) + Vector3.one * r;
            s.aabb = new Bounds((min + max) * 0.5f, max - min);
            return s;
        }

        public static Shape Box(Vector3 c, Quaternion q, Vector3 e)
        {
            var s = new Shape { box = true, c = c, q = q, e = e };
            Vector3 x = q * new Vector3(e.x, 0, 0), y = q * new Vector3(0, e.y, 0), z = q * new Vector3(0, 0, e.z);
            var ext = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x),
                Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y),
                Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
            s.aabb = new Bounds(c, ext * 2f);
            return s;
        }

        /// <summary>Points whose bounds, grown by the returned radius, cover the shape.</summary>
        public Vector3[] Points(out float radius)
        {
            radius = box ? 0f : r;
            if (!box) return new[] { a, b };
            var pts = new Vector3[8];
            for (int i = 0; i < 8; i++)
                pts[i] = c + q * new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
            return pts;
        }
    }

    internal static class Geometry
    {
        private static readonly Vector3[] Units = { Vector3.right, Vector3.up, Vector3.forward };

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        public static Vector3 ClosestOnBox(in Shape s, Vector3 p)
        {
            var l = Quaternion.Inverse(s.q) * (p - s.c);
            l = new Vector3(Mathf.Clamp(l.x, -s.e.x, s.e.x), Mathf.Clamp(l.y, -s.e.y, s.e.y), Mathf.Clamp(l.z, -s.e.z, s.e.z));
            return s.c + s.q * l;
        }

        /// <summary>The point of the solid shape nearest to p (p itself when inside).</summary>
        public static Vector3 Closest(in Shape s, Vector3 p)
        {
            if (s.box) return ClosestOnBox(s, p);
            var cp = ClosestOnSegment(s.a, s.b, p);
            var d = p - cp;
            float m = d.magnitude;
            return m <= s.r ? p : cp + d * (s.r / m);
        }

        public static float Distance(in Shape s, Vector3 p) => (p - Closest(s, p)).magnitude;

        /// <summary>Closest points between segments p1-q1 and p2-q2.</summary>
        public static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps) { s = t = 0; }
            else if (a <= eps) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > eps ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1) { t = 1; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        /// <summary>
        /// Contact between two shapes: separation distance (negative when they overlap), normal from A towards B,
        /// and a contact point. Box–box uses a separating-axis test (the separation it reports when apart is the
        /// largest gap along the 15 axes, a lower bound of the true distance); its contact point is midway between
        /// the nearest points of the two boxes. Box–capsule finds the nearest points by alternating projections
        /// and, when the segment enters the box, pushes out along the box face nearest the deepest of the segment's
        /// nearest point and its two ends.
        /// </summary>
        public static float Contact(in Shape A, in Shape B, out Vector3 normal, out Vector3 point)
        {
            if (!A.box && !B.box)
            {
                SegmentSegment(A.a, A.b, B.a, B.b, out var c1, out var c2);
                var v = c2 - c1;
                float d = v.magnitude;
                normal = d > 1e-6f ? v / d : Vector3.up;
                float sep = d - A.r - B.r;
                point = c1 + normal * (A.r + sep * 0.5f);
                return sep;
            }
            if (A.box && !B.box) return BoxSegment(A, B, out normal, out point);
            if (!A.box)
            {
                float sep = BoxSegment(B, A, out normal, out point);
                normal = -normal;
                return sep;
            }
            return BoxBox(A, B, out normal, out point);
        }

        private static float BoxSegment(in Shape box, in Shape seg, out Vector3 normal, out Vector3 point)
        {
            var x = ClosestOnSegment(seg.a, seg.b, box.c);
            for (int k = 0; k < 16; k++)
            {
                var nx = ClosestOnSegment(seg.a, seg.b, ClosestOnBox(box, x));
                bool done = (nx - x).sqrMagnitude < 1e-14f;
                x = nx;
                if (done) break;
            }
            var y = ClosestOnBox(box, x);
            var v = x - y;
            float d = v.magnitude;
            if (d > 1e-6f)
            {
                normal = v / d;
                point = y;
                return d - seg.r;
            }
            // The segment reaches into the box: push out through the face nearest its deepest candidate point.
            var inv = Quaternion.Inverse(box.q);
            float best = float.NegativeInfinity;
            Vector3 bestP = x, bestN = Vector3.up;
            foreach (var p in new[] { x, seg.a, seg.b })
            {
                var l = inv * (p - box.c);
                float depth = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    float pen = box.e[i] - Math.Abs(l[i]);
                    if (pen < depth) { depth = pen; axis = i; }
                }
                if (depth < -1e-5f || depth <= best) continue;
                best = depth;
                bestP = p;
                bestN = box.q * (Units[axis] * (l[axis] >= 0 ? 1f : -1f));
            }
            if (float.IsNegativeInfinity(best)) best = 0f;
            normal = bestN;
            point = bestP + bestN * best;
            return -(best + seg.r);
        }

        private static float BoxBox(in Shape A, in Shape B, out Vector3 normal, out Vector3 point)
        {
            var T = B.c - A.c;
            Span<Vector3> ax = stackalloc Vector3[6];
            for (int i = 0; i < 3; i++) { ax[i] = A.q * Units[i]; ax[3 + i] = B.q * Units[i]; }
            float minOverlap = float.PositiveInfinity, minScore = float.PositiveInfinity, maxGap = float.NegativeInfinity;
            Vector3 overlapAxis = Vector3.up, gapAxis = Vector3.up;
            for (int k = 0; k < 15; k++)
            {
                Vector3 L;
                bool edge = k >= 6;
                if (!edge) L = ax[k];
                else
                {
                    L = Vector3.Cross(ax[(k - 6) / 3], ax[3 + (k - 6) % 3]);
                    float m2 = L.sqrMagnitude;
                    if (m2 < 1e-6f) continue;
                    L /= Mathf.Sqrt(m2);
                }
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++)
                {
                    ra += A.e[i] * Math.Abs(Vector3.Dot(ax[i], L));
                    rb += B.e[i] * Math.Abs(Vector3.Dot(ax[3 + i], L));
                }
                float dist = Vector3.Dot(T, L);
                float overlap = ra + rb - Math.Abs(dist);
                var oriented = dist >= 0 ? L : -L;
                if (overlap < 0)
                {
                    if (-overlap > maxGap) { maxGap = -overlap; gapAxis = oriented; }
                }
                else if ((edge ? overlap * 1.05f + 1e-4f : overlap) < minScore)
                {
                    // Edge axes must beat the face axes by a margin, so resting boxes keep face normals.
                    minScore = edge ? overlap * 1.05f + 1e-4f : overlap;
                    minOverlap = overlap;
                    overlapAxis = oriented;
                }
            }
            // Nearest points, taken from the smaller box so a box resting on a large floor gets its own footprint.
            bool aSmall = A.e.x * A.e.y * A.e.z <= B.e.x * B.e.y * B.e.z;
            var pOther = aSmall ? ClosestOnBox(B, A.c) : ClosestOnBox(A, B.c);
            var pSelf = aSmall ? ClosestOnBox(A, pOther) : ClosestOnBox(B, pOther);
            point = (pOther + pSelf) * 0.5f;
            if (maxGap > float.NegativeInfinity)
            {
                normal = gapAxis;
                return maxGap;
            }
            normal = overlapAxis;
            return -minOverlap;
        }

        /// <summary>
        /// Ray from o along unit d against the shape grown by <paramref name="inflate"/>: entry distance and outward
        /// normal. A ray starting inside the (grown) shape does not hit it. Growing a box by a radius grows its
        /// extents, so a sphere cast against a box is slightly generous at its edges and corners.
        /// </summary>
        public static bool Ray(in Shape s, Vector3 o, Vector3 d, float inflate, out float t, out Vector3 n)
        {
            t = 0;
            n = Vector3.zero;
            if (s.box)
            {
                var inv = Quaternion.Inverse(s.q);
                Vector3 lo = inv * (o - s.c), ld = inv * d, e = s.e + Vector3.one * inflate;
                if (Math.Abs(lo.x) <= e.x && Math.Abs(lo.y) <= e.y && Math.Abs(lo.z) <= e.z) return false;
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                int axis = 0;
                float sign = 1;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-12f)
                    {
                        if (Math.Abs(lo[i]) > e[i]) return false;
                        continue;
                    }
                    float t1 = (-e[i] - lo[i]) / ld[i], t2 = (e[i] - lo[i]) / ld[i];
                    float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                    if (near > tMin) { tMin = near; axis = i; sign = ld[i] > 0 ? -1 : 1; }
                    if (far < tMax) tMax = far;
                    if (tMin > tMax) return false;
                }
                if (tMin < 0) return false;
                t = tMin;
                n = s.q * (Units[axis] * sign);
                return true;
            }
            float r = s.r + inflate;
            if ((o - ClosestOnSegment(s.a, s.b, o)).sqrMagnitude < r * r) return false;
            bool hit = false;
            t = float.PositiveInfinity;
            if (RaySphere(o, d, s.a, r, out var ts) && ts < t) { t = ts; n = (o + d * ts - s.a) / r; hit = true; }
            if (RaySphere(o, d, s.b, r, out ts) && ts < t) { t = ts; n = (o + d * ts - s.b) / r; hit = true; }
            var m = s.b - s.a;
            float len = m.magnitude;
            if (len > 1e-6f)
            {
                var u = m / len;
                var op = (o - s.a) - u * Vector3.Dot(o - s.a, u);
                var dp = d - u * Vector3.Dot(d, u);
                float A = Vector3.Dot(dp, dp), B = 2 * Vector3.Dot(op, dp), C = Vector3.Dot(op, op) - r * r;
                float disc = B * B - 4 * A * C;
                if (A > 1e-12f && disc >= 0)
                {
                    float tc = (-B - Mathf.Sqrt(disc)) / (2 * A);
                    float along = Vector3.Dot(o + d * tc - s.a, u);
                    if (tc >= 0 && along >= 0 && along <= len && tc < t)
                    {
                        t = tc;
                        n = (op + dp * tc) / r;
                        hit = true;
                    }
                }
            }
            return hit;
        }

        private static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0;
            var oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
            float disc = b * b - cc;
            if (disc < 0) return false;
            t = -b - Mathf.Sqrt(disc);
            return t >= 0;
        }
    }
}
