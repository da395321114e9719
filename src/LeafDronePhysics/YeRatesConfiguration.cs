using System;

namespace LeafDronePhysics
{
    /// <summary>
    /// Stick rates: the linear (proportional) and exponential gains, the largest tilt the
    /// self-levelling modes allow, and the transmitter mode that maps sticks to axes.
    /// </summary>
    [Serializable]
    public class YeRatesConfiguration
    {
        public float proportionalGain = 8;
        public float exponentialGain = 250;
        public float maxAngle = 45;
        public YeTransmitterMode mode = YeTransmitterMode.Mode2;

        public YeRatesConfiguration()
        {
        }

        public YeRatesConfiguration(YeRatesConfiguration other)
        {
            proportionalGain = other.proportionalGain;
            exponentialGain = other.exponentialGain;
            maxAngle = other.maxAngle;
            mode = other.mode;
        }
    }
}
