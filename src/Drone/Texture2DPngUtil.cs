using System;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// Texture to and from PNG in base64, as flight records store screenshots. Null or empty in
    /// gives null out; text that is not base64 PNG also gives null.
    /// </summary>
    public static class Texture2DPngUtil
    {
        public static string SerializeToPngBase64(Texture2D texture)
        {
            if (texture == null)
            {
                return null;
            }

            return Convert.ToBase64String(texture.EncodeToPNG());
        }

        public static Texture2D DeserializeFromPngBase64(string base64)
        {
            if (string.IsNullOrEmpty(base64))
            {
                return null;
            }

            try
            {
                var texture = new Texture2D(2, 2);
                return texture.LoadImage(Convert.FromBase64String(base64)) ? texture : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
