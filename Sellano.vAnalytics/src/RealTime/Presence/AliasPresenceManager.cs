/*
 * Combines each address's per-system presence reports into one status, held in a single
 * process-wide instance. ReportStatusChange stores a system's report under its address and
 * recomputes that address's combined status with CalculatePresenceStatus. It then caches the
 * result and raises OnAliasPresenceStatusChange only when the result differs from the cached
 * value. Status reads that cached value, and RelevantAddresses passes straight through to
 * EndpointPresenceManager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Sellano.vAnalytics.RealTime.Presence
{
    public class AliasPresenceManager
    {
        /// <summary>
        /// Combined status per address, as last computed by ReportStatusChange.
        /// </summary>
        private readonly ConcurrentDictionary<string, PresenceStatus> _aliasState = new ConcurrentDictionary<string, PresenceStatus>();
        /// <summary>
        /// Per address, the last status reported by each sysId; it is read and written only while
        /// locked on itself.
        /// </summary>
        private readonly Dictionary<string, Dictionary<long, PresenceStatus>> _allStates = new Dictionary<string, Dictionary<long, PresenceStatus>>();

        public static AliasPresenceManager Instance
        {
            get
            {
                return SingletonInstance;
            }
        }

        private static readonly AliasPresenceManager SingletonInstance = new AliasPresenceManager();

        public delegate void AliasPresenceStatusChange(string address, PresenceStatus status);

        public event AliasPresenceStatusChange OnAliasPresenceStatusChange;

        private AliasPresenceManager()
        {

        }

        public IEnumerable<string> RelevantAddresses
        {
            get
            {
                return EndpointPresenceManager.Instance.RelevantAddresses;
            }
        }

        public void ReportStatusChange(long sysId, string address, PresenceStatus status)
        {
            lock (_allStates)
            {
                // Captured before the update so the change check has something to compare with; an
                // address never seen before counts as None.
                PresenceStatus originalState = _aliasState.ContainsKey(address) ? _aliasState[address] : PresenceStatus.None;
                lock (_allStates)
                {
                    if (!_allStates.ContainsKey(address))
                    {
                        _allStates[address] = new Dictionary<long, PresenceStatus>();
                    }

                    // A later report from the same sysId overwrites its earlier one rather than
                    // adding another entry.
                    _allStates[address][sysId] = status;
                }

                lock (_aliasState)
                {
                    var finalState = _aliasState[address] = CalculatePresenceStatus(address);
                    if (originalState != finalState)
                    {
                        if (OnAliasPresenceStatusChange != null)
                        {
                            // Handlers run synchronously on the reporting thread, inside both
                            // locks.
                            OnAliasPresenceStatusChange(address, finalState);
                        }
                    }
                }
            }
        }

        private PresenceStatus CalculatePresenceStatus(string address)
        {
            PresenceStatus finalResult = PresenceStatus.None;

            if (!_allStates.ContainsKey(address))
            {
                return finalResult;
            }

            // Any InCall report wins at once, whatever the order of reports; otherwise the highest
            // enum value among the reports is kept.
            foreach (var individualState in _allStates[address].Values)
            {
                if (individualState == PresenceStatus.InCall)
                {
                    return individualState; // a Room can't be in multiple calls at once, there is no T-split.
                }

                finalResult = (PresenceStatus)Math.Max((int)finalResult, (int)individualState);
            }

            return finalResult;
        }

        public PresenceStatus Status(string address)
        {
            // A null key would make the dictionary lookup throw, so null and empty addresses
            // return None before any lookup.
            if (String.IsNullOrEmpty(address))
            {
                return PresenceStatus.None;
            }
            // Read without a lock: ReportStatusChange raises its event while holding its locks, so
            // a lock here would deadlock with a thread that holds a handler's lock and asks this.
            return _aliasState.ContainsKey(address) ? _aliasState[address] : PresenceStatus.None;
        }
    }
}
