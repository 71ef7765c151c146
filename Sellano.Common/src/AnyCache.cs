using System;
using System.Collections.Generic;

namespace Sellano.Common
{
    /// <summary>
    /// Get-or-create cache: a key seen for the first time gets the factory's value, which is kept and
    /// returned for that key from then on. Safe to use from several threads.
    /// </summary>
    public class AnyCache<TKey, TValue>
    {
        private readonly Func<TKey, TValue> _factory;
        private readonly Dictionary<TKey, TValue> _entries = new Dictionary<TKey, TValue>();

        public AnyCache(Func<TKey, TValue> factory)
        {
            _factory = factory;
        }

        public TValue GetEntry(TKey key)
        {
            lock (_entries)
            {
                TValue value;
                if (!_entries.TryGetValue(key, out value))
                {
                    value = _factory(key);
                    _entries[key] = value;
                }
                return value;
            }
        }
    }
}
