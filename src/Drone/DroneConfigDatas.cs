/*
 * Asset listing drone configuration profiles, created from the Data/DroneConfigDatas menu.
 * FindDroneConfig returns a new DroneConfig for the first profile whose name matches, or null when
 * none does.
 */
using System.Collections.Generic;
using LeafDronePhysics;
using UnityEngine;

namespace Drone
{
    [CreateAssetMenu(fileName = "DefaultDroneConfigDatas", menuName = "Data/DroneConfigDatas")]
    public class DroneConfigDatas : ScriptableObject
    {
        public List<DroneConfig> droneConfigList = new();

        public DroneConfig FindDroneConfig(string name)
        {
            foreach (var item in droneConfigList)
            {
                if (item.ProfileName == name)
                {
                    // Physics and rates settings are rebuilt through their copy constructors, so
                    // callers get their own objects for those two; the other fields are assigned
                    // as they are.
                    return new DroneConfig
                    {
                        ProfileName = item.ProfileName,
                        ProfileIndex = item.ProfileIndex,
                        cmaFov = item.cmaFov,
                        cmaOffset = item.cmaOffset,
                        flightConfig = item.flightConfig,
                        physicsConfig = new YeDronePhysicsConfiguration(item.physicsConfig),
                        ratesConfig = new YeRatesConfiguration(item.ratesConfig)
                    };
                }
            }
            
            return null;
        }
    }
}
