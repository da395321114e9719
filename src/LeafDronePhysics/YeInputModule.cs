namespace LeafDronePhysics
{
    using UnityEngine;

    /// <summary>
    /// Stick state of the FPV drone. DroneInputController writes the four raw stick axes (-1..1);
    /// the transmitter mode of ratesConfig says which of them is throttle, yaw, pitch and roll, so
    /// rawThrust, rawYaw, rawPitch and rawRoll read the same state under the flight names. An axis
    /// whose Enable flag is off reads its enable value instead of the stick (a task locks it).
    /// </summary>
    public class YeInputModule : MonoBehaviour
    {
        public YeRatesConfiguration ratesConfig = new YeRatesConfiguration();

        [Range(-1f, 1f)] public float rawLeftHorizontal;
        [Range(-1f, 1f)] public float rawLeftVertical;
        [Range(-1f, 1f)] public float rawRightHorizontal;
        [Range(-1f, 1f)] public float rawRightVertical;

        public bool EnableThrust = true;
        public bool EnableYaw = true;
        public bool EnablePitch = true;
        public bool EnableRoll = true;
        public float enableThrustValue;
        public float enableYawValue;
        public float enablePitchValue;
        public float enableRollValue;

        private YeTransmitterMode Mode => ratesConfig != null ? ratesConfig.mode : YeTransmitterMode.Mode2;

        // Mode 1: yaw/pitch left, roll/throttle right. Mode 2: yaw/throttle left, roll/pitch right.
        // Mode 3: roll/pitch left, yaw/throttle right. Mode 4: roll/throttle left, yaw/pitch right.
        public float rawThrust => Mode == YeTransmitterMode.Mode1 || Mode == YeTransmitterMode.Mode3 ? rawRightVertical : rawLeftVertical;
        public float rawPitch => Mode == YeTransmitterMode.Mode1 || Mode == YeTransmitterMode.Mode3 ? rawLeftVertical : rawRightVertical;
        public float rawYaw => Mode == YeTransmitterMode.Mode1 || Mode == YeTransmitterMode.Mode2 ? rawLeftHorizontal : rawRightHorizontal;
        public float rawRoll => Mode == YeTransmitterMode.Mode1 || Mode == YeTransmitterMode.Mode2 ? rawRightHorizontal : rawLeftHorizontal;

        /// <summary>
        /// Throttle as a share of full thrust, 0 with the stick down, 0.5 centred, 1 up. A locked
        /// throttle value is in stick units, so 0 means centred.
        /// </summary>
        public float thrust => ((EnableThrust ? rawThrust : enableThrustValue) + 1f) * 0.5f;
        public float yaw => EnableYaw ? rawYaw : enableYawValue;
        public float pitch => EnablePitch ? rawPitch : enablePitchValue;
        public float roll => EnableRoll ? rawRoll : enableRollValue;

        /// <summary>
        /// Rotation rate in degrees per second for a stick value: a linear part plus a signed square
        /// part. The defaults (8, 250) give 258 at full stick and 66.5 at half.
        /// </summary>
        public float Rate(float stick)
        {
            return stick * ratesConfig.proportionalGain + stick * Mathf.Abs(stick) * ratesConfig.exponentialGain;
        }
    }
}
