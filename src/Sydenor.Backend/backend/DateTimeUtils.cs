/*
 * Reads the current time in UTC and converts date-times to seconds since the Unix epoch, either
 * fractional or as a whole number.
 */
using System;

namespace Sydenor.Backend.Utils
{
    internal static class DateTimeUtils
    {
        public static DateTime Now => DateTime.UtcNow;

        public static long UnixTimestamp => ToUnixTimestamp(Now);
        public static double UnixTime => ToUnixTime(Now);

        public static long ToUnixTimestamp(DateTime target)
        {
            // Convert.ToInt64 rounds to the nearest integer and sends halves to even, so 1.5 s
            // gives 2 and 2.5 s gives 2, rather than truncating.
            return Convert.ToInt64(ToUnixTime(target));
        }

        public static double ToUnixTime(DateTime target)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ToUniversalTime leaves Utc values as they are and treats Unspecified ones as local
            // time before converting.
            return (target.ToUniversalTime() - epoch).TotalSeconds;
        }
    }
}
