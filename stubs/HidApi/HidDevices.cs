// Stand-in for the operating system's USB HID device list (hid.dll on Windows): the controllers that the loop driver attaches.
using System.Collections.Generic;

namespace HidApi
{
    public sealed class HidDeviceInfo
    {
        public string ProductName;
        public string ManufacturerName;
        public string DevicePath;
    }

    public static class HidDevices
    {
        internal static readonly List<HidDeviceInfo> Attached = new List<HidDeviceInfo>();

        public static IReadOnlyList<HidDeviceInfo> Enumerate() => Attached.ToArray();
    }
}
