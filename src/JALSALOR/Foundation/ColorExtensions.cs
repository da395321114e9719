using UnityEngine;

namespace JALSALOR.Foundation
{
    public static class ColorExtensions
    {
        /// <summary>
        /// 检查图标的透明度，以备其他修改
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="a">The alpha component.</param>
        public static Color GetAlphaColor(this Color color, float a)
        {
            // Color is a struct, so the caller's value is unchanged. Only the returned copy has
            // the new alpha.
            color.a = a;
            return color;
        }
    }
}
