using System.Collections.Generic;

namespace Sellano.Common
{
    public static class ConfigUtil
    {
        /// <summary>
        /// Stores a config key/value pair; a key met again takes the later value, a null key is
        /// skipped.
        /// </summary>
        public static void AddToHash(IDictionary<string, string> map, string key, string value)
        {
            if (key != null)
            {
                map[key] = value;
            }
        }
    }
}
