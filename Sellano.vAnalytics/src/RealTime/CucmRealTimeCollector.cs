/*
 * Collects real-time call data and presence from a CUCM adapter for one system. The adapter's
 * status-change events update presence and track which devices entered or left calls, queuing each
 * newly started call under a lock on _devicesInCall. Each GetRealTimeData poll refreshes the
 * active call list and picks either a full key frame or a delta of queued calls. It uploads that
 * frame and trims the queues only after the upload succeeds, then returns the adapter's status
 * dictionary as summary data.
 */
namespace Sellano.vAnalytics.RealTime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NLog;
    using Sellano.vAnalytics.RealTime.Presence;
    using Sellano.vAnalytics.VAS;

    public sealed class CucmRealTimeCollector : RealTimeCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly List<ActiveCall> _newCalls = new List<ActiveCall>();
        private List<ActiveCall> _activeCalls;
        private CucmAdapter _adapter;
        private HashSet<string> _devicesInCall = new HashSet<string>();
        private HashSet<string> _devicesNoLongerInCall = new HashSet<string>();
        private DateTime _timeLastKeyFrameUpload;

        public CucmRealTimeCollector(ViSystem system) : base(system)
        {
            // When real-time is disabled no adapter is created or subscribed, so _adapter stays
            // null.
            if (!RtEnabled) return;

            Initialize();
        }

        public override IDictionary<string, object> GetRealTimeData()
        {
            ProcessActiveCalls();
            return ProcessSummaryData();
        }

        private IDictionary<string, object> ProcessSummaryData()
        {
            return _adapter.GetStatus();
        }

        private void Initialize()
        {
            _adapter = new CucmAdapter(System);
            // Every relevant address is first reported NotAvailable, giving presence a baseline
            // until device events say otherwise.
            InitializePresenceInfo();

            // Subscribing before _adapter.Initialize means status changes raised during
            // initialization still reach the handler.
            _adapter.OnStatusChange += _adapter_OnStatusChange;
            _adapter.Initialize();
        }

        private void InitializePresenceInfo()
        {
            var relevantAddresses = AliasPresenceManager.Instance.RelevantAddresses;
            foreach (var address in relevantAddresses)
            {
                AliasPresenceManager.Instance.ReportStatusChange(System.id, address, PresenceStatus.NotAvailable);
            }
        }

        private void ProcessPresenceInfo(CucmAdapter.Device device)
        {
            AliasPresenceManager.Instance.ReportStatusChange(System.id, device.Id, device.Status);
        }

        private void _adapter_OnStatusChange(CucmAdapter.Device device)
        {
            // This lock also guards _newCalls and _devicesNoLongerInCall, the same object
            // ProcessActiveCalls locks on.
            lock (_devicesInCall)
            {
                // if device is relevant, feed the updated status into Presence module
                if (_adapter.IsRelevant(device))
                {
                    ProcessPresenceInfo(device);
                }

                if (device.Status == PresenceStatus.InCall)
                {
                    // Only the transition into a call queues it, so repeated InCall events for one
                    // device queue its call once.
                    if (!_devicesInCall.Contains(device.Id))
                    {
                        _newCalls.Add(device.Call);
                        _devicesInCall.Add(device.Id);

                        // A device that left and re-entered before the next upload is no longer
                        // counted as departed.
                        if (_devicesNoLongerInCall.Contains(device.Id))
                        {
                            _devicesNoLongerInCall.Remove(device.Id);
                        }
                    }
                }
                else
                {
                    // A non-InCall status for a device not tracked as in a call changes nothing.
                    if (_devicesInCall.Contains(device.Id))
                    {
                        _devicesInCall.Remove(device.Id);
                        _devicesNoLongerInCall.Add(device.Id);
                    }
                }
            }
        }

        public override void Dispose()
        {
            if (_adapter != null)
            {
                // Unsubscribing before disposing stops late events from touching state during
                // teardown.
                _adapter.OnStatusChange -= _adapter_OnStatusChange;
                _adapter.Dispose();
            }

            base.Dispose();
        }

        #region Send Calls Data

        private void ProcessActiveCalls()
        {
            string[] departedDevices;
            int queuedCalls;
            lock (_devicesInCall)
            {
                // Snapshotting departures and the queue length here lets the later trim remove
                // only what was known before the upload; events arriving meanwhile wait for the
                // next poll.
                departedDevices = _devicesNoLongerInCall.ToArray();
                queuedCalls = _newCalls.Count;
            }
            // The adapter query runs outside the lock so status events are not blocked while it
            // runs.
            var droppedCalls = QueryActiveCalls();
            ActiveCallsDetail activeCallsDetail;
            lock (_devicesInCall)
            {
                activeCallsDetail = ConstructActiveCallsDetail(droppedCalls);
            }
            if (activeCallsDetail == null) return;

            // upload to analytics service ...
            try
            {
                Helper.UploadRealTimeSystemDoc(activeCallsDetail.ToJson());
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to send active calls data for CUCM system {0} #{1}", System.name, System.id);
                // Returning here leaves the queues and key-frame time untouched, so the same data
                // is retried next poll.
                return;
            }

            lock (_devicesInCall)
            {
                // For a key frame the call count captured at the start is removed: with 3 queued
                // then and 2 added during upload, 2 remain. For a delta exactly the calls it
                // carried are removed.
                _newCalls.RemoveRange(0, activeCallsDetail.Type.ToLower().Contains("key") ? queuedCalls : activeCallsDetail.Calls.Count());
                _devicesNoLongerInCall.ExceptWith(departedDevices);
            }

            if (activeCallsDetail.Type.ToLower().Contains("key"))
            {
                _timeLastKeyFrameUpload = DateTime.Now;
            }
        }

        private ActiveCallsDetail ConstructActiveCallsDetail(bool droppedCalls)
        {
            // Departures can only be shown by a full list, so they force a key frame. The default
            // timestamp makes the first poll a key frame too.
            if ((DateTime.Now - _timeLastKeyFrameUpload) >= IntervalSendKeyFrame || droppedCalls)
            {
                return ConstructKeyFrame(_activeCalls);
            }
            if (_newCalls.Any())
            {
                return new ActiveCallsDetail
                {
                    Id = System.id,
                    Type = "detail-delta",
                    CallsNow = _activeCalls.Count,
                    Calls = _newCalls.ToArray()
                };
            }
            // Null means nothing changed, and the caller skips the upload.
            return null;
        }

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

        /// <summary>
        /// Queries for calls and refreshes <see cref="_activeCalls"/>
        /// </summary>
        /// <returns>
        /// <c>True</c> if active calls may have disconnected without us knowing.
        /// </returns>
        private bool QueryActiveCalls()
        {
            _activeCalls = _adapter.GetCalls();
            lock (_devicesInCall)
            {
                // Pending departures mean some calls have ended since the last key frame.
                return _devicesNoLongerInCall.Any();
            }
        }

        #endregion Send Calls Data
    }
}
