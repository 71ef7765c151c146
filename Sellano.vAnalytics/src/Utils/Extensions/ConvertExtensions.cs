/*
 * Converts any object to T with Convert.ChangeType, converting to the underlying type when T is
 * Nullable. To throws InvalidCastException on failure, while ToOrDefault returns default(T).
 */
using System;

namespace Sellano.vAnalytics.Utils.Extensions
{
    public static class ConvertExtensions
    {
        private static T To<T>(this object @object, bool returnDefaultOnException)
        {
            var type = typeof(T);
            var nullableType = Nullable.GetUnderlyingType(type);
            // Null into a nullable target returns null at once, because the conversion below
            // targets the underlying type.
            if (@object == null && nullableType != null)
            {
                return default(T);
            }

            try
            {
                // Example: "42".To<int?>() converts to Int32 and returns 42 as an int?.
                return (T) Convert.ChangeType(@object, nullableType ?? type);
            }
            catch (Exception exception)
            {
                // Null input for a non-nullable value type also ends up here, because ChangeType throws, so
                // ToOrDefault gives default(T) for it.
                if (returnDefaultOnException)
                {
                    return default(T);
                }
                // For int? the message reads "Nullable`1 of Int32"; for int it reads just "Int32".
                var message = type.Name;
                if (nullableType != null)
                {
                    message += " of " + nullableType.Name;
                }
                throw new InvalidCastException("Object can't be cast to " + message, exception);
            }
        }

        public static T To<T>(this object @object)
        {
            return To<T>(@object, false);
        }

        public static T ToOrDefault<T>(this object @object)
        {
            return To<T>(@object, true);
        }
    }
}
