using System;
using System.Collections.Generic;
using NLog;

namespace Sellano.Common
{
    /// <summary>
    /// String-keyed cache filled by its user and refreshed in explicit passes: RefreshAll replaces each
    /// live entry with the refresher's result. An entry not set or refreshed for the given number of
    /// seconds has expired and reads as absent. Safe to use from several threads; the refresher runs
    /// outside the cache's own lock, so it may read or remove entries itself.
    /// </summary>
    public class SimpleCache<T>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private class Entry
        {
            public T Value;
            public DateTime Updated;
        }

        private readonly Func<string, T> _refresher;
        private readonly TimeSpan _ttl;
        private readonly string _name;
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        /// <param name="refresher">Returns the new value of a key.</param>
        /// <param name="ttlSeconds">Seconds an entry lives after it was last set or refreshed.</param>
        /// <param name="name">Name of the cache in log messages.</param>
        public SimpleCache(Func<string, T> refresher, int ttlSeconds, string name)
        {
            _refresher = refresher;
            _ttl = TimeSpan.FromSeconds(ttlSeconds);
            _name = name;
        }

        private bool IsLive(Entry entry, DateTime now)
        {
            return now - entry.Updated < _ttl;
        }

        /// <summary>
        /// The value of a live entry, default (null) when absent or expired; never calls the refresher.
        /// </summary>
        public T GetEntryWithoutSet(string key)
        {
            lock (_entries)
            {
                Entry entry;
                return _entries.TryGetValue(key, out entry) && IsLive(entry, DateTime.UtcNow) ? entry.Value : default(T);
            }
        }

        public void SetEntry(string key, T value)
        {
            lock (_entries)
            {
                _entries[key] = new Entry { Value = value, Updated = DateTime.UtcNow };
            }
        }

        public void RemoveEntry(string key)
        {
            lock (_entries)
            {
                _entries.Remove(key);
            }
        }

        /// <summary>
        /// Drops expired entries and refreshes the others. An entry removed or set again while its
        /// refresher runs keeps that change. A refresher exception ends the pass.
        /// </summary>
        public void RefreshAll()
        {
            List<KeyValuePair<string, Entry>> live = new List<KeyValuePair<string, Entry>>();
            lock (_entries)
            {
                DateTime now = DateTime.UtcNow;
                foreach (KeyValuePair<string, Entry> pair in _entries)
                {
                    if (IsLive(pair.Value, now))
                        live.Add(pair);
                }
                int expired = _entries.Count - live.Count;
                if (expired > 0)
                {
                    _entries.Clear();
                    foreach (KeyValuePair<string, Entry> pair in live)
                        _entries.Add(pair.Key, pair.Value);
                    Logger.Debug("Cache {0}: {1} expired entries dropped", _name, expired);
                }
            }

            Logger.Trace("Cache {0}: refreshing {1} entries", _name, live.Count);
            foreach (KeyValuePair<string, Entry> pair in live)
            {
                T value = _refresher(pair.Key);
                lock (_entries)
                {
                    Entry entry;
                    if (_entries.TryGetValue(pair.Key, out entry) && entry == pair.Value)
                    {
                        entry.Value = value;
                        entry.Updated = DateTime.UtcNow;
                    }
                }
            }
        }
    }
}
