// Stand-in for the number and time helpers of the mpv wrapper library (libmpv.Extensions), which is not
// part of this program's source. Written from the callers in src/.
using System;
using System.Globalization;

namespace libmpv.Extensions
{
    public static class NumberExtensions
    {
        /// <summary>Equal within a millionth (screen positions and opacities).</summary>
        public static bool AboutEquals(this double value, double other) => Math.Abs(value - other) < 1e-6;

        /// <summary>Unix seconds as local date and time, e.g. "2025-01-31 18:00:00".</summary>
        public static string ParseUnixTimestampToString(this long seconds) =>
            DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    public static class UnixtimeExtensions
    {
        public static DateTime UtcNow => DateTime.UtcNow;

        public static long UnixTimestamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static class FastNumber
    {
        /// <summary>The whole number in the text, or 0 when there is none.</summary>
        public static long ParseLong(string value) =>
            long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? number : 0L;
    }
}
