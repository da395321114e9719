/*
 * Formats a count of seconds as "mm:ss"; e.g. 125 gives "02:05", and 3700 gives "61:40" because
 * minutes are not wrapped into hours.
 */
namespace JALSALOR.Foundation
{
    public static class IntExtensions
    {
        /// <summary>
        /// 秒转换成时间格式string“00:00”
        /// </summary>
        public static string SecondsToTime(this int self)
        {
            var minNumber = self / 60;
            var secondNumber = self % 60;
            return $"{minNumber:D2}:{secondNumber:D2}";
        }
    }
}
