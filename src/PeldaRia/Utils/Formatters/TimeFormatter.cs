using System;
using System.Globalization;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Formats a time in seconds. Parts smaller than the style shows are cut off (12.9 s is "12"), and a
    /// negative time gets a leading "-". Styles:
    /// Style1 "1:02:03" (hours always), Style4 whole seconds "75",
    /// Style12 a signed gap "+0:12" / "+1:02:03", Style13 a result with tenths "2:03.4" / "1:02:03.4",
    /// Style14 a countdown "01:02:03", with days when a day or more away "2d 01:02:03".
    /// </summary>
    public static class TimeFormatter
    {
        public static string Format(this double seconds, TimeFormat format = TimeFormat.Style1)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
                return "-";

            string sign = seconds < 0 ? "-" : "";
            long tenths = (long)Math.Floor(Math.Abs(seconds) * 10 + 1e-6);
            long totalSeconds = tenths / 10;
            long hours = totalSeconds / 3600;
            long minutes = totalSeconds / 60 % 60;
            long secs = totalSeconds % 60;

            switch (format)
            {
                case TimeFormat.Style1:
                    return sign + Invariant($"{hours}:{minutes:00}:{secs:00}");
                case TimeFormat.Style4:
                    return sign + totalSeconds.ToString(CultureInfo.InvariantCulture);
                case TimeFormat.Style12:
                    return (seconds < 0 ? "-" : "+") + HoursIfAny(hours, minutes, secs);
                case TimeFormat.Style13:
                    return sign + HoursIfAny(hours, minutes, secs) + "." + (tenths % 10).ToString(CultureInfo.InvariantCulture);
                case TimeFormat.Style14:
                    long days = hours / 24;
                    string clock = Invariant($"{hours % 24:00}:{minutes:00}:{secs:00}");
                    return sign + (days > 0 ? Invariant($"{days}d ") : "") + clock;
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, "Time format not supported");
            }
        }

        private static string HoursIfAny(long hours, long minutes, long secs)
        {
            return hours > 0 ? Invariant($"{hours}:{minutes:00}:{secs:00}") : Invariant($"{minutes}:{secs:00}");
        }

        private static string Invariant(FormattableString text)
        {
            return FormattableString.Invariant(text);
        }
    }
}
