using UnityEngine;

namespace Drone
{
    /// <summary>
    /// This machine as the backend knows it: its unique identifier (the machine code), platform
    /// name and device name.
    /// </summary>
    public static class DeviceInfoUtility
    {
        public static string DeviceUniqueIdentifier => SystemInfo.deviceUniqueIdentifier;

        public static string PlatformName => Application.platform.ToString();

        public static string DeviceName => SystemInfo.deviceName;
    }
}
