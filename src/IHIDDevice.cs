/// <summary>
/// Reads the manufacturer string of an attached USB controller whose product name contains the
/// given text, converted to the length given; "" when there is none.
/// </summary>
public interface IHIDDevice
{
    string FindDeviceManufacturer(string product = "startrc", int length = 32);
}
