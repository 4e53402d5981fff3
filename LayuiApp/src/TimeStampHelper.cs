/*
 * Reads the current clock as Unix-epoch counts of seconds, milliseconds or microseconds, and turns
 * second or millisecond counts back into DateTime values. Every method measures from one shared
 * UTC epoch field, and the long casts cut off fractions rather than rounding them.
 */
using System;

namespace LayuiApp
{
    /// <summary>
    /// 时间戳工具类
    /// </summary>
    public static class TimeStampHelper
    {
        // Unix纪元起点（UTC时间）
        private static readonly DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 获取当前UTC时间戳（秒）
        /// </summary>
        public static long GetUtcTimeStampSeconds()
        {
            return (long)(DateTime.UtcNow - _unixEpoch).TotalSeconds;
        }

        /// 获取当前UTC时间戳（毫秒）
        public static long GetUtcTimeStampMilliseconds()
        {
            return (long)(DateTime.UtcNow - _unixEpoch).TotalMilliseconds;
        }

        /// <summary>
        /// 获取当前UTC时间戳（微秒）
        /// </summary>
        public static long GetUtcTimeStampMicroseconds()
        {
            // Microseconds are derived from the millisecond total; for example, 1234.5678 ms
            // becomes 1234567.8, which the cast cuts to 1234567.
            return (long)((DateTime.UtcNow - _unixEpoch).TotalMilliseconds * 1000);
        }

        /// <summary>
        /// 获取当前本地时间戳（秒）
        /// </summary>
        public static long GetLocalTimeStampSeconds()
        {
            // DateTime subtraction ignores Kind, so the local wall clock is counted as if it were
            // UTC; at UTC+8 this runs 28800 seconds ahead of GetUtcTimeStampSeconds.
            return (long)(DateTime.Now - TimeZoneInfo.ConvertTimeToUtc(_unixEpoch)).TotalSeconds;
        }

        /// <summary>
        /// 获取当前本地时间戳（毫秒）
        /// </summary>
        public static long GetLocalTimeStampMilliseconds()
        {
            return (long)(DateTime.Now - TimeZoneInfo.ConvertTimeToUtc(_unixEpoch)).TotalMilliseconds;
        }

        /// <summary>
        /// 时间戳转UTC时间（秒）
        /// </summary>
        public static DateTime ConvertSecondsToUtcDateTime(long seconds)
        {
            return _unixEpoch.AddSeconds(seconds);
        }

        /// <summary>
        /// 时间戳转本地时间（毫秒）
        /// </summary>
        public static DateTime ConvertMillisecondsToLocalDateTime(long milliseconds)
        {
            var utcDateTime = _unixEpoch.AddMilliseconds(milliseconds);
            // The count is first placed on the UTC epoch, then shifted by the machine's time zone
            // rules.
            return utcDateTime.ToLocalTime();
        }
    }
}
