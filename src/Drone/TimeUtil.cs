/*
 * Formats a duration in seconds as zero-padded clock text, keeping the fractional seconds to three
 * decimals.
 */
using UnityEngine;

namespace Drone
{
    public static class TimeUtil
    {
        /// <summary>
        /// 将秒数转换为 时:分:秒.毫秒 格式
        /// </summary>
        public static string ConvertTime(float seconds)
        {
            int totalSeconds = Mathf.FloorToInt(seconds);
            int totalMinutes = totalSeconds / 60;

            int hours = totalMinutes / 60;
            int minutes = totalMinutes % 60;

            // Example: 3725.5 gives hours 1, minutes 2 and remainder 3725.5 - 120 - 3600 = 5.5,
            // formatted as "01:02:05.500".
            float remainingSeconds = seconds - (minutes * 60) - (hours * 3600);

            return $"{hours:00}:{minutes:00}:{remainingSeconds:00.000}";
        }

        /// <summary>
        /// 将秒数转换为分钟 分:秒.毫秒 格式
        /// </summary>
        public static string ConvertMinuteTime(float seconds)
        {
            int totalSeconds = Mathf.FloorToInt(seconds);
            int totalMinutes = totalSeconds / 60;

            int minutes = totalMinutes % 60;

            // Example: 125.25 gives minutes 2 and remainder 5.25, formatted as "02:05.250".
            float remainingSeconds = seconds - (minutes * 60);

            return $"{minutes:00}:{remainingSeconds:00.000}";
        }

    }

}
