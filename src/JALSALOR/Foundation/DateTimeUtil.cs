/*
 * Gives the current time as Unix millisecond or second timestamps, and as a short text stamp.
 */
using System;
using UnityEngine;

namespace JALSALOR.Foundation
{
    public class DateTimeUtil
    {
        //获取当前毫秒时间戳
        public static long GetTimeStampMilliseconds()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        //获取当前秒时间戳
        public static long GetTimeStamp()
        {
            return DateTimeOffset.Now.ToUnixTimeSeconds();
        }

        public static string Descript()
        {
            // Two-digit year, month and day joined by dots, then the unpadded 24-hour hour, so the
            // result's length varies.
            return DateTimeOffset.Now.ToString("yy.MM.ddH");
        }
    }
}
