// Stand-in for the Unity engine's Random (deterministic, seedable xorshift128 generator).
using System;

namespace UnityEngine
{
    public static class Random
    {
        // Fixed start seed so runs are reproducible until the game calls InitState.
        private const int DefaultSeed = 0x5EED;

        private static uint s0, s1, s2, s3;
        private static int currentSeed;

        static Random()
        {
            InitState(DefaultSeed);
            // Whenever ResetHooks runs, the generator goes back to the fixed seed, so the draws
            // after a reset repeat those of a fresh start. Unity itself seeds from a varying value
            // at startup and has no such hook.
            Stubs.Engine.ResetHooks += () => InitState(DefaultSeed);
        }

        public static void InitState(int seed)
        {
            unchecked
            {
                currentSeed = seed;
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
                if ((s0 | s1 | s2 | s3) == 0u) s3 = 1u;
            }
        }

        public static int seed
        {
            get { return currentSeed; }
            set { InitState(value); }
        }

        private static uint NextUInt()
        {
            unchecked
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        // Uniform in [0, 1], both ends included.
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        // Float range includes both ends.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // Int range excludes the max (or, when min > max, excludes max from the other side: (max, min]).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % span));
            }
            else
            {
                uint span = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - (long)(NextUInt() % span));
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                float r = (float)Math.Pow(value, 1.0 / 3.0);
                return dir * r;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = value * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r, z);
            }
        }

        // Uniformly distributed rotation.
        public static Quaternion rotation
        {
            get
            {
                double u1 = value, u2 = value * 2.0 * Math.PI, u3 = value * 2.0 * Math.PI;
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
