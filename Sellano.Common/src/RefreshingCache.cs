using System;
using System.Collections.Generic;

namespace Sellano.Common
{
    /// <summary>
    /// Keyed cache whose entries are re-fetched in the background: each Refresh call passes every
    /// entry not refreshed for Ttl seconds, with its current value, to the refresher and keeps the
    /// result. Safe to use from several threads; the refresher runs outside the cache's own lock, so
    /// it may call back into the cache (e.g. Clear its key) and callers may lock on the cache object.
    /// </summary>
    public class RefreshingCache<TKey, TValue>
    {
        private class Entry
        {
            public TValue Value;
            public DateTime Refreshed;
        }

        private readonly Func<TKey, TValue, TValue> _refresher;
        private readonly Dictionary<TKey, Entry> _entries = new Dictionary<TKey, Entry>();

        /// <summary>
        /// Seconds between two refreshes of an entry; 10 by default.
        /// </summary>
        public int Ttl { get; set; }

        /// <param name="refresher">Given a key and its cached value (default on a miss), returns the new value.</param>
        public RefreshingCache(Func<TKey, TValue, TValue> refresher)
        {
            _refresher = refresher;
            Ttl = 10;
        }

        /// <summary>
        /// The cached value; on a miss the refresher fetches it (with a default current value) and it
        /// is cached.
        /// </summary>
        public TValue GetEntry(TKey key)
        {
            Entry entry;
            lock (_entries)
            {
                if (_entries.TryGetValue(key, out entry))
                    return entry.Value;
            }

            TValue value = _refresher(key, default(TValue));
            lock (_entries)
            {
                // A value Set by another thread meanwhile wins.
                if (_entries.TryGetValue(key, out entry))
                    return entry.Value;
                _entries[key] = new Entry { Value = value, Refreshed = DateTime.UtcNow };
            }
            return value;
        }

        /// <summary>
        /// Adds or replaces an entry; it is next refreshed Ttl seconds from now.
        /// </summary>
        public void Set(TKey key, TValue value)
        {
            lock (_entries)
            {
                _entries[key] = new Entry { Value = value, Refreshed = DateTime.UtcNow };
            }
        }

        /// <summary>
        /// Removes one key, which stops its refreshing.
        /// </summary>
        public void Clear(TKey key)
        {
            lock (_entries)
            {
                _entries.Remove(key);
            }
        }

        /// <summary>
        /// Refreshes every entry older than Ttl seconds. A refresher exception ends the pass; the
        /// entries not reached stay due for the next one.
        /// </summary>
        public void Refresh()
        {
            List<KeyValuePair<TKey, Entry>> due = new List<KeyValuePair<TKey, Entry>>();
            lock (_entries)
            {
                DateTime limit = DateTime.UtcNow.AddSeconds(-Ttl);
                foreach (KeyValuePair<TKey, Entry> pair in _entries)
                {
                    if (pair.Value.Refreshed <= limit)
                        due.Add(pair);
                }
            }

            foreach (KeyValuePair<TKey, Entry> pair in due)
            {
                TValue current;
                lock (_entries)
                {
                    pair.Value.Refreshed = DateTime.UtcNow;
                    current = pair.Value.Value;
                }

                TValue value = _refresher(pair.Key, current);
                lock (_entries)
                {
                    // An entry cleared or Set again meanwhile is left as it is now.
                    Entry entry;
                    if (_entries.TryGetValue(pair.Key, out entry) && entry == pair.Value)
                        entry.Value = value;
                }
            }
        }
    }
}
