/*
 * Represents points in spherical coordinates in radians, with theta measured from the +y axis and
 * phi around y starting at +z, and converts them to and from Unity vectors. Arithmetic,
 * interpolation and comparison work on each component separately, with no wrapping of angles, so
 * phi values of 0 and 2π count as different.
 */
using Unity.Mathematics;
using UnityEngine;

namespace JALSALOR.Foundation
{
    /// <summary>
    /// 球坐标，使用弧度的球坐标
    /// </summary>
    public struct Spherical
    {
        public float theta;//与y轴正方向夹角

        public float phi;//在xz平面内与z轴正方向夹角

        public float r;

        /// <summary>
        /// Tolerance used both by Equals and by ToSpherical, to treat a component as zero or two
        /// components as equal.
        /// </summary>
        public const float Threshold = 0.000001f;

        public Spherical(float aTheta, float aPhi,float aR)
        {
            theta = aTheta;
            phi = aPhi;
            r = aR;
        }

        /// <summary>
        /// With a.phi 0.1 and b.phi 6.2, t of 0.5 gives 3.15, passing the far side of the circle
        /// rather than the short way through 0.
        /// </summary>
        public static Spherical Lerp(Spherical a, Spherical b,float t)
        {
            Spherical sph;
            sph.r = Mathf.Lerp(a.r,b.r,t);
            sph.theta = Mathf.Lerp(a.theta, b.theta, t);
            sph.phi = Mathf.Lerp(a.phi, b.phi, t);
            return sph;
        }

        /// <summary>
        /// Example: theta π/2, phi π/2 and r 2 give y 0, z about 0 and x 2, a point on +x.
        /// </summary>
        public Vector3 ToCartesian()
        {
            var cartesian = Vector3.zero;
            cartesian.y = r * Mathf.Cos(theta);
            cartesian.z = r * Mathf.Sin(theta) * Mathf.Cos(phi);
            cartesian.x = r * Mathf.Sin(theta) * Mathf.Sin(phi);
            return cartesian;
        }

        public static bool Equals(Spherical a, Spherical b)
        {
            if (Mathf.Abs(a.phi - b.phi) < Threshold && Mathf.Abs(a.theta - b.theta) < Threshold && Mathf.Abs(a.r - b.r) < Threshold)
            {
                return true;
            }

            return false;
        }

        public static Spherical zero
        {
            get
            {
                Spherical sph;
                sph.phi = 0;
                sph.theta = 0;
                sph.r = 0;
                return sph;
            }
        }

        public static Spherical Add(Spherical a, Spherical b)
        {
            Spherical sph;
            sph.phi = a.phi + b.phi;
            sph.theta = a.theta + b.theta;
            sph.r = a.r + b.r;
            return sph;
        }

        public static Spherical Sub(Spherical a, Spherical b)
        {
            Spherical sph;
            sph.phi = a.phi-b.phi;
            sph.theta = a.theta - b.theta;
            sph.r = a.r - b.r;
            return sph;
        }

        public override string ToString()
        {
            return $"theta:{theta},phi:{phi},r:{r}";
        }
    }
    public static class SphericalExtensions
    {
        public static Spherical ToSpherical(this Vector3 cartesian)
        {
            var spherical = new Spherical();
            // A vector within Threshold of the origin maps to all zeros, since its direction is
            // undefined.
            if (Mathf.Abs(cartesian.x) < Spherical.Threshold && Mathf.Abs(cartesian.y) < Spherical.Threshold && Mathf.Abs(cartesian.z) < Spherical.Threshold)
            {
                spherical.r = 0;
                spherical.theta = 0;
                spherical.phi = 0;

                return spherical;
            }

            spherical.r = Mathf.Sqrt(cartesian.x * cartesian.x + cartesian.y * cartesian.y + cartesian.z * cartesian.z);
            // On the y axis phi is undefined and set to 0; theta is 0 pointing up and π otherwise.
            if (Mathf.Abs(cartesian.x) < Spherical.Threshold && Mathf.Abs(cartesian.z) < Spherical.Threshold)
            {
                spherical.phi = 0;
                if (cartesian.y > Spherical.Threshold)
                {
                    spherical.theta = 0;
                }
                else
                {
                    spherical.theta = Mathf.PI;
                }

                return spherical;
            }

            var temp = 0.0f;
            // temp becomes the length of the projection onto the xz plane, which the phi step
            // below divides into.
            if (Mathf.Abs(cartesian.y) < Spherical.Threshold)
            {
                spherical.theta = Mathf.PI * 0.5f;
                temp = spherical.r;
            }
            else
            {
                spherical.theta = Mathf.Acos(Mathf.Clamp(cartesian.y / spherical.r, -1f, 1f));
                temp = Mathf.Sqrt(spherical.r * spherical.r - cartesian.y * cartesian.y);
            }

            // Points on an axis get exact angles: +z gives 0, −z gives π, +x gives π/2 and −x
            // gives 3π/2.
            if (Mathf.Abs(cartesian.x) < Spherical.Threshold)
            {
                if (cartesian.z > Spherical.Threshold)
                {
                    spherical.phi = 0;
                }
                else
                {
                    spherical.phi = Mathf.PI;
                }

                return spherical;
            }

            if (Mathf.Abs(cartesian.z) < Spherical.Threshold)
            {
                if (cartesian.x > Spherical.Threshold)
                {
                    spherical.phi = Mathf.PI*0.5f;
                }
                else
                {
                    spherical.phi = Mathf.PI * 1.5f;
                }

                return spherical;
            }

            // offsetPhi is the angle between the xz projection and the z axis; it is clamped
            // because rounding can push |z|/temp slightly above 1, and the quadrant tests below
            // place the result in [0, 2π).
            var offsetPhi = Mathf.Acos(Mathf.Clamp01(Mathf.Abs(cartesian.z) / temp));
            // Near-zero x and z already returned above, so a test of z < Threshold here means z is
            // at most −Threshold. Example: (1, 0, -1) gives r √2, theta π/2, temp √2 and offsetPhi
            // π/4, so phi is π − π/4 = 3π/4.
            if (cartesian.x > Spherical.Threshold&& cartesian.z > Spherical.Threshold)
            {
                spherical.phi = offsetPhi;
            }
            else if (cartesian.x > Spherical.Threshold && cartesian.z < Spherical.Threshold)
            {
                spherical.phi = Mathf.PI - offsetPhi;
            }
            else if (cartesian.x < Spherical.Threshold && cartesian.z < Spherical.Threshold)
            {
                spherical.phi = Mathf.PI + offsetPhi;
            }
            else
            {
                spherical.phi = Mathf.PI*2 - offsetPhi;
            }

            return spherical;
        }
    }
}
