// Stand-in for the Unity engine's Matrix4x4 (column-major 4x4 float matrix, column vectors).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        // Field order is column by column, as in Unity: mRC is row R, column C.
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
            m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
            m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
            m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
        }

        public float this[int row, int column]
        {
            get { return this[row + column * 4]; }
            set { this[row + column * 4] = value; }
        }

        // Index runs down the columns: 0..3 is column 0.
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero { get { return new Matrix4x4(); } }

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f; m.m11 = 1f; m.m22 = 1f; m.m33 = 1f;
                return m;
            }
        }

        public bool isIdentity { get { return this == identity; } }

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m10, m20, m30);
                case 1: return new Vector4(m01, m11, m21, m31);
                case 2: return new Vector4(m02, m12, m22, m32);
                case 3: return new Vector4(m03, m13, m23, m33);
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }

        public Vector4 GetRow(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m01, m02, m03);
                case 1: return new Vector4(m10, m11, m12, m13);
                case 2: return new Vector4(m20, m21, m22, m23);
                case 3: return new Vector4(m30, m31, m32, m33);
                default: throw new IndexOutOfRangeException("Invalid row index!");
            }
        }

        public void SetColumn(int index, Vector4 column)
        {
            this[0, index] = column.x; this[1, index] = column.y; this[2, index] = column.z; this[3, index] = column.w;
        }

        public void SetRow(int index, Vector4 row)
        {
            this[index, 0] = row.x; this[index, 1] = row.y; this[index, 2] = row.z; this[index, 3] = row.w;
        }

        public Vector3 GetPosition() { return new Vector3(m03, m13, m23); }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 r = new Matrix4x4();
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    r[row, col] = lhs[row, 0] * rhs[0, col] + lhs[row, 1] * rhs[1, col] + lhs[row, 2] * rhs[2, col] + lhs[row, 3] * rhs[3, col];
                }
            }
            return r;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
        {
            return new Vector4(
                lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w,
                lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w,
                lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w,
                lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w);
        }

        // Full projective transform of a point, with the divide by w.
        public Vector3 MultiplyPoint(Vector3 point)
        {
            float rx = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            float ry = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            float rz = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            float rw = m30 * point.x + m31 * point.y + m32 * point.z + m33;
            rw = 1f / rw;
            return new Vector3(rx * rw, ry * rw, rz * rw);
        }

        // Affine transform of a point (the bottom row is ignored).
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        // Transforms a direction (no translation).
        public Vector3 MultiplyVector(Vector3 vector)
        {
            return new Vector3(
                m00 * vector.x + m01 * vector.y + m02 * vector.z,
                m10 * vector.x + m11 * vector.y + m12 * vector.z,
                m20 * vector.x + m21 * vector.y + m22 * vector.z);
        }

        public Matrix4x4 transpose { get { return Transpose(this); } }

        public static Matrix4x4 Transpose(Matrix4x4 m)
        {
            Matrix4x4 r = new Matrix4x4();
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    r[row, col] = m[col, row];
            return r;
        }

        public float determinant { get { return Determinant(this); } }

        public static float Determinant(Matrix4x4 m)
        {
            double[] a = m.ToDoubles();
            double[] inv = new double[16];
            return (float)Cofactors(a, inv);
        }

        public Matrix4x4 inverse { get { return Inverse(this); } }

        // Returns zero when the matrix is singular.
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            double[] a = m.ToDoubles();
            double[] inv = new double[16];
            double det = Cofactors(a, inv);
            if (det == 0.0 || double.IsNaN(det)) return zero;
            double invDet = 1.0 / det;
            Matrix4x4 r = new Matrix4x4();
            for (int i = 0; i < 16; i++) r[i] = (float)(inv[i] * invDet);
            return r;
        }

        // Row-major copy: a[row * 4 + col].
        private double[] ToDoubles()
        {
            double[] a = new double[16];
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    a[row * 4 + col] = this[row, col];
            return a;
        }

        // Fills 'adj' (column-major, matching the Matrix4x4 index) with the adjugate and returns the determinant.
        private static double Cofactors(double[] a, double[] adj)
        {
            // 2x2 sub-determinants of the top two rows and the bottom two rows.
            double s0 = a[0] * a[5] - a[4] * a[1];
            double s1 = a[0] * a[6] - a[4] * a[2];
            double s2 = a[0] * a[7] - a[4] * a[3];
            double s3 = a[1] * a[6] - a[5] * a[2];
            double s4 = a[1] * a[7] - a[5] * a[3];
            double s5 = a[2] * a[7] - a[6] * a[3];

            double c5 = a[10] * a[15] - a[14] * a[11];
            double c4 = a[9] * a[15] - a[13] * a[11];
            double c3 = a[9] * a[14] - a[13] * a[10];
            double c2 = a[8] * a[15] - a[12] * a[11];
            double c1 = a[8] * a[14] - a[12] * a[10];
            double c0 = a[8] * a[13] - a[12] * a[9];

            double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;

            // Inverse * det, row-major b[row * 4 + col].
            double[] b = new double[16];
            b[0] = a[5] * c5 - a[6] * c4 + a[7] * c3;
            b[1] = -a[1] * c5 + a[2] * c4 - a[3] * c3;
            b[2] = a[13] * s5 - a[14] * s4 + a[15] * s3;
            b[3] = -a[9] * s5 + a[10] * s4 - a[11] * s3;

            b[4] = -a[4] * c5 + a[6] * c2 - a[7] * c1;
            b[5] = a[0] * c5 - a[2] * c2 + a[3] * c1;
            b[6] = -a[12] * s5 + a[14] * s2 - a[15] * s1;
            b[7] = a[8] * s5 - a[10] * s2 + a[11] * s1;

            b[8] = a[4] * c4 - a[5] * c2 + a[7] * c0;
            b[9] = -a[0] * c4 + a[1] * c2 - a[3] * c0;
            b[10] = a[12] * s4 - a[13] * s2 + a[15] * s0;
            b[11] = -a[8] * s4 + a[9] * s2 - a[11] * s0;

            b[12] = -a[4] * c3 + a[5] * c1 - a[6] * c0;
            b[13] = a[0] * c3 - a[1] * c1 + a[2] * c0;
            b[14] = -a[12] * s3 + a[13] * s1 - a[14] * s0;
            b[15] = a[8] * s3 - a[9] * s1 + a[10] * s0;

            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    adj[row + col * 4] = b[row * 4 + col];
            return det;
        }

        // ---- decomposition ----

        public Quaternion rotation
        {
            get
            {
                Vector3 c0 = new Vector3(m00, m10, m20), c1 = new Vector3(m01, m11, m21), c2 = new Vector3(m02, m12, m22);
                float sx = c0.magnitude, sy = c1.magnitude, sz = c2.magnitude;
                if (sx < 1e-12f || sy < 1e-12f || sz < 1e-12f) return Quaternion.identity;
                if (Vector3.Dot(Vector3.Cross(c0, c1), c2) < 0f) sx = -sx;
                return Quaternion.FromBasis(c0.x / sx, c0.y / sx, c0.z / sx, c1.x / sy, c1.y / sy, c1.z / sy, c2.x / sz, c2.y / sz, c2.z / sz);
            }
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 c0 = new Vector3(m00, m10, m20), c1 = new Vector3(m01, m11, m21), c2 = new Vector3(m02, m12, m22);
                float sx = c0.magnitude, sy = c1.magnitude, sz = c2.magnitude;
                if (Vector3.Dot(Vector3.Cross(c0, c1), c2) < 0f) sx = -sx;
                return new Vector3(sx, sy, sz);
            }
        }

        public bool ValidTRS()
        {
            if (m30 != 0f || m31 != 0f || m32 != 0f || m33 != 1f) return false;
            Vector3 c0 = new Vector3(m00, m10, m20), c1 = new Vector3(m01, m11, m21), c2 = new Vector3(m02, m12, m22);
            Vector3 n0 = c0.normalized, n1 = c1.normalized, n2 = c2.normalized;
            return c0.sqrMagnitude > 0f && c1.sqrMagnitude > 0f && c2.sqrMagnitude > 0f
                && Math.Abs(Vector3.Dot(n0, n1)) < 1e-4f && Math.Abs(Vector3.Dot(n1, n2)) < 1e-4f && Math.Abs(Vector3.Dot(n0, n2)) < 1e-4f;
        }

        // ---- builders ----

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Matrix4x4 m = Rotate(q);
            m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
            m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
            m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
            return m;
        }

        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { this = TRS(pos, q, s); }

        public static Matrix4x4 Translate(Vector3 vector)
        {
            Matrix4x4 m = identity;
            m.m03 = vector.x; m.m13 = vector.y; m.m23 = vector.z;
            return m;
        }

        public static Matrix4x4 Scale(Vector3 vector)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = vector.x; m.m11 = vector.y; m.m22 = vector.z; m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 Rotate(Quaternion q)
        {
            float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
            float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            Matrix4x4 m = new Matrix4x4();
            m.m00 = 1f - (yy + zz); m.m01 = xy - wz; m.m02 = xz + wy;
            m.m10 = xy + wz; m.m11 = 1f - (xx + zz); m.m12 = yz - wx;
            m.m20 = xz - wy; m.m21 = yz + wx; m.m22 = 1f - (xx + yy);
            m.m33 = 1f;
            return m;
        }

        // Object-to-world matrix placed at 'from' with its +Z looking at 'to'.
        public static Matrix4x4 LookAt(Vector3 from, Vector3 to, Vector3 up)
        {
            return TRS(from, Quaternion.LookRotation(to - from, up), Vector3.one);
        }

        // OpenGL-style projection (clip z in [-1, 1], camera looks down -Z), as Unity builds it.
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float cot = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
            Matrix4x4 m = new Matrix4x4();
            m.m00 = cot / aspect;
            m.m11 = cot;
            m.m22 = (zFar + zNear) / (zNear - zFar);
            m.m23 = 2f * zFar * zNear / (zNear - zFar);
            m.m32 = -1f;
            return m;
        }

        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Matrix4x4 m = identity;
            m.m00 = 2f / (right - left);
            m.m11 = 2f / (top - bottom);
            m.m22 = -2f / (zFar - zNear);
            m.m03 = -(right + left) / (right - left);
            m.m13 = -(top + bottom) / (top - bottom);
            m.m23 = -(zFar + zNear) / (zFar - zNear);
            return m;
        }

        // OpenGL glFrustum-style off-centre projection.
        public static Matrix4x4 Frustum(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = 2f * zNear / (right - left);
            m.m02 = (right + left) / (right - left);
            m.m11 = 2f * zNear / (top - bottom);
            m.m12 = (top + bottom) / (top - bottom);
            m.m22 = -(zFar + zNear) / (zFar - zNear);
            m.m23 = -2f * zFar * zNear / (zFar - zNear);
            m.m32 = -1f;
            return m;
        }

        // ---- object members ----

        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            return lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1)
                && lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);
        }
        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) { return !(lhs == rhs); }

        public override bool Equals(object other) { return other is Matrix4x4 m && Equals(m); }
        public bool Equals(Matrix4x4 other)
        {
            return GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1))
                && GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
        }
        public override int GetHashCode()
        {
            return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
        }

        public override string ToString() { return ToString(null, null); }
        public string ToString(string format) { return ToString(format, null); }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            var sb = new System.Text.StringBuilder();
            for (int row = 0; row < 4; row++)
            {
                sb.Append(this[row, 0].ToString(format, formatProvider)).Append('\t')
                  .Append(this[row, 1].ToString(format, formatProvider)).Append('\t')
                  .Append(this[row, 2].ToString(format, formatProvider)).Append('\t')
                  .Append(this[row, 3].ToString(format, formatProvider)).Append('\n');
            }
            return sb.ToString();
        }
    }
}
