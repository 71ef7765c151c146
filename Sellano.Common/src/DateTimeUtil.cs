using System;
using System.Globalization;

namespace Sellano.Common
{
    /// <summary>
    /// UTC date helpers. Every result has DateTimeKind.Utc.
    /// </summary>
    public static class DateTimeUtil
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Parses the text with the invariant culture. A text with an offset or a "Z" is converted
        /// to UTC; a text without one is taken as UTC already. Malformed text throws
        /// FormatException.
        /// </summary>
        public static DateTime ParseAsUtc(this string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture,
                                  DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// A local time is converted to UTC; an unspecified one is marked as UTC unchanged.
        /// </summary>
        public static DateTime DateTimeAsUtc(this DateTime value)
        {
            switch (value.Kind)
            {
                case DateTimeKind.Local:
                    return value.ToUniversalTime();
                case DateTimeKind.Unspecified:
                    return DateTime.SpecifyKind(value, DateTimeKind.Utc);
                default:
                    return value;
            }
        }

        /// <summary>
        /// The UTC time of a Unix timestamp in milliseconds, e.g. "1500000000000" gives
        /// 2017-07-14T02:40:00Z.
        /// </summary>
        public static DateTime ConvertUnixTimeStamp(string unixTime)
        {
            return UnixEpoch.AddMilliseconds(double.Parse(unixTime, CultureInfo.InvariantCulture));
        }
    }
}
