// The stand-in's USB side: controllers plugged into the machine, as the operating system's HID list reports them.
using HidApi;

namespace Stubs
{
    public static partial class Devices
    {
        /// <summary>Plugs in a USB HID device with its product and manufacturer strings.</summary>
        public static void AttachHid(string product, string manufacturer, string path = null) =>
            HidDevices.Attached.Add(new HidDeviceInfo { ProductName = product, ManufacturerName = manufacturer, DevicePath = path ?? "usb-" + HidDevices.Attached.Count });

        internal static void ResetHid()
        {
            HidDevices.Attached.Clear();
            UnityEngine.Rendering.SplashScreen.Reset();
        }
    }
}
