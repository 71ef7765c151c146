/*
 * Filters a time-zone collection to the zones whose base UTC offset equals the given offset,
 * always drops zones whose Id starts with "UTC", and throws when nothing is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sellano.vAnalytics.Utils.Extensions
{
    public static class TimezoneExtensions
    {
        public static IEnumerable<TimeZoneInfo> ByOffset(
            this ReadOnlyCollection<TimeZoneInfo> systemTimezones,
            TimeSpan? tzOffset)
        {
            IEnumerable<TimeZoneInfo> timeZoneInfos = systemTimezones;

            if (tzOffset.HasValue)
            {
                // BaseUtcOffset ignores daylight saving, so a zone at +01:00 standard time matches
                // +01:00 all year; a null offset skips this filter.
                timeZoneInfos = timeZoneInfos.Where(row => row.BaseUtcOffset.Equals(tzOffset.Value));
            }

            timeZoneInfos = timeZoneInfos.Where(row => !row.Id.StartsWith("UTC"));

            // The filters are lazy; Any() runs them once, and the returned sequence runs them
            // again each time it is enumerated.
            if (!timeZoneInfos.Any())
            {
                throw new ArgumentNullException("Couldn\'t get the list of time zones for specified time span");
            }
            return timeZoneInfos;
        }
    }
}
