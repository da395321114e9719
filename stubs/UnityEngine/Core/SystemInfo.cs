// Stand-in for the Unity engine's SystemInfo and clipboard: this machine's identity, and a clipboard the loop driver may fill.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>A stable id of this machine: a hash of its name and user, as the engine derives one from the hardware.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var bytes = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(bytes).ToLowerInvariant();
            }
        }

        public static string deviceName => Environment.MachineName;
        public static bool supportsGyroscope => Input.gyro.attached;
    }

    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
}
