/*
 * Maps an enum value to the text of its StringValueAttribute, falling back to the value's
 * ToString() name. Attributes that are found are cached in a static Hashtable keyed by the boxed
 * enum value, so values from different enum types with the same number do not collide.
 */
using System;
using System.Collections;
using System.Reflection;
using Sellano.vAnalytics.Utils.Attributes;

namespace Sellano.vAnalytics.Utils.Extensions
{
    public static class EnumExtension
    {
        /// <summary>
        /// Holds only values that carry the attribute, and entries are never removed; values
        /// without it are looked up by reflection on every call.
        /// </summary>
        private static Hashtable _stringValues = new Hashtable();
        public static string GetStringValue(this System.Enum value)
        {
            // Get the type
            string stringValue = value.ToString();
            Type type = value.GetType();
            if (_stringValues.ContainsKey(value))
            {
                stringValue = (_stringValues[value] as StringValueAttribute).Value;
            }
            else
            {
            
                // Get fieldinfo for this type
                FieldInfo fieldInfo = type.GetField(value.ToString());
                // GetField finds nothing when ToString() is not a single declared member name. An
                // undefined number such as 99, or a combined flags value such as "A, B", is
                // therefore returned as plain text.
                if (fieldInfo == null)
                    return stringValue;

                // Get the stringvalue attributes
                StringValueAttribute[] attributes =
                    fieldInfo.GetCustomAttributes(typeof (StringValueAttribute), false) as StringValueAttribute[];

                // Return the first if there was a match.
                if (attributes.Length > 0)
                {
                    _stringValues.Add(value, attributes[0]);
                    stringValue = attributes[0].Value;
                }
                
            }
            return stringValue;
        }
    }
}
