/*
 * Builds compact strings from vector and color components by joining, for each component, its
 * integer part and a rounded fraction. Color alpha is not included.
 */
using UnityEngine;

namespace JALSALOR.Foundation
{
    public static class Vector3Helper
    {
        public static string Identifier(this Vector3 vector)
        {
            string xStr = FloatIdentifier(vector.x);
            string yStr = FloatIdentifier(vector.y);
            string zStr = FloatIdentifier(vector.z);
            return xStr + yStr + zStr;
        }
        
        public static string Identifier(this Color color)
        {
            string xStr = ColorFloatIdentifier(color.r);
            string yStr = ColorFloatIdentifier(color.g);
            string zStr = ColorFloatIdentifier(color.b);
            return xStr + yStr + zStr;
        }

        static string ColorFloatIdentifier(float value)
        {
            // Keeps one decimal place. Example: 0.5 becomes 0.4999999, giving "0" and
            // round(4.999999) = 5, so the result is "05".
            value -= 0.0000001f;
            var intValue = (int)value;
            int decimalValue = Mathf.RoundToInt((value - intValue) * 10);
            return intValue.ToString() + decimalValue.ToString();
        }
        
        static string FloatIdentifier(float value)
        {
            // Keeps four rounded decimal places. Example: 1.25 gives "1" and "2500", so the result
            // is "12500".
            var intValue = (int)value;
            int decimalValue = Mathf.RoundToInt((value - intValue) * 10000);
            return intValue.ToString() + decimalValue.ToString();
        }
    }
}
