using System;
using System.Globalization;

namespace PrileTia.Endgods.Util
{
    /// <summary>
    /// Extension methods used across the shared code.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Round-trip ISO 8601 form in UTC with all seven fraction digits, for example
        /// 2016-03-01T10:00:00.0000000Z. Token digests are made from this text, so parsing it
        /// back (here or by Json.NET) and writing it again gives the same string.
        /// </summary>
        private const string Iso8601Format = "yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'";

        public static int Clamp(this int value, int min, int max)
        {
            return Utilities.Clamp(value, min, max);
        }

        public static float Clamp(this float value, float min, float max)
        {
            return Utilities.Clamp(value, min, max);
        }

        /// <summary>
        /// Local times are converted to UTC first; unspecified ones are taken as local, as
        /// DateTime.ToUniversalTime does.
        /// </summary>
        public static string ToIso8601String(this DateTime date)
        {
            return date.ToUniversalTime().ToString(Iso8601Format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads any ISO 8601 date and returns it as UTC.
        /// </summary>
        public static DateTime FromIso8601String(this string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
