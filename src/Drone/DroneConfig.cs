/*
 * Serializable settings of one drone profile: camera pitch offset and field of view, plus flight,
 * physics and rates configurations. IsChange reports whether another profile differs in any
 * compared setting.
 */
using System;
using LeafDronePhysics;
using UnityEngine;

namespace Drone
{
    [Serializable]
    public class DroneConfig
    {
        public string ProfileName;
        public int ProfileIndex = 0;

        public float cmaOffset = 0;
        /// <summary>
        /// Field of view given to the first-person camera when the profile loads.
        /// </summary>
        public float cmaFov = 120;

        public YeDronePhysicsFlightConfiguration flightConfig;

        public YeDronePhysicsConfiguration physicsConfig;

        public YeRatesConfiguration ratesConfig;

        /// <summary>
        /// Returns true at the first difference found. Floats count as equal within 0.0001, so a
        /// fov of 120 against 120.00005 is no change, while flightConfig and the rates mode use
        /// plain !=. ProfileName and ProfileIndex are not compared. The argument must be non-null.
        /// </summary>
        public bool IsChange(DroneConfig droneConfig)
        {
            if (Mathf.Abs(cmaFov - droneConfig.cmaFov) > 0.0001f) return true;

            if (Mathf.Abs(cmaOffset - droneConfig.cmaOffset) > 0.0001f) return true;

            if (flightConfig != droneConfig.flightConfig) return true;

            if (Mathf.Abs(physicsConfig.thrust - droneConfig.physicsConfig.thrust) > 0.0001f) return true;

            if (Mathf.Abs(physicsConfig.angularDrag - droneConfig.physicsConfig.angularDrag) > 0.0001f) return true;

            if (Mathf.Abs(physicsConfig.mass - droneConfig.physicsConfig.mass) > 0.0001f) return true;

            if (Mathf.Abs(physicsConfig.drag - droneConfig.physicsConfig.drag) > 0.0001f) return true;

            if (Mathf.Abs(physicsConfig.p - droneConfig.physicsConfig.p) > 0.0001f) return true;

            if (Mathf.Abs(physicsConfig.i - droneConfig.physicsConfig.i) > 0.0001f) return true;

            if (Mathf.Abs(physicsConfig.d - droneConfig.physicsConfig.d) > 0.0001f) return true;

            if (Mathf.Abs(physicsConfig.maxSpeed - droneConfig.physicsConfig.maxSpeed) > 0.0001f) return true;

            if (Mathf.Abs(ratesConfig.proportionalGain - droneConfig.ratesConfig.proportionalGain) > 0.0001f) return true;

            if (Mathf.Abs(ratesConfig.exponentialGain - droneConfig.ratesConfig.exponentialGain) > 0.0001f) return true;

            if (Mathf.Abs(ratesConfig.maxAngle - droneConfig.ratesConfig.maxAngle) > 0.0001f) return true;

            if (ratesConfig.mode != droneConfig.ratesConfig.mode) return true;

            return false;
        }
    }
}
