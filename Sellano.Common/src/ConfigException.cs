using System;

namespace Sellano.Common
{
    /// <summary>
    /// A configuration or login problem to show to the user as it is.
    /// </summary>
    public class ConfigException : Exception
    {
        public ConfigException(string message) : base(message)
        {
        }
    }
}
