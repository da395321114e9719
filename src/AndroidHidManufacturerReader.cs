/*
 * Collects the manufacturer and product names of attached USB devices through Android's USB
 * service via JNI, and looks up one device by product name. FindDeviceManufacturer first fills
 * hIDDeviceDataList by calling GetUsbControllerManufacturers, then returns the padded manufacturer
 * string of the first entry whose product contains the search text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AndroidHidManufacturerReader:IHIDDevice
{
    public List<HIDDeviceData> hIDDeviceDataList = new List<HIDDeviceData>();//传回的数据,USB连接的所有信息

    /// <summary>
    /// 获取USB连接的所有设备
    /// </summary>
    public void GetUsbControllerManufacturers()
    {
        try
        {

            // Chain: current activity, then UsbManager, then the device map, then its values, then
            // an iterator over the attached UsbDevice objects.
            AndroidJavaObject androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getSystemService", "usb").Call<AndroidJavaObject>("getDeviceList").Call<AndroidJavaObject>("values").Call<AndroidJavaObject>("iterator");//获取所有连接数据
            while (androidJavaObject.Call<bool>("hasNext"))//判断USB设备信息中是否为空，不为空才进行读取
            {
                AndroidJavaObject g = androidJavaObject.Call<AndroidJavaObject>("next");
                hIDDeviceDataList.Add(new HIDDeviceData { manufacturer = g.Call<string>("getManufacturerName"), product = g.Call<string>("getProductName")});
            }
        }
        catch (System.Exception ex)
        {
            // A JNI failure is only logged, and entries added before the failure stay in the list.
            Debug.LogWarning("GetUsbControllerManufacturers error: " + ex);
        }
    }
    
    public string FindDeviceManufacturer(string product = "startrc", int length = 32)
    {
        GetUsbControllerManufacturers();

        if (hIDDeviceDataList.Count > 0)
        {
           // Case-insensitive substring match; the first match in list order wins.
           var hidData = hIDDeviceDataList.Find(v => v.product.ToLower().Contains(product.ToLower()));

           if (hidData != null)
           {
               return hidData.ManufacturerAscii;
           }
        }

        // An empty string means no device or no product match.
        return "";
    }
}
