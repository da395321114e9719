// Stand-in for Unity.Mathematics (double vectors)
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct double2 : IEquatable<double2>, IFormattable
    {
        public double x;
        public double y;

        public static readonly double2 zero;

        public double2(double x, double y) { this.x = x; this.y = y; }
        public double2(double v) { x = v; y = v; }

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        // A scalar converts to a vector with every component set to it.
        public static implicit operator double2(double v) { return new double2(v); }

        public static double2 operator +(double2 lhs, double2 rhs) { return new double2(lhs.x + rhs.x, lhs.y + rhs.y); }
        public static double2 operator +(double2 lhs, double rhs) { return new double2(lhs.x + rhs, lhs.y + rhs); }
        public static double2 operator +(double lhs, double2 rhs) { return new double2(lhs + rhs.x, lhs + rhs.y); }
        public static double2 operator -(double2 lhs, double2 rhs) { return new double2(lhs.x - rhs.x, lhs.y - rhs.y); }
        public static double2 operator -(double2 lhs, double rhs) { return new double2(lhs.x - rhs, lhs.y - rhs); }
        public static double2 operator -(double lhs, double2 rhs) { return new double2(lhs - rhs.x, lhs - rhs.y); }
        public static double2 operator *(double2 lhs, double2 rhs) { return new double2(lhs.x * rhs.x, lhs.y * rhs.y); }
        public static double2 operator *(double2 lhs, double rhs) { return new double2(lhs.x * rhs, lhs.y * rhs); }
        public static double2 operator *(double lhs, double2 rhs) { return new double2(lhs * rhs.x, lhs * rhs.y); }
        public static double2 operator /(double2 lhs, double2 rhs) { return new double2(lhs.x / rhs.x, lhs.y / rhs.y); }
        public static double2 operator /(double2 lhs, double rhs) { return new double2(lhs.x / rhs, lhs.y / rhs); }
        public static double2 operator /(double lhs, double2 rhs) { return new double2(lhs / rhs.x, lhs / rhs.y); }
        public static double2 operator -(double2 val) { return new double2(-val.x, -val.y); }

        public bool Equals(double2 rhs) { return x == rhs.x && y == rhs.y; }
        public override bool Equals(object o) { return o is double2 other && Equals(other); }
        /// <summary>
        /// Hashes with HashCode.Combine, so hash values differ from Unity.Mathematics, which hashes
        /// through math.hash, and they also change between runs.
        /// </summary>
        public override int GetHashCode() { return HashCode.Combine(x, y); }

        /// <summary>
        /// Formats with the invariant culture; Unity.Mathematics formats with the current culture,
        /// so the two differ where the decimal mark is a comma.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "double2({0}, {1})", x, y);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format("double2({0}, {1})", x.ToString(format, formatProvider), y.ToString(format, formatProvider));
        }
    }

    [Serializable]
    public struct double3 : IEquatable<double3>, IFormattable
    {
        public double x;
        public double y;
        public double z;

        public static readonly double3 zero;

        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double3(double v) { x = v; y = v; z = v; }

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        // A scalar converts to a vector with every component set to it.
        public static implicit operator double3(double v) { return new double3(v); }

        public static double3 operator +(double3 lhs, double3 rhs) { return new double3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z); }
        public static double3 operator +(double3 lhs, double rhs) { return new double3(lhs.x + rhs, lhs.y + rhs, lhs.z + rhs); }
        public static double3 operator +(double lhs, double3 rhs) { return new double3(lhs + rhs.x, lhs + rhs.y, lhs + rhs.z); }
        public static double3 operator -(double3 lhs, double3 rhs) { return new double3(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z); }
        public static double3 operator -(double3 lhs, double rhs) { return new double3(lhs.x - rhs, lhs.y - rhs, lhs.z - rhs); }
        public static double3 operator -(double lhs, double3 rhs) { return new double3(lhs - rhs.x, lhs - rhs.y, lhs - rhs.z); }
        public static double3 operator *(double3 lhs, double3 rhs) { return new double3(lhs.x * rhs.x, lhs.y * rhs.y, lhs.z * rhs.z); }
        public static double3 operator *(double3 lhs, double rhs) { return new double3(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs); }
        public static double3 operator *(double lhs, double3 rhs) { return new double3(lhs * rhs.x, lhs * rhs.y, lhs * rhs.z); }
        public static double3 operator /(double3 lhs, double3 rhs) { return new double3(lhs.x / rhs.x, lhs.y / rhs.y, lhs.z / rhs.z); }
        public static double3 operator /(double3 lhs, double rhs) { return new double3(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs); }
        public static double3 operator /(double lhs, double3 rhs) { return new double3(lhs / rhs.x, lhs / rhs.y, lhs / rhs.z); }
        public static double3 operator -(double3 val) { return new double3(-val.x, -val.y, -val.z); }

        public bool Equals(double3 rhs) { return x == rhs.x && y == rhs.y && z == rhs.z; }
        public override bool Equals(object o) { return o is double3 other && Equals(other); }
        /// <summary>
        /// Hashes with HashCode.Combine, not math.hash as in Unity.Mathematics, so hash values
        /// differ and change between runs.
        /// </summary>
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }

        /// <summary>
        /// Formats with the invariant culture, where Unity.Mathematics uses the current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "double3({0}, {1}, {2})", x, y, z);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format("double3({0}, {1}, {2})", x.ToString(format, formatProvider), y.ToString(format, formatProvider), z.ToString(format, formatProvider));
        }
    }

    [Serializable]
    public struct double4 : IEquatable<double4>, IFormattable
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public static readonly double4 zero;

        public double4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public double4(double v) { x = v; y = v; z = v; w = v; }

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    case 3: return w;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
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
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        // A scalar converts to a vector with every component set to it.
        public static implicit operator double4(double v) { return new double4(v); }

        public static double4 operator +(double4 lhs, double4 rhs) { return new double4(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z, lhs.w + rhs.w); }
        public static double4 operator +(double4 lhs, double rhs) { return new double4(lhs.x + rhs, lhs.y + rhs, lhs.z + rhs, lhs.w + rhs); }
        public static double4 operator +(double lhs, double4 rhs) { return new double4(lhs + rhs.x, lhs + rhs.y, lhs + rhs.z, lhs + rhs.w); }
        public static double4 operator -(double4 lhs, double4 rhs) { return new double4(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z, lhs.w - rhs.w); }
        public static double4 operator -(double4 lhs, double rhs) { return new double4(lhs.x - rhs, lhs.y - rhs, lhs.z - rhs, lhs.w - rhs); }
        public static double4 operator -(double lhs, double4 rhs) { return new double4(lhs - rhs.x, lhs - rhs.y, lhs - rhs.z, lhs - rhs.w); }
        public static double4 operator *(double4 lhs, double4 rhs) { return new double4(lhs.x * rhs.x, lhs.y * rhs.y, lhs.z * rhs.z, lhs.w * rhs.w); }
        public static double4 operator *(double4 lhs, double rhs) { return new double4(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs, lhs.w * rhs); }
        public static double4 operator *(double lhs, double4 rhs) { return new double4(lhs * rhs.x, lhs * rhs.y, lhs * rhs.z, lhs * rhs.w); }
        public static double4 operator /(double4 lhs, double4 rhs) { return new double4(lhs.x / rhs.x, lhs.y / rhs.y, lhs.z / rhs.z, lhs.w / rhs.w); }
        public static double4 operator /(double4 lhs, double rhs) { return new double4(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs, lhs.w / rhs); }
        public static double4 operator /(double lhs, double4 rhs) { return new double4(lhs / rhs.x, lhs / rhs.y, lhs / rhs.z, lhs / rhs.w); }
        public static double4 operator -(double4 val) { return new double4(-val.x, -val.y, -val.z, -val.w); }

        public bool Equals(double4 rhs) { return x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w; }
        public override bool Equals(object o) { return o is double4 other && Equals(other); }
        /// <summary>
        /// Hashes with HashCode.Combine, not math.hash as in Unity.Mathematics, so hash values
        /// differ and change between runs.
        /// </summary>
        public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }

        /// <summary>
        /// Formats with the invariant culture, where Unity.Mathematics uses the current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "double4({0}, {1}, {2}, {3})", x, y, z, w);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format("double4({0}, {1}, {2}, {3})", x.ToString(format, formatProvider), y.ToString(format, formatProvider), z.ToString(format, formatProvider), w.ToString(format, formatProvider));
        }
    }
}
