/*
 * Provides a string helper that strips everything up to and including the first separator.
 */
using System;
using Sellano.vAnalytics.RealTime.Presence;

namespace Sellano.vAnalytics.RealTime
{
    public static class Extensions
    {
        public static string RemovePrefix(this string value, string separator)
        {
            if (string.IsNullOrWhiteSpace(value) || value.IndexOf(separator, StringComparison.InvariantCultureIgnoreCase) < 0) return value;
            var index = value.IndexOf(separator, StringComparison.InvariantCultureIgnoreCase);
            // With ":", "sip:" gives an empty string, "sip:a" gives "a", and text without ":" is
            // returned unchanged.
            if (index == value.Length - 1) return string.Empty;
            return value.Substring(index + 1);
        }
    }
}
