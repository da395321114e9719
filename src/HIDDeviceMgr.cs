/*
 * Singleton that creates a Windows HID manufacturer reader on Awake and forwards manufacturer
 * lookups to it by product name and length.
 */
using UnityEngine;
using JALSALOR.Foundation;

/// <summary>
/// HID设备管理
/// </summary>
public class HIDDeviceMgr :MonoSingleton<HIDDeviceMgr>
{
    public IHIDDevice hIDDevice;
    public override void Awake()
    {
        base.Awake();
        
        hIDDevice = new WinHidManufacturerReader();
    }

    public string FindDeviceManufacturer(string product = "startrc",int getLength = 30,int length = 32)
    {
        return hIDDevice.FindDeviceManufacturer(product, length);
    }
}
