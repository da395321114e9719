using System.Collections.Generic;
using HidApi;

/// <summary>
/// The desktop reader: lists the attached HID devices with their product and manufacturer
/// strings, then finds the first whose product name contains the text, ignoring case.
/// </summary>
public class WinHidManufacturerReader : IHIDDevice
{
    public List<HIDDeviceData> hIDDeviceDataList = new List<HIDDeviceData>();

    public void GetUsbControllerManufacturers()
    {
        hIDDeviceDataList.Clear();
        foreach (var device in HidDevices.Enumerate())
        {
            hIDDeviceDataList.Add(new HIDDeviceData
            {
                product = device.ProductName ?? "",
                manufacturer = device.ManufacturerName ?? "",
                path = device.DevicePath
            });
        }
    }

    public string FindDeviceManufacturer(string product = "startrc", int length = 32)
    {
        GetUsbControllerManufacturers();
        var hidData = hIDDeviceDataList.Find(v => v.product.ToLower().Contains(product.ToLower()));
        return hidData != null ? hidData.ConvertGarbledToAscii(length) : "";
    }
}
