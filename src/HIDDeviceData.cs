/*
 * Serializable record of a HID device's product, manufacturer and path, with the manufacturer
 * exposed as a fixed-width string of one character per byte.
 */
using System.Text;

[System.Serializable]
public class HIDDeviceData
{
    public string product;
    public string manufacturer;
    public string path;

    public string ManufacturerAscii
    {
        get
        {
            return ConvertGarbledToAscii();
        }
    }

    public string ConvertGarbledToAscii(int length = 32)
    {
        // UTF-16 little-endian bytes become chars one by one, so "AB" becomes 'A','\0','B','\0'.
        // Trailing NULs are trimmed, giving "A\0B", which is then padded with '0' to 32
        // characters. Longer results are not cut.
        byte[] bytes = System.Text.Encoding.Unicode.GetBytes(manufacturer);

        StringBuilder sb = new StringBuilder();
        foreach (byte b in bytes)
        {
            sb.Append((char)b);
        }
        string asciiString = sb.ToString().TrimEnd('\0');
        while (asciiString.Length < length)
        {
            asciiString += "0";
        }
        return asciiString;
    }
}
