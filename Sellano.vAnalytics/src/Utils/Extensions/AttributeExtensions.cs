/*
 * Reads the first matching attribute on a type, inherited ones included, and maps it through a
 * selector; a type without it yields default, such as null.
 */
namespace Sellano.vAnalytics.Utils.Extensions {
    using System;
    using System.Linq;

    public static class AttributeExtensions {
        public static TValue GetAttributeValue<TAttribute, TValue>(this Type type, Func<TAttribute, TValue> valueSelector) where TAttribute : Attribute {
            TAttribute attribute = type.GetCustomAttributes(typeof(TAttribute), true).FirstOrDefault() as TAttribute;

            if (attribute != null) {
                return valueSelector.Invoke(attribute);
            }

            return default(TValue);
        }
    }
}
