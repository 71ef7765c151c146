/*
 * Polls a DMA system through a DmaAdapter and returns its summary data plus a current call count,
 * while pushing presence changes and call details out as side effects. Each GetRealTimeData call
 * first compares alias presence with the previous poll and reports only the differences. It then
 * fetches the active calls, diffs their IDs against the last poll, and uploads either a full key
 * frame or a delta of new calls. Pending new and dropped calls are kept across polls until an
 * upload succeeds, so the instance holds state and expects to be polled repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.RealTime.Presence;
using Sellano.vAnalytics.VAS;
using System.Collections;


namespace Sellano.vAnalytics.RealTime
{
    public sealed class DmaRealTimeCollector : RealTimeCollector
    {
        private const string ConnInfoKeyProtocol = "Protocol";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Calls seen for the first time but not yet uploaded; the list is cleared only after a
        /// successful upload.
        /// </summary>
        private readonly List<ActiveCall> _newCalls = new List<ActiveCall>();
        /// <summary>
        /// IDs that disappeared since an earlier poll and have not yet been reported; any entry
        /// here forces the next upload to be a key frame.
        /// </summary>
        private readonly List<string> _droppedCallIds = new List<string>();
        private readonly DmaAdapter _dmaAdapter;

        /// <summary>
        /// IDs active at the previous poll, which is the baseline CalculateDelta diffs against.
        /// </summary>
        private List<string> _activeCallIds = new List<string>();
        private List<ActiveCall> _activeCalls;
        /// <summary>
        /// Presence by address from the previous poll; it stays null until the first poll finishes.
        /// </summary>
        private IDictionary<string, PresenceStatus> _endpoints;

        /// <summary>
        /// Starts at DateTime.MinValue, so the elapsed-time test for a key frame passes on the
        /// first poll.
        /// </summary>
        private DateTime _timeLastKeyFrameUpload;

        internal DmaRealTimeCollector(ViSystem system) : base(system)
        {
            // The adapter is created only when real-time collection is enabled, and
            // GetRealTimeData relies on it existing.
            if (RtEnabled)
            {
                IDictionary<string, string> connInfoData = StringDataUtil.DecomposeData(system.connInfo);
                // Protocol comes from the decomposed connInfo and defaults to HTTPS; only an
                // exact, case-sensitive "HTTP" value selects plain http, and slashes are trimmed
                // from both ends of the host before the scheme is prefixed.
                string protocol = connInfoData.ContainsKey(ConnInfoKeyProtocol) ? connInfoData[ConnInfoKeyProtocol] : "HTTPS";
                string url = (protocol.Equals("HTTP")   // URI scheme is case-insensitive (rfc3986)
                    ? "http://"
                    : "https://") + system.host.Trim('/');

                _dmaAdapter = new DmaAdapter(url, system.username, system.password);
            }
        }

        /// <exception cref="Exception">Thrown when there is a problem communicating with the endpoint.</exception>
        public override IDictionary<string, object> GetRealTimeData()
        {
            IDictionary<string, object> data = _dmaAdapter.GetSummaryData();
            // Presence is processed before calls; an exception from either one propagates, and no
            // data is returned for this poll.
            ProcessPresenceInfo();
            ProcessActiveCalls();
            // ProcessActiveCalls sets _activeCalls, and CallNow is added only when the adapter
            // returned a list.
            if (_activeCalls != null)
            {
                data["CallNow"] = _activeCalls.Count;
            }
            return data;
        }

        /// <summary>
        /// Diffs this poll's call IDs against the previous poll. Example: previous {A, B} and now
        /// {B, C} queues C as new, finds B, queues A as dropped, and makes {B, C} the new baseline.
        /// The baseline moves on even if the later upload fails, so a queued new call is never
        /// queued twice.
        /// </summary>
        private void CalculateDelta()
        {
            if (_activeCalls != null)
            {
                var foundIds = new List<string>();
                _activeCalls.ForEach(call =>
                {
                    if (!_activeCallIds.Contains(call.Id))
                    {
                        _newCalls.Add(call);
                    }
                    else
                    {
                        foundIds.Add(call.Id);
                    }
                }); // New Calls TO BE added.
                _activeCallIds.ForEach(x =>
                {
                    // The Contains check stops an ID from being queued twice while earlier drops
                    // are still unsent.
                    if (!foundIds.Contains(x) && !_droppedCallIds.Contains(x))
                    {
                        _droppedCallIds.Add(x);
                    }
                }); // Need to be dropped.
                _activeCallIds = _activeCalls.Select(x => x.Id).ToList(); // Remember what calls were active.
            }
            else
            {
                // When the adapter returns no call list, every previously active call is treated
                // as dropped.
                _activeCallIds.ForEach(x =>
                {
                    if (!_droppedCallIds.Contains(x))
                    {
                        _droppedCallIds.Add(x);
                    }
                });
                _activeCallIds.Clear();
            }
        }

        private void ProcessPresenceInfo()
        {
            IEnumerable<string> relevantAliases = AliasPresenceManager.Instance.RelevantAddresses;
            // reducing allocation of huge lists and favoring chunks where possible
            IList<string> addresses = relevantAliases as IList<string> ?? relevantAliases.ToList();
            List<DmaEndpoint> endpoints = _dmaAdapter.GetEndpoints(addresses);
            // ToDictionary throws ArgumentException if two endpoints report the same alias.
            var lutAliasStatus = endpoints.ToDictionary(endpoint => endpoint.Alias, endpoint => endpoint.Status);
            var statusByAddress = new Dictionary<string, PresenceStatus>();
            foreach (var address in addresses)
            {
                // An address with no matching endpoint defaults to NotAvailable.
                PresenceStatus status = PresenceStatus.NotAvailable;
                foreach (var alias in lutAliasStatus.Keys)
                {
                    // Need to consider the case where Alias of an endpoint is "123@100.100.100.100" rather than "sip:123@100.100.100.100"
                    var bareAlias = DmaAdapter.TreatAddress(DmaAdapter.TreatAddress(alias, "h323:"), "sip:");
                    // Matching is case-insensitive against either the raw alias or the alias after
                    // TreatAddress is applied for "h323:" and then "sip:". The first matching
                    // alias wins, and every address scans all aliases.
                    if (address.Equals(alias, StringComparison.CurrentCultureIgnoreCase)
                        || address.Equals(bareAlias, StringComparison.CurrentCultureIgnoreCase)
                        )
                    {
                        status = lutAliasStatus[alias];
                        break;
                    }
                }
                statusByAddress[address] = status;
            }
            // Diffs against the previous map before replacing it; on the first poll the previous
            // map is null, so every address is reported as new.
            DoChangeDetection(statusByAddress, _endpoints);
            _endpoints = statusByAddress;
        }


        /// <summary>
        /// Reports three groups in this order: addresses new since the last poll, addresses whose
        /// status changed, and addresses no longer present. Addresses no longer present are
        /// reported as None. Unchanged addresses are not reported. Works on
        /// copies, so neither map passed in is modified.
        /// </summary>
        private void DoChangeDetection(IDictionary<string, PresenceStatus> curr, IDictionary<string, PresenceStatus> prev)
        {
            var currCopy = new Dictionary<string, PresenceStatus>(curr);
            var prevCopy = prev != null ? new Dictionary<string, PresenceStatus>(prev) : new Dictionary<string, PresenceStatus>();
            var updated = new Dictionary<string, PresenceStatus>(); // Track those with updated values

            // Each address present in both maps is removed from both copies, leaving only new
            // addresses in currCopy and vanished ones in prevCopy. Example: prev {a: X, b: Y} and
            // curr {b: Z, c: W} report c as W, then b as Z, then a as None.
            if (prev != null )
            {
                foreach (KeyValuePair<string, PresenceStatus> pKvp in prev)
                {
                    PresenceStatus updatedStatus;
                    if (currCopy.TryGetValue(pKvp.Key, out updatedStatus))
                    {
                        currCopy.Remove(pKvp.Key);
                        prevCopy.Remove(pKvp.Key);
                        if (!updatedStatus.Equals(pKvp.Value))
                        {
                            updated[pKvp.Key] = updatedStatus;
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, PresenceStatus> kvp in currCopy)
            {
                AliasPresenceManager.Instance.ReportStatusChange(System.id, kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<string, PresenceStatus> kvp in updated)
            {
                AliasPresenceManager.Instance.ReportStatusChange(System.id, kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<string, PresenceStatus> kvp in prevCopy)
            {
                AliasPresenceManager.Instance.ReportStatusChange(System.id, kvp.Key, PresenceStatus.None);
            }
        }

        /// <exception cref="Exception">Thrown when unable to communicate to the endpoint.</exception>
        private void ProcessActiveCalls()
        {
            // Communication failures from this fetch propagate to GetRealTimeData.
            _activeCalls = _dmaAdapter.GetActiveCalls();
            CalculateDelta();
            // A drop forces a key frame because a delta frame carries only added calls.
            bool droppedCalls = _droppedCallIds.Any(); // new call(s) OR dropped call(s) -> send new keyframe 
            var currentDetail = ConstructActiveCallsDetail(droppedCalls);
            // Null means no drop, no new call and no key frame due, so nothing is sent and the
            // pending lists stay as they are.
            if (currentDetail == null)
            {
                return;
            }
            try // Send out REALTIME Data.
            {
                Helper.UploadRealTimeSystemDoc(currentDetail.ToJson());
            }
            catch (Exception e)
            {
                // On failure the pending new and dropped calls are kept and the key-frame time is
                // not advanced, so the next poll retries with them.
                Logger.Error(e, @"Unable to send active calls data for DMA system {0} #{1}", System.name, System.id);
                return;
            }
            _newCalls.Clear();
            _droppedCallIds.Clear();
            // Only "detail-key" frames restart the key-frame interval; delta frames leave it
            // running.
            if (currentDetail.Type.ToLower().Contains("key"))
            {
                _timeLastKeyFrameUpload = DateTime.Now;
            }
        }

        /// <summary>
        /// Chooses a full key frame when the interval has elapsed or a call dropped, and otherwise
        /// a delta of the queued new calls. For example, 3 active calls with 1 new give CallsNow 3
        /// and one entry in Calls.
        /// </summary>
        private ActiveCallsDetail ConstructActiveCallsDetail(bool droppedCalls)
        {
            // Updated Keyframe.
            if (DateTime.Now - _timeLastKeyFrameUpload >= IntervalSendKeyFrame || droppedCalls)
                return ConstructKeyFrame(_activeCalls);
            // Updated Deltaframe (send if there are new calls only.).
            if (_newCalls.Any())
                return new ActiveCallsDetail
                {
                    Id = System.id,
                    Type = "detail-delta",
                    CallsNow = _activeCalls.Count,
                    Calls = _newCalls.ToArray() // Since it might allow for multiple new calls.
                };
            return null; // Nothing changed..no need to send any updates.
        }

        /// <summary>
        /// Carries every currently active call rather than only the new ones.
        /// </summary>
        private ActiveCallsDetail ConstructKeyFrame(List<ActiveCall> currentActiveCalls)
        {
            return new ActiveCallsDetail
            {
                Id = System.id,
                Type = "detail-key",
                CallsNow = currentActiveCalls.Count,
                Calls = currentActiveCalls.ToArray()
            };
        }
    }
}
