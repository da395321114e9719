/*
 * Multiplies two vectors of the same size component by component: (1,2,3).Multi((4,5,6)) gives
 * (4,10,18).
 */
using UnityEngine;

namespace JALSALOR.Foundation
{
    public static class VectorExtensions
    {
        public static Vector2 Multi(this Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.x * value2.x, value1.y * value2.y);
        }

        public static Vector3 Multi(this Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.x * value2.x, value1.y * value2.y, value1.z * value2.z);
        }

        public static Vector4 Multi(this Vector4 value1, Vector4 value2)
        {
            return new Vector4(value1.x * value2.x, value1.y * value2.y, value1.z * value2.z, value1.w * value2.w);
        }
    }
}
