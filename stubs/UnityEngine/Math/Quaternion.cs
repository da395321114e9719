// Stand-in for the Unity engine's Quaternion (rotations; Euler order Z, then X, then Y, in degrees).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public const float kEpsilon = 0.000001f;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    case 3: return w;
                    default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
                }
            }
        }

        public void Set(float newX, float newY, float newZ, float newW) { x = newX; y = newY; z = newZ; w = newW; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // ---- products ----

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        // Rotates the point by the (unit) rotation.
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float qx = rotation.x, qy = rotation.y, qz = rotation.z, qw = rotation.w;
            // t = 2 * cross(q.xyz, v)
            float tx = 2f * (qy * point.z - qz * point.y);
            float ty = 2f * (qz * point.x - qx * point.z);
            float tz = 2f * (qx * point.y - qy * point.x);
            // v' = v + w * t + cross(q.xyz, t)
            return new Vector3(
                point.x + qw * tx + (qy * tz - qz * ty),
                point.y + qw * ty + (qz * tx - qx * tz),
                point.z + qw * tz + (qx * ty - qy * tx));
        }

        // Unity's equality: the rotations are (nearly) the same quaternion, dot > 1 - kEpsilon.
        public static bool operator ==(Quaternion lhs, Quaternion rhs) { return IsEqualUsingDot(Dot(lhs, rhs)); }
        public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

        private static bool IsEqualUsingDot(float dot) { return dot > 1.0f - kEpsilon; }

        public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        // ---- construction ----

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double len = Math.Sqrt((double)axis.x * axis.x + (double)axis.y * axis.y + (double)axis.z * axis.z);
            if (len < 1e-12) return identity;
            double half = angle * (Math.PI / 180.0) * 0.5;
            double s = Math.Sin(half) / len;
            return new Quaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)Math.Cos(half));
        }

        // Degrees; rotation about Z first, then X, then Y (q = qY * qX * qZ).
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * (Math.PI / 180.0) * 0.5, hy = y * (Math.PI / 180.0) * 0.5, hz = z * (Math.PI / 180.0) * 0.5;
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            // qYX = qY * qX
            double ax = cy * sx, ay = sy * cx, az = -sy * sx, aw = cy * cx;
            // q = qYX * qZ, with qZ = (0, 0, sz, cz)
            double rx = ax * cz + ay * sz;
            double ry = ay * cz - ax * sz;
            double rz = aw * sz + az * cz;
            double rw = aw * cz - az * sz;
            return new Quaternion((float)rx, (float)ry, (float)rz, (float)rw);
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        // Euler angles in degrees, each in [0, 360), such that Euler(eulerAngles) gives this rotation.
        public Vector3 eulerAngles
        {
            get
            {
                double qx = x, qy = y, qz = z, qw = w;
                double n = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
                if (n < 1e-12) return Vector3.zero;
                qx /= n; qy /= n; qz /= n; qw /= n;
                double m00 = 1 - 2 * (qy * qy + qz * qz);
                double m02 = 2 * (qx * qz + qw * qy);
                double m10 = 2 * (qx * qy + qw * qz);
                double m11 = 1 - 2 * (qx * qx + qz * qz);
                double m12 = 2 * (qy * qz - qw * qx);
                double m20 = 2 * (qx * qz - qw * qy);
                double m22 = 1 - 2 * (qx * qx + qy * qy);

                double sinX = -m12;
                if (sinX > 1) sinX = 1; else if (sinX < -1) sinX = -1;
                double ex = Math.Asin(sinX), ey, ez;
                if (Math.Abs(sinX) < 0.9999999)
                {
                    ey = Math.Atan2(m02, m22);
                    ez = Math.Atan2(m10, m11);
                }
                else
                {
                    // Gimbal lock: Y and Z turn about the same axis, so put it all in Y.
                    ey = Math.Atan2(-m20, m00);
                    ez = 0;
                }
                const double toDeg = 180.0 / Math.PI;
                return new Vector3(Wrap360(ex * toDeg), Wrap360(ey * toDeg), Wrap360(ez * toDeg));
            }
            set { this = Euler(value); }
        }

        private static float Wrap360(double degrees)
        {
            double r = degrees % 360.0;
            if (r < 0) r += 360.0;
            float f = (float)r;
            if (f >= 360f) f = 0f;
            return f;
        }

        // Rotation whose local Z points along 'forward' and local Y as close as possible to 'upwards'.
        public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            double fx = forward.x, fy = forward.y, fz = forward.z;
            double fl = Math.Sqrt(fx * fx + fy * fy + fz * fz);
            // A zero 'forward' returns identity here with no message, whereas Unity also logs that
            // the viewing vector is zero.
            if (fl < 1e-12) return identity;
            fx /= fl; fy /= fl; fz /= fl;
            // right = cross(up, forward)
            double rx = upwards.y * fz - upwards.z * fy;
            double ry = upwards.z * fx - upwards.x * fz;
            double rz = upwards.x * fy - upwards.y * fx;
            double rl = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            if (rl < 1e-9)
            {
                // 'upwards' is parallel to 'forward': take the shortest turn from +Z.
                return FromToRotation(Vector3.forward, new Vector3((float)fx, (float)fy, (float)fz));
            }
            rx /= rl; ry /= rl; rz /= rl;
            // up = cross(forward, right)
            double ux = fy * rz - fz * ry;
            double uy = fz * rx - fx * rz;
            double uz = fx * ry - fy * rx;
            return FromBasis(rx, ry, rz, ux, uy, uz, fx, fy, fz);
        }

        // Quaternion of the rotation matrix whose columns are the given right, up and forward axes.
        internal static Quaternion FromBasis(double m00, double m10, double m20, double m01, double m11, double m21, double m02, double m12, double m22)
        {
            double qx, qy, qz, qw;
            double trace = m00 + m11 + m22;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                qw = 0.25 * s;
                qx = (m21 - m12) / s;
                qy = (m02 - m20) / s;
                qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
                qw = (m21 - m12) / s;
                qx = 0.25 * s;
                qy = (m01 + m10) / s;
                qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
                qw = (m02 - m20) / s;
                qx = (m01 + m10) / s;
                qy = 0.25 * s;
                qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
                qw = (m10 - m01) / s;
                qx = (m02 + m20) / s;
                qy = (m12 + m21) / s;
                qz = 0.25 * s;
            }
            double n = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
            return new Quaternion((float)(qx / n), (float)(qy / n), (float)(qz / n), (float)(qw / n));
        }

        public void SetLookRotation(Vector3 view) { this = LookRotation(view, Vector3.up); }
        public void SetLookRotation(Vector3 view, Vector3 up) { this = LookRotation(view, up); }

        // Shortest rotation that turns direction 'fromDirection' into 'toDirection'.
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            double ax = fromDirection.x, ay = fromDirection.y, az = fromDirection.z;
            double bx = toDirection.x, by = toDirection.y, bz = toDirection.z;
            double al = Math.Sqrt(ax * ax + ay * ay + az * az), bl = Math.Sqrt(bx * bx + by * by + bz * bz);
            if (al < 1e-12 || bl < 1e-12) return identity;
            ax /= al; ay /= al; az /= al; bx /= bl; by /= bl; bz /= bl;
            double d = ax * bx + ay * by + az * bz;
            if (d > 1.0 - 1e-12) return identity;
            if (d < -1.0 + 1e-9)
            {
                // Opposite: half turn about any axis perpendicular to 'from'.
                double px = 0, py = -az, pz = ay; // cross(right, from)
                if (py * py + pz * pz < 1e-6) { px = az; py = 0; pz = -ax; } // cross(up, from)
                double pl = Math.Sqrt(px * px + py * py + pz * pz);
                return new Quaternion((float)(px / pl), (float)(py / pl), (float)(pz / pl), 0f);
            }
            double cx = ay * bz - az * by, cy = az * bx - ax * bz, cz = ax * by - ay * bx;
            double qw = 1.0 + d;
            double n = Math.Sqrt(cx * cx + cy * cy + cz * cz + qw * qw);
            return new Quaternion((float)(cx / n), (float)(cy / n), (float)(cz / n), (float)(qw / n));
        }

        public void SetFromToRotation(Vector3 fromDirection, Vector3 toDirection) { this = FromToRotation(fromDirection, toDirection); }

        public void ToAngleAxis(out float angle, out Vector3 axis)
        {
            Quaternion q = Normalize(this);
            double qw = Math.Max(-1.0, Math.Min(1.0, q.w));
            angle = (float)(2.0 * Math.Acos(qw) * (180.0 / Math.PI));
            double s = Math.Sqrt(1.0 - qw * qw);
            if (s < 1e-6) axis = new Vector3(1f, 0f, 0f);
            else axis = new Vector3((float)(q.x / s), (float)(q.y / s), (float)(q.z / s));
        }

        // ---- inverse / normalisation ----

        public static Quaternion Inverse(Quaternion rotation)
        {
            float n = Dot(rotation, rotation);
            if (n < Mathf.Epsilon) return identity;
            if (Math.Abs(n - 1f) < 1e-5f) return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
            return new Quaternion(-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon) return identity;
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        public void Normalize() { this = Normalize(this); }

        public Quaternion normalized { get { return Normalize(this); } }

        // Angle in degrees between two rotations.
        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Dot(a, b)), 1.0f);
            return IsEqualUsingDot(dot) ? 0.0f : (float)(Math.Acos(dot) * 2.0 * (180.0 / Math.PI));
        }

        // ---- interpolation ----

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float sign = Dot(a, b) < 0f ? -1f : 1f;
            float s = 1f - t, u = t * sign;
            return Normalize(new Quaternion(a.x * s + b.x * u, a.y * s + b.y * u, a.z * s + b.z * u, a.w * s + b.w * u));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            Quaternion na = Normalize(a), nb = Normalize(b);
            double d = Dot(na, nb);
            if (d < 0)
            {
                // Take the short way round.
                nb = new Quaternion(-nb.x, -nb.y, -nb.z, -nb.w);
                d = -d;
            }
            double wa, wb;
            if (d > 0.9995)
            {
                wa = 1.0 - t;
                wb = t;
            }
            else
            {
                double theta = Math.Acos(Math.Min(1.0, d));
                double sinTheta = Math.Sin(theta);
                wa = Math.Sin((1.0 - t) * theta) / sinTheta;
                wb = Math.Sin(t * theta) / sinTheta;
            }
            return Normalize(new Quaternion(
                (float)(na.x * wa + nb.x * wb),
                (float)(na.y * wa + nb.y * wb),
                (float)(na.z * wa + nb.z * wb),
                (float)(na.w * wa + nb.w * wb)));
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0f) return to;
            return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
        }

        // ---- object members ----

        public override bool Equals(object other) { return other is Quaternion q && Equals(q); }
        public bool Equals(Quaternion other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }

        public override string ToString() { return ToString(null, null); }
        public string ToString(string format) { return ToString(format, null); }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format("({0}, {1}, {2}, {3})", x.ToString(format, formatProvider), y.ToString(format, formatProvider), z.ToString(format, formatProvider), w.ToString(format, formatProvider));
        }
    }
}
