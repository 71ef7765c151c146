/*
 * Extends string to parse an enum member name without regard to case, returning a caller-chosen
 * fallback when parsing fails.
 */
using System;

namespace Sellano.vAnalytics.Utils
{
    public static class EnumUtil
    {
        public static T GetEnumValue<T>(this string str, T defaultValue = default(T)) where T : struct, IConvertible
        {
            Type type = typeof(T);

            // The struct and IConvertible constraint still accepts types like int, so this runtime
            // check is what limits T to enums.
            if (!type.IsEnum)
            {
                throw new Exception("T must be an Enumeration type.");
            }

            T parsed;

            if (Enum.TryParse(str, true, out parsed))
                return parsed;

            return defaultValue;
        }
    }
}
