using System;

namespace Sellano.Common
{
    /// <summary>
    /// Carries the connection settings the user entered, e.g. to test the connection with them.
    /// </summary>
    public class ConfigEventArgs : EventArgs
    {
        public ConfigEventArgs(R2Config config)
        {
            Config = config;
        }

        public R2Config Config { get; private set; }
    }
}
