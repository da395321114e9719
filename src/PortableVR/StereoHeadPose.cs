using UnityEngine;

namespace PortableVR
{
    /// <summary>Head poses from the gyroscope's attitude, in the engine's frame and relative to a reference.</summary>
    public static class StereoHeadPose
    {
        // The sensor's frame lies flat with z up; a quarter turn about x makes a phone held
        // upright look forward.
        private static readonly Quaternion SensorToWorld = Quaternion.Euler(90f, 0f, 0f);

        /// <summary>False for a non-finite quaternion or one too short to normalize.</summary>
        public static bool TryNormalize(Quaternion value, out Quaternion normalized)
        {
            float length = Mathf.Sqrt(Quaternion.Dot(value, value));
            if (float.IsNaN(length) || float.IsInfinity(length) || length < 1e-4f)
            {
                normalized = Quaternion.identity;
                return false;
            }
            normalized = new Quaternion(value.x / length, value.y / length, value.z / length, value.w / length);
            return true;
        }

        /// <summary>
        /// The sensor is right-handed and the engine left-handed, so z and w change sign. The
        /// screen's roll against the device is taken off, so a phone held upright in any of the
        /// four orientations looks level. False for an invalid attitude or orientation.
        /// </summary>
        public static bool TryFromSensor(Quaternion attitude, ScreenOrientation orientation, out Quaternion pose)
        {
            pose = Quaternion.identity;
            float roll;
            switch (orientation)
            {
                case ScreenOrientation.Portrait: roll = 0f; break;
                case ScreenOrientation.LandscapeLeft: roll = -90f; break;
                case ScreenOrientation.LandscapeRight: roll = 90f; break;
                case ScreenOrientation.PortraitUpsideDown: roll = 180f; break;
                default: return false;
            }
            Quaternion sensor;
            if (!TryNormalize(attitude, out sensor)) return false;
            pose = SensorToWorld * new Quaternion(sensor.x, sensor.y, -sensor.z, -sensor.w) * Quaternion.Euler(0f, 0f, roll);
            return true;
        }

        /// <summary>
        /// The turn from the reference to the pose, in the world's frame, applied to the rest
        /// rotation: the reference itself gives the rest rotation, and turning about the
        /// vertical turns the head about its parent's up axis.
        /// </summary>
        public static Quaternion RelativeTo(Quaternion reference, Quaternion pose, Quaternion initial) =>
            pose * Quaternion.Inverse(reference) * initial;
    }
}
