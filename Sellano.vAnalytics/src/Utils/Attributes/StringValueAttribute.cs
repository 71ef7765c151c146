/*
 * Attaches a fixed piece of text to a code element, such as an enum field, for
 * EnumExtension.GetStringValue to read back.
 */
using System;

namespace Sellano.vAnalytics.Utils.Attributes
{
    public class StringValueAttribute : System.Attribute
    {
        private string _value;

        public StringValueAttribute(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
