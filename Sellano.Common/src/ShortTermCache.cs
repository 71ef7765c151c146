using System;
using System.Collections.Generic;

namespace Sellano.Common
{
    /// <summary>
    /// Read-through cache: GetEntry serves a value loaded less than Ttl seconds ago, otherwise it
    /// loads the value again. Safe to use from several threads.
    /// </summary>
    public class ShortTermCache<TKey, TValue>
    {
        private class Entry
        {
            public TValue Value;
            public DateTime Loaded;
        }

        private readonly Func<TKey, TValue> _loader;
        private readonly Dictionary<TKey, Entry> _entries = new Dictionary<TKey, Entry>();

        /// <summary>
        /// Seconds a loaded value is served.
        /// </summary>
        public int Ttl { get; set; }

        public ShortTermCache(Func<TKey, TValue> loader)
        {
            _loader = loader;
        }

        /// <summary>
        /// The cached value while it is fresh, else the loader's. A loader exception reaches the
        /// caller and nothing is cached.
        /// </summary>
        public TValue GetEntry(TKey key)
        {
            lock (_entries)
            {
                Entry entry;
                if (_entries.TryGetValue(key, out entry) && entry.Loaded.AddSeconds(Ttl) > DateTime.UtcNow)
                    return entry.Value;
            }

            TValue value = _loader(key);
            lock (_entries)
            {
                _entries[key] = new Entry { Value = value, Loaded = DateTime.UtcNow };
            }
            return value;
        }
    }
}
