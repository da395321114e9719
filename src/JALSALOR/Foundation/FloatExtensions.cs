/*
 * Formats a 0–1 fraction as a whole percent clamped to 0–100; e.g. 0.35 gives "35%" and 1.2 gives
 * "100%".
 */
using UnityEngine;

namespace JALSALOR.Foundation
{
    public static class FloatExtensions
    {
        /// <summary>
        /// 0.35 -> 35%
        /// </summary>
        public static string ToPercent(this float self)
        {
            return Mathf.Clamp(Mathf.RoundToInt(self * 100),0, 100) + "%";
        }
    }
}
