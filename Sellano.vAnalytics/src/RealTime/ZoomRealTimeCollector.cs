/*
 * Polls a Zoom system for live meetings and turns them into real-time uploads: per-meeting
 * participant detail with call quality, Zoom Room presence and call-quality snapshots, and a CRC
 * port count summary. Each GetRealTimeData call fetches the live meetings, reconciles them into
 * VMR and participant state when detail collection is on, and uploads either a key frame or a
 * delta frame. It then builds Zoom Room endpoint reports, sent at most every 10 seconds. A
 * background thread started by the constructor re-queries quality for each cached participant and
 * marks that participant's meeting as changed, so the next delta carries it. The VMR maps, the
 * delta ID set, the participant cache and the Zoom Room maps are shared by both threads and
 * guarded by locks on those objects.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sellano.Common;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.Collector.Models;
using Sellano.vAnalytics.RealTime.Presence;
using Sellano.vAnalytics.VAS;

/// <summary>
/// CAVEAT EMPTOR:
/// Use this only for real-time collection of Zoom endpoints and real-time performance of Zoom Rooms.
/// This will ignore participants in Webinars, which are not connected to Zoom Room meetings.
/// </summary>

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Two threads share this state: the caller of GetRealTimeData and the participant refresh
    /// thread. The collections below are therefore locked on the collection object itself whenever
    /// they are changed.
    /// </summary>
    public sealed class ZoomRealTimeCollector : RealTimeCollector
    {
        /// <summary>
        /// Keys read from the decomposed connection-info string of the system; each one falls back
        /// to a default when it is absent.
        /// </summary>
        private const string ConnInfoKeyProtocol = "Protocol";
        private const string ConnInfoCrcPortLimit = "crcPortLimit";
        private const string ConnInfoZoomRoomCacheRefreshIntervalSec = "zoomRoomCacheRefreshIntervalSec";

        /// <summary>
        /// Participants whose device equals this exact string each add one to the CRC port count of
        /// the current poll.
        /// </summary>
        private const string DeviceProtocolCrcPortUsed = "H.323/SIP";
        /// <summary>
        /// Minimum spacing between two Zoom Room endpoint report uploads, measured from the last
        /// successful upload.
        /// </summary>
        private const int CqrReportsDeliveryIntervalInSeconds = 10;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ZoomAdapter _zoomAdapter;
        /// <summary>
        /// Every known VMR, keyed by meeting UUID, including meetings that currently have no
        /// tracked participants.
        /// </summary>
        private readonly IDictionary<string, Vmr> _allVmrs = new Dictionary<string, Vmr>();
        /// <summary>
        /// UUIDs of VMRs that had at least one current participant at the last reconciliation; only
        /// these go into key frames.
        /// </summary>
        private readonly HashSet<string> _activeVmrIds = new HashSet<string>();
        /// <summary>
        /// Filled by both threads and cleared only after a detail upload succeeds, so changes made
        /// since then are never dropped.
        /// </summary>
        private readonly HashSet<string> _deltaActiveVmrIds = new HashSet<string>(); // VMRs that have updates since previous callReports list
        /// <summary>
        /// Starts at DateTime.MinValue, so the first detail upload is always a key frame.
        /// </summary>
        private DateTime _timeLastKeyFrameUpload;
        private Thread _refreshingThread;
        private SimpleCache<Participant> _participantCache;
        /// <summary>
        /// Seconds the refresh thread sleeps between full quality refreshes.
        /// </summary>
        private int _minRefreshTtl;
        /// <summary>
        /// Reset to 0 at the start of every poll and counted up while the meetings are reconciled.
        /// </summary>
        private int _crcPortNow;
        private readonly int _crcPortLimit;
        private readonly int _zoomRoomCacheRefreshIntervalSec;
        /// <summary>
        /// Cached Zoom Room list, replaced only when a refresh returns a non-null response.
        /// </summary>
        private List<ZoomRoom> _zoomRooms = new List<ZoomRoom>();
        /// <summary>
        /// Keyed by participant user name, which is matched against Zoom Room names when endpoint
        /// reports are built.
        /// </summary>
        private readonly IDictionary<string, ZoomParticipant> _zoomRoomParticipants = new Dictionary<string, ZoomParticipant>();
        private readonly IDictionary<string, ZoomDetailedMeeting> _zoomRoomMeetings = new Dictionary<string, ZoomDetailedMeeting>();
        /// <summary>
        /// Starts at DateTime.MinValue, so the first UpdateZoomRooms call always fetches the room
        /// list.
        /// </summary>
        private DateTime _lastZoomRoomCacheRefresh;

        private DateTime LastCqrReportsDeliveryDatetime { get; set; }

        internal ZoomRealTimeCollector(ViSystem system)
            : base(system)
        {
            // When real-time collection is off, construction ends here. No adapter, limits or
            // refresh thread are set up, and the readonly limits keep their default of 0.
            RtEnabled = system.GetConfig("rt.enabled", false);
            if (!RtEnabled)
                return;

            var connectionInfo = StringDataUtil.DecomposeData(system.connInfo);
            // Only the exact value "HTTP" selects plain http; a missing or different value gives
            // https.
            var protocol = connectionInfo.ContainsKey(ConnInfoKeyProtocol) ? connectionInfo[ConnInfoKeyProtocol] : "HTTPS";
            var connectionPrefix = protocol.Equals("HTTP") ? "http://" : "https://";
            var apiAddress = connectionPrefix + system.host.Trim('/');

            var apiOveruseDelay = system.GetConfig("van.zoom.apiOveruseDelay.ms", ZoomAdapter.DefaultApiOveruseDelayMs);
            var apiThrottlingDelay = system.GetConfig("van.zoom.apiThrottlingDelay.ms", ZoomAdapter.DefaultApiThrottlingDelayMs);
            var apiPageSize = system.GetConfig("van.zoom.apiPageSize", ZoomAdapter.DefaultApiPageSize);
            var apiLogInfoIntervalMinutes = system.GetConfig("van.zoom.apiLogInfoInterval.minutes", ZoomAdapter.DefaultApiLogInfoIntervalMinutes);

            // The API delays, page size and log interval are copied onto the adapter before any
            // request is made with it.
            _zoomAdapter = ZoomAdapter.GetZoomAdapter(apiAddress, system.username, system.password);
            _zoomAdapter.ApiOveruseDelayMs = apiOveruseDelay;
            _zoomAdapter.ApiThrottlingDelayMs = apiThrottlingDelay;
            _zoomAdapter.ApiPageSize = apiPageSize;
            _zoomAdapter.ApiLogInfoIntervalMinutes = apiLogInfoIntervalMinutes;

            var crcPortLimitValue = connectionInfo.ContainsKey(ConnInfoCrcPortLimit) ? connectionInfo[ConnInfoCrcPortLimit] : "100";
            try
            {
                // Math.Abs turns "-50" into 50. A non-numeric value throws FormatException, and
                // int.MinValue makes Math.Abs throw OverflowException; both cases fall back to
                // 100.
                _crcPortLimit = Math.Abs(Convert.ToInt32(crcPortLimitValue));
            }
            catch (Exception)
            {
                Logger.Warn("Zoom system {0} #{1} has invalid configured CRC Port limit \"{2}\". Setting to default value {3}...", system.name, system.id, crcPortLimitValue, 100);
                _crcPortLimit = 100;
            } // Do not crash collector

            var cachePeriodStringValue = connectionInfo.ContainsKey(ConnInfoZoomRoomCacheRefreshIntervalSec) ? connectionInfo[ConnInfoZoomRoomCacheRefreshIntervalSec] : "60";
            try
            {
                // The same parsing applies here: negative values become positive, and unparsable
                // values fall back to 60 seconds.
                _zoomRoomCacheRefreshIntervalSec = Math.Abs(Convert.ToInt32(cachePeriodStringValue));
            }
            catch (Exception)
            {
                Logger.Warn("Zoom system {0} #{1} has invalid configured ZoomRoom cache refresh interval \"{2}\". Setting to default value {3}...", system.name, system.id, cachePeriodStringValue, 60);
                _zoomRoomCacheRefreshIntervalSec = 60;
            } // Do not crash collector

            // The detail cache and its refresh thread exist only when detail collection is
            // enabled. Otherwise _participantCache stays null.
            if (RtDetailEnabled)
                InitForRtDetail(system);
        }

        private void InitForRtDetail(ViSystem system)
        {
            _minRefreshTtl = system.GetConfig("rt.detail.refresh.interval", 60);
            // RefreshParticipantQuality is passed in as the cache's refresh function, so the
            // cache's RefreshAll drives the Zoom QoS queries.
            _participantCache = new SimpleCache<Participant>(RefreshParticipantQuality, int.MaxValue, "zoom_participants");

            StartRefreshing();
        }

        private void StartRefreshing()
        {
            // This guard keeps a second refresh thread from starting while one is still running.
            if (_refreshingThread == null)
            {
                // The thread is a background thread, so it does not keep the process alive once
                // foreground threads end.
                _refreshingThread = new Thread(RefreshParticipants) { IsBackground = true };
                _refreshingThread.Start();
            }
        }

        private void RefreshParticipants()
        {
            ServerLoggingTarget.CurrentContext = System.id;
            Logger.Debug("Starting participant detail refreshing thread for Zoom system {0} #{1}", System.name, System.id);
            // The loop runs until the base collector reports it is no longer active. A failed
            // round waits 5 seconds instead of the full interval.
            while (IsActive)
            {
                try
                {
                    _participantCache.RefreshAll();
                    // The interval is in seconds: the default of 60 gives a 60000 ms sleep after
                    // each full refresh.
                    Thread.Sleep(_minRefreshTtl * 1000);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error when refreshing participant call statistics detail for Zoom system {0} #{1}", System.name, System.id);
                    Thread.Sleep(5000);
                }
            }
            Logger.Debug("Participant detail refreshing thread terminated for Zoom system {0} #{1}", System.name, System.id);
            // Clearing the reference lets StartRefreshing create a new thread later.
            _refreshingThread = null;
        }

        private Participant RefreshParticipantQuality(string id)
        {
            // Only participants already in the cache are refreshed; an unknown ID yields null and
            // no API call is made.
            var participant = _participantCache.GetEntryWithoutSet(id);
            if (participant == null)
                return null;

            Logger.Trace("Refreshing call quality data for participant \"{0}\" in VMR \"{1}\", Zoom system {2} #{3}", participant.Name, participant.Parent.Name, System.name, System.id);

            // IDs are built as "{meetingUuid}-{userId}" during reconciliation. The first two
            // dash-separated parts are taken as the meeting UUID and the user ID.
            var idSplit = id.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            // An ID with fewer than two parts is logged, and the participant is returned
            // unchanged.
            if (idSplit.Length < 2)
            {
                Logger.Warn("Could not parse Zoom participant ID \"{0}\" for participant named \"{1}\" on Zoom system {2} #{3}", id, participant.Name, System.name, System.id);
                return participant;
            }

            var meetingUuid = idSplit[0];
            var userId = idSplit[1];
            // If either part is empty, the participant's Zoom Room entries and cache entry are
            // removed, so it is no longer refreshed or reported.
            if (string.IsNullOrEmpty(meetingUuid) || string.IsNullOrEmpty(userId))
            {
                Logger.Warn("Unable to refresh call quality data for participant \"{0}\" in VMR \"{1}\". Some of these fields are incorrect. Removing stale participant data. Zoom system {2} #{3}", participant.Name, participant.Parent.Name, System.name, System.id);
                var participantToRemove = _participantCache.GetEntryWithoutSet(id);
                if (_zoomRoomParticipants.ContainsKey(participantToRemove.Name))
                    lock (_zoomRoomParticipants)
                    {
                        _zoomRoomParticipants.Remove(participantToRemove.Name);
                    }
                if (_zoomRoomMeetings.ContainsKey(participantToRemove.Name))
                    lock (_zoomRoomMeetings)
                    {
                        _zoomRoomMeetings.Remove(participantToRemove.Name);
                    }

                lock (_participantCache)
                {
                    _participantCache.RemoveEntry(id);
                }

                return participant;
            }

            ZoomGetMeetingQoSResponse qosResponse;
            try
            {
                // One QoS request per participant, for the live meeting and this one user.
                qosResponse = _zoomAdapter.GetMeetingQoS(meetingUuid, ZoomMeetingActivityType.LiveMeeting, userId);
            }
            catch (Exception ex)
            {
                // Only this error text is treated as a finished meeting. The VMR is dropped, and
                // every participant of the parent VMR is forgotten. Any other failure is
                // swallowed, and the participant keeps its previous quality data.
                if (ex.Message.ToLower().Contains("meeting has not started or expired"))
                {
                    Logger.Warn("Unable to get meeting details for in VMR \"{0}\". Probably meeting has ended. Removing stale participant data. Zoom system {1} #{2}", participant.Parent.Name, System.name, System.id);
                    lock (_allVmrs)
                    {
                        _allVmrs.Remove(meetingUuid);
                        foreach (var part in participant.Parent.Participants.ToList())
                        {
                            ForgetParticipant(part);
                        }
                    }
                }
                return participant;
            }

            if (qosResponse == null || qosResponse.Users == null || !qosResponse.Users.Any())
            {
                Logger.Warn("Unable to refresh call quality data for participant \"{0}\" in VMR \"{1}\". Participant was not found. Zoom system {2} #{3}", participant.Name, participant.Parent.Name, System.name, System.id);
                return participant;
            }

            // The response is for a single user, so at most one entry is expected here.
            var qosParticipant = qosResponse.Users.SingleOrDefault();
            if (qosParticipant.UserQos == null || !qosParticipant.UserQos.Any())
            {
                Logger.Warn("Unable to refresh call quality data for participant \"{0}\" in VMR \"{1}\". Participant QoS data was not found. Zoom system {2} #{3}", participant.Name, participant.Parent.Name, System.name, System.id);
                return participant;
            }

            // Only the newest QoS sample by date is used; earlier samples in the response are
            // ignored.
            var qos = qosParticipant.UserQos.OrderBy(userQos => userQos.Date).LastOrDefault();

            // A value such as "64 kbps" becomes "64", which parses to 64 and is multiplied to
            // 64000 bps. A failed parse gives null, and null * 1000 stays null.
            int? rxAudioBitRate = TryParseSafe<int?>(qos.AudioOutput.Bitrate.Replace(" kbps", "")) * 1000;
            int? rxAudioJitter = TryParseSafe<int?>(qos.AudioOutput.Jitter.Replace(" ms", ""));
            int? rxAudioLatency = TryParseSafe<int?>(qos.AudioOutput.Latency.Replace(" ms", ""));
            // A value such as "1.5%" becomes 1.5, and dividing by 100 stores 0.015 as a fraction.
            var rxAudioMaxLoss = TryParseSafe<double?>(qos.AudioOutput.MaxLoss.Replace("%", "")) / 100d;
            var rxAudioAvgLoss = TryParseSafe<double?>(qos.AudioOutput.AvgLoss.Replace("%", "")) / 100d;

            int? txAudioBitRate = TryParseSafe<int?>(qos.AudioInput.Bitrate.Replace(" kbps", "")) * 1000;
            int? txAudioJitter = TryParseSafe<int?>(qos.AudioInput.Jitter.Replace(" ms", ""));
            int? txAudioLatency = TryParseSafe<int?>(qos.AudioInput.Latency.Replace(" ms", ""));
            var txAudioMaxLoss = TryParseSafe<double?>(qos.AudioInput.MaxLoss.Replace("%", "")) / 100d;
            var txAudioAvgLoss = TryParseSafe<double?>(qos.AudioInput.AvgLoss.Replace("%", "")) / 100d;

            // A Zoom resolution such as "1280*720" is rewritten as "1280x720".
            var rxVideoResolution = qos.VideoOutput.Resolution.Replace('*', 'x');
            var rxVideoFramerate = TryParseSafe<double?>(qos.VideoOutput.Framerate.Replace(" fps", ""));
            int? rxVideoBitRate = TryParseSafe<int?>(qos.VideoOutput.Bitrate.Replace(" kbps", "")) * 1000;
            int? rxVideoJitter = TryParseSafe<int?>(qos.VideoOutput.Jitter.Replace(" ms", ""));
            int? rxVideoLatency = TryParseSafe<int?>(qos.VideoOutput.Latency.Replace(" ms", ""));
            var rxVideoMaxLoss = TryParseSafe<double?>(qos.VideoOutput.MaxLoss.Replace("%", "")) / 100d;
            var rxVideoAvgLoss = TryParseSafe<double?>(qos.VideoOutput.AvgLoss.Replace("%", "")) / 100d;

            var txVideoResolution = qos.VideoInput.Resolution.Replace('*', 'x');
            var txVideoFramerate = TryParseSafe<double?>(qos.VideoInput.Framerate.Replace(" fps", ""));
            int? txVideoBitRate = TryParseSafe<int?>(qos.VideoInput.Bitrate.Replace(" kbps", "")) * 1000;
            int? txVideoJitter = TryParseSafe<int?>(qos.VideoInput.Jitter.Replace(" ms", ""));
            int? txVideoLatency = TryParseSafe<int?>(qos.VideoInput.Latency.Replace(" ms", ""));
            var txVideoMaxLoss = TryParseSafe<double?>(qos.VideoInput.MaxLoss.Replace("%", "")) / 100d;
            var txVideoAvgLoss = TryParseSafe<double?>(qos.VideoInput.AvgLoss.Replace("%", "")) / 100d;

            var rxPresResolution = qos.AsOutput.Resolution.Replace('*', 'x');
            var rxPresFramerate = TryParseSafe<double?>(qos.AsOutput.Framerate.Replace(" fps", ""));
            int? rxPresBitRate = TryParseSafe<int?>(qos.AsOutput.Bitrate.Replace(" kbps", "")) * 1000;
            int? rxPresJitter = TryParseSafe<int?>(qos.AsOutput.Jitter.Replace(" ms", ""));
            int? rxPresLatency = TryParseSafe<int?>(qos.AsOutput.Latency.Replace(" ms", ""));
            var rxPresMaxLoss = TryParseSafe<double?>(qos.AsOutput.MaxLoss.Replace("%", "")) / 100d;
            var rxPresAvgLoss = TryParseSafe<double?>(qos.AsOutput.AvgLoss.Replace("%", "")) / 100d;

            var txPresResolution = qos.AsInput.Resolution.Replace('*', 'x');
            var txPresFramerate = TryParseSafe<double?>(qos.AsInput.Framerate.Replace(" fps", ""));
            int? txPresBitRate = TryParseSafe<int?>(qos.AsInput.Bitrate.Replace(" kbps", "")) * 1000;
            int? txPresJitter = TryParseSafe<int?>(qos.AsInput.Jitter.Replace(" ms", ""));
            int? txPresLatency = TryParseSafe<int?>(qos.AsInput.Latency.Replace(" ms", ""));
            var txPresMaxLoss = TryParseSafe<double?>(qos.AsInput.MaxLoss.Replace("%", "")) / 100d;
            var txPresAvgLoss = TryParseSafe<double?>(qos.AsInput.AvgLoss.Replace("%", "")) / 100d;

            // Audio channels get no frame rate or resolution. Every UpdateChannel call runs
            // because |= does not short-circuit, so each channel is updated even after an earlier
            // one has changed.
            bool isChanged = UpdateChannel(ref participant.RxAudio, rxAudioBitRate, null, rxAudioJitter, rxAudioLatency, null, rxAudioMaxLoss, rxAudioAvgLoss);
            isChanged |= UpdateChannel(ref participant.TxAudio, txAudioBitRate, null, txAudioJitter, txAudioLatency, null, txAudioMaxLoss, txAudioAvgLoss);
            isChanged |= UpdateChannel(ref participant.RxVideo, rxVideoBitRate, rxVideoFramerate, rxVideoJitter, rxVideoLatency, rxVideoResolution, rxVideoMaxLoss, rxVideoAvgLoss);
            isChanged |= UpdateChannel(ref participant.TxVideo, txVideoBitRate, txVideoFramerate, txVideoJitter, txVideoLatency, txVideoResolution, txVideoMaxLoss, txVideoAvgLoss);
            isChanged |= UpdateChannel(ref participant.RxPresentation, rxPresBitRate, rxPresFramerate, rxPresJitter, rxPresLatency, rxPresResolution, rxPresMaxLoss, rxPresAvgLoss);
            isChanged |= UpdateChannel(ref participant.TxPresentation, txPresBitRate, txPresFramerate, txPresJitter, txPresLatency, txPresResolution, txPresMaxLoss, txPresAvgLoss);

            // A change marks the parent VMR, so the next delta upload includes it.
            if (isChanged)
                lock (_deltaActiveVmrIds)
                {
                    _deltaActiveVmrIds.Add(participant.Parent.Id);
                }

            return participant;
        }

        public override IDictionary<string, object> GetRealTimeData()
        {
            // The count starts again each poll. It is only increased in QueryActiveVmrs, which
            // runs only with detail enabled, so CrcPortNow stays 0 otherwise.
            _crcPortNow = 0;

            var from = DateTime.MinValue;
            var to = DateTime.UtcNow;
            // Asks for live meetings from DateTime.MinValue up to now. A null result or null
            // meeting list is treated as no meetings.
            var result = _zoomAdapter.GetMeetings(from, to, ZoomMeetingActivityType.LiveMeeting, true);

            var zoomMeetings = result != null && result.Meetings != null
                ? result.Meetings
                : new List<ZoomDetailedMeeting>();

            // Reconciliation runs before the Zoom Room pass because that pass reads the Zoom Room
            // maps and participant cache that reconciliation fills.
            if (RtDetailEnabled)
                ProcessActiveVmrs(zoomMeetings);

            ProcessZoomRoomEndpointData(zoomMeetings);

            return ProcessSummaryData();
        }

        /// <summary>
        /// Returns only the two CRC port counters. The limit defaults to 100 when it is not
        /// configured.
        /// </summary>
        public IDictionary<string, object> ProcessSummaryData()
        {
            var data = new Dictionary<string, object>();
            data["CrcPortNow"] = _crcPortNow;
            data["CrcPortLimit"] = _crcPortLimit;
            return data;
        }

        private void ProcessActiveVmrs(IEnumerable<ZoomDetailedMeeting> zoomMeetings)
        {
            bool hasVmrRemoved;
            // Reconciliation rewrites _allVmrs, so it holds that lock; the refresh thread also
            // takes it when it drops an ended meeting.
            lock (_allVmrs)
            {
                hasVmrRemoved = QueryActiveVmrs(zoomMeetings);
            }

            // The delta set is held from building the frame through Clear. Otherwise IDs added by
            // the refresh thread between the upload and Clear would be lost without ever being
            // sent.
            lock (_deltaActiveVmrIds)
            {
                ActiveVmrsDetail vmrsDetail;
                lock (_allVmrs)
                {
                    vmrsDetail = ConstructActiveVmrsDetail(hasVmrRemoved);
                }
                // A null detail means no key frame was due and nothing changed, so nothing is
                // uploaded and the delta set is kept.
                if (vmrsDetail == null)
                    return;

                try
                {
                    Helper.UploadRealTimeSystemDoc(ToJson(vmrsDetail));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to send active VMR data for Zoom system {0} #{1}", System.name, System.id);
                    return; // Do not clear _deltaActiveVmrIds, try next round
                }

                _deltaActiveVmrIds.Clear();

                // Only key frames reset the key-frame timer; delta uploads leave it running.
                if (vmrsDetail.Type.ToLower().Contains("key"))
                    _timeLastKeyFrameUpload = DateTime.Now;
            }
        }

        internal static string ToJson(object obj)
        {
            var sw = new System.IO.StringWriter();
            // Null properties are omitted from the JSON rather than written as null.
            new JsonSerializer { NullValueHandling = NullValueHandling.Ignore }.Serialize(sw, obj);
            return sw.ToString();
        }

        private ActiveVmrsDetail ConstructActiveVmrsDetail(bool droppedVmrs)
        {
            ActiveVmrsDetail detail;
            // A key frame is sent when a VMR was dropped this poll or when IntervalSendKeyFrame
            // has passed since the last key frame. It lists every active VMR, so the receiver can
            // rebuild the full state.
            if (droppedVmrs || DateTime.Now - _timeLastKeyFrameUpload >= IntervalSendKeyFrame)
            {
                var activeVmrs = _allVmrs
                    .Where(vmr => _activeVmrIds.Contains(vmr.Key))
                    .Select(vmr => vmr.Value)
                    .ToList();

                detail = ConstructKeyFrame(activeVmrs);
            }
            else
            {
                // A delta lists only changed VMRs that are still in _allVmrs. CallsNow still
                // counts every active VMR.
                var deltaVmrs = _allVmrs
                    .Where(vmr => _deltaActiveVmrIds.Contains(vmr.Key))
                    .Select(vmr => vmr.Value)
                    .ToList();
                if (deltaVmrs.Any())
                    detail = new ActiveVmrsDetail
                    {
                        Id = System.id,
                        Type = "detail-delta",
                        CallsNow = _activeVmrIds.Count,
                        Vmrs = deltaVmrs.ToArray()
                    };
                else
                    detail = null;
            }

            return detail;
        }

        /// <summary>
        /// CallsNow is the number of VMRs passed in, which are the active ones.
        /// </summary>
        private ActiveVmrsDetail ConstructKeyFrame(List<Vmr> activeVmrs)
        {
            return new ActiveVmrsDetail
            {
                Id = System.id,
                Type = "detail-key",
                CallsNow = activeVmrs.Count,
                Vmrs = activeVmrs.ToArray()
            };
        }

        private bool QueryActiveVmrs(IEnumerable<ZoomDetailedMeeting> zoomMeetings)
        {
            // processedVmrs records every meeting Zoom returned. processedParts records, per
            // meeting, the participant IDs still in the call. The removal passes below compare
            // against both.
            var processedVmrs = new HashSet<string>();
            var processedParts = new Dictionary<string, HashSet<string>>();
            foreach (var meeting in zoomMeetings)
            {
                // An existing VMR object is reused, so its participants and start time carry over
                // between polls.
                var vmr = _allVmrs.ContainsKey(meeting.Uuid) ? _allVmrs[meeting.Uuid] : new Vmr { Id = meeting.Uuid };
                // The VMR's own StartTime is passed back in, so only alias or name can flag a
                // change here, and only for a VMR that is already active.
                bool isChanged = UpdateVmr(ref vmr, meeting.Id, meeting.Host, vmr.StartTime) && _activeVmrIds.Contains(meeting.Uuid);

                _allVmrs[meeting.Uuid] = vmr;
                processedVmrs.Add(meeting.Uuid);

                // A meeting with null participants still counts as processed and keeps its VMR.
                // Because it has no processedParts entry, an active VMR for it loses all its
                // participants in the pass below.
                if (meeting.Participants == null)
                {
                    Logger.Warn("Current VMR \"{0}\" contains null participants, skipping it. Zoom system {1} #{2}", meeting.Host, System.name, System.id);
                    continue;
                }
                // Participants with a leave time are skipped, so they end up removed like
                // participants that are no longer listed.
                foreach (var participant in meeting.Participants.Where(part => !part.LeaveTime.HasValue))
                {
                    var participantId = string.Format("{0}-{1}", meeting.Uuid, participant.UserId);

                    if (DeviceProtocolCrcPortUsed.Equals(participant.Device))
                        _crcPortNow++;

                    DateTime dateJoined;
                    try
                    {
                        // A missing join time becomes DateTime.MinValue. SpecifyKind marks the
                        // value as UTC without shifting it.
                        dateJoined = participant.JoinTime ?? default(DateTime);
                        dateJoined = DateTime.SpecifyKind(dateJoined, DateTimeKind.Utc);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, "Unable to extract connect time from Zoom system {0} #{1} participant entry: {2}", System.name, System.id, participant.StringJoinTime);
                        dateJoined = DateTime.UtcNow;
                    }
                    // Participants are matched by the composite ID, so the same user in two
                    // meetings is tracked twice.
                    var part = vmr.FindParticipant(participantId);
                    if (part == null)
                    {
                        part = new Participant { Id = participantId, Name = participant.UserName, StartTime = dateJoined };

                        Logger.Debug("New participant \"{0}\" detected in active VMR \"{1}\", Zoom system {2} #{3}", part.Name, vmr.Name, System.name, System.id);

                        vmr.AddParticipant(part);

                        // The VMR start time is the earliest join time seen. For example, joins at
                        // 10:05 and 10:02 leave a start time of 10:02.
                        if (!vmr.StartTimeSet || dateJoined < vmr.StartTime)
                        {
                            vmr.StartTimeSet = true;
                            vmr.StartTime = dateJoined;
                        }
                        lock (_participantCache)
                        {
                            _participantCache.SetEntry(part.Id, part);
                        }

                        // Quality is fetched right away, so a new participant's first upload
                        // already carries QoS instead of waiting for the refresh thread.
                        RefreshParticipantQuality(part.Id);

                        // Only participants whose device is exactly "Zoom Rooms" are tracked by
                        // user name for the Zoom Room endpoint reports.
                        if ("Zoom Rooms".Equals(participant.Device))
                        {
                            lock (_zoomRoomParticipants)
                            {
                                _zoomRoomParticipants[participant.UserName] = participant;
                            }
                            lock (_zoomRoomMeetings)
                            {
                                _zoomRoomMeetings[participant.UserName] = meeting;
                            }
                        }

                        isChanged = true;
                    }
                    else if (UpdateParticipant(ref part, participant.UserName, dateJoined))
                    {
                        isChanged = true;
                    }

                    // Add comes first so it always runs and marks the meeting active, even when
                    // isChanged is already true. A newly active VMR counts as changed.
                    isChanged = _activeVmrIds.Add(meeting.Uuid) || isChanged; // Start with last condition for ease of evaluation

                    if (!processedParts.ContainsKey(meeting.Uuid))
                        processedParts.Add(meeting.Uuid, new HashSet<string>());
                    processedParts[meeting.Uuid].Add(participantId);
                }

                // The VMR is marked for the delta when its fields changed, when a participant was
                // added or updated, or when it just became active.
                if (isChanged)
                {
                    lock (_deltaActiveVmrIds)
                    {
                        _deltaActiveVmrIds.Add(meeting.Uuid);
                    }
                }
            }

            // Remove terminated meetings
            foreach (var vmr in _allVmrs.Values.ToList())
            {
                // A VMR whose meeting Zoom no longer returns is removed together with its
                // participants' cache and Zoom Room entries. An active one is then caught as
                // hanging in the next loop.
                if (!processedVmrs.Contains(vmr.Id))
                {
                    Logger.Debug("VMR \"{0}\" remove detected from Zoom system {1} #{2}", vmr.Name, System.name, System.id);
                    foreach (var part in vmr.Participants.ToList())
                    {
                        Logger.Debug("Participant \"{0}\" remove detected from ended VMR \"{1}\", Zoom system {2} #{3}", part.Name, vmr.Name, System.name, System.id);
                        ForgetParticipant(part);
                    }
                    _allVmrs.Remove(vmr.Id);
                }
            }

            bool droppedVmrs = false;
            // Remove hanging VMRs
            foreach (var vmrId in _activeVmrIds.ToList())
            {
                // An active ID whose VMR is gone is dropped and forces a key frame, so the
                // receiver learns the VMR ended.
                if (!_allVmrs.ContainsKey(vmrId))
                {
                    _activeVmrIds.Remove(vmrId);
                    droppedVmrs = true;
                    continue;
                }
                // Remove empty VMRs
                var vmr = _allVmrs[vmrId];
                foreach (var part in vmr.Participants.ToList())
                {
                    var partId = part.Id;
                    // A participant not seen in this poll, or whose meeting had null participants,
                    // is removed from the VMR, the quality cache and the Zoom Room maps.
                    if (!processedParts.ContainsKey(vmrId) || !processedParts[vmrId].Contains(partId))
                    {
                        Logger.Debug("Participant \"{0}\" remove detected from VMR \"{1}\", Zoom system {2} #{3}", part.Name, vmr.Name, System.name, System.id);
                        vmr.RemoveParticipant(partId);
                        lock (_participantCache)
                        {
                            _participantCache.RemoveEntry(partId);
                        }
                        // Remove from Zoom Room
                        if (_zoomRoomParticipants.ContainsKey(part.Name))
                            lock (_zoomRoomParticipants)
                            {
                                _zoomRoomParticipants.Remove(part.Name);
                            }

                        if (_zoomRoomMeetings.ContainsKey(part.Name))
                            lock (_zoomRoomMeetings)
                            {
                                _zoomRoomMeetings.Remove(part.Name);
                            }

                        // Do not mark VMR as changed if it would no longer be available
                        if (vmr.NumOfParticipants > 0)
                            lock (_deltaActiveVmrIds)
                            {
                                _deltaActiveVmrIds.Add(vmrId);
                            }
                    }
                }
                // A VMR left with no participants becomes inactive but stays in _allVmrs while
                // Zoom still lists its meeting. Dropping it forces a key frame.
                if (vmr.NumOfParticipants == 0)
                {
                    _activeVmrIds.Remove(vmrId);
                    vmr.StartTimeSet = false; // New time will be set when participants rejoin
                    droppedVmrs = true;
                }
            }

            // True when any VMR left the active set, which makes ConstructActiveVmrsDetail send a
            // key frame.
            return droppedVmrs;
        }

        /// <summary>
        /// Drops a participant of an ended meeting from the quality cache and the Zoom Room maps.
        /// </summary>
        private void ForgetParticipant(Participant part)
        {
            // The participant is not removed from its VMR here; callers either drop the whole VMR
            // or remove the participant themselves.
            lock (_participantCache)
            {
                _participantCache.RemoveEntry(part.Id);
            }

            if (_zoomRoomParticipants.ContainsKey(part.Name))
                lock (_zoomRoomParticipants)
                {
                    _zoomRoomParticipants.Remove(part.Name);
                }

            if (_zoomRoomMeetings.ContainsKey(part.Name))
                lock (_zoomRoomMeetings)
                {
                    _zoomRoomMeetings.Remove(part.Name);
                }
        }

        private bool UpdateVmr(ref Vmr vmr, string alias, string name, DateTime startTime)
        {
            // Each field is assigned on every call. Each UpdateField call sits on the left of ||,
            // so none is skipped once a change is found.
            var isChanged = UpdateField(ref vmr.Alias, alias);
            isChanged = UpdateField(ref vmr.Name, name) || isChanged;
            isChanged = UpdateField(ref vmr.StartTime, startTime) || isChanged;
            return isChanged;
        }

        private bool UpdateParticipant(ref Participant part, string name, DateTime startTime)
        {
            var isChanged = UpdateField(ref part.Name, name);
            isChanged = UpdateField(ref part.StartTime, startTime) || isChanged;
            return isChanged;
        }

        private bool UpdateField<T>(ref T field, T value)
        {
            // The static Equals handles null on either side; the field is overwritten even when
            // the value is equal.
            var isChanged = !Equals(field, value);
            field = value;
            return isChanged;
        }

        private bool UpdateChannel(ref Channel channel, int? bitRate, double? framerate, int? jitter, int? latency,
            string resolution, double? packetsMaxLossRate, double? packetsAverageLossRate)
        {
            // With neither bitrate nor frame rate, the channel is cleared. Audio always passes a
            // null frame rate, so an unparsable audio bitrate removes that audio channel.
            if (!bitRate.HasValue && !framerate.HasValue)
                return UpdateNullChannel(ref channel);

            var isNew = channel == null;
            if (isNew)
                channel = new Channel();

            channel.BitRate = bitRate;
            // The codec is fixed to "Zoom" because the QoS data carries no codec name.
            channel.Codec = "Zoom";
            channel.FrameRate = framerate;
            channel.Jitter = jitter;
            channel.Latency = latency;
            channel.Resolution = resolution;

            double? packetLoss = null;
            if (packetsMaxLossRate.HasValue && packetsAverageLossRate.HasValue)
            {
                // Two samples, 2·avg − max and then max, have a mean equal to the average. For
                // example, an average of 0.02 and a maximum of 0.03 give the samples 0.01 and
                // 0.03.
                packetLoss = packetsAverageLossRate * 2 - packetsMaxLossRate;
            }
            if (packetLoss.HasValue)
            {
                channel.UpdatePacketLoss(packetLoss);
                channel.UpdatePacketLoss(packetsMaxLossRate);
            }
            else
            {
                // When only one loss value is known, only the average is passed, which may be
                // null.
                channel.UpdatePacketLoss(packetsAverageLossRate);
            }

            // Returns true for a newly created channel or when the channel reports a statistic
            // change.
            return channel.IsStatChanged || isNew;
        }

        private bool UpdateNullChannel(ref Channel channel)
        {
            // Reports a change only when an existing channel is removed; clearing an already null
            // channel returns false.
            var changed = channel != null;
            channel = null;
            return changed;
        }

        /// <summary>
        /// Any exception from the converter is turned into default(T), which is null for the
        /// nullable types used here.
        /// </summary>
        private T TryParseSafe<T>(string valueToParse)
        {
            try
            {
                // For int? and double? the converter parses with the current culture's number
                // format. An empty string gives null; text such as "n/a" throws and is turned into
                // null below.
                var converter = global::System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                var value = (T)converter.ConvertFromString(valueToParse);
                return value;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private void UpdateZoomRooms()
        {
            // The Zoom Room list is fetched at most once per interval. With the default of 60
            // seconds, calls within a minute of the last refresh reuse the cached list.
            if (DateTime.Now < _lastZoomRoomCacheRefresh.AddSeconds(_zoomRoomCacheRefreshIntervalSec))
            {
                Logger.Trace("Skipping refresh of Zoom Room cache");
                return;
            }

            var zoomRoomsListResponse = _zoomAdapter.GetAllZoomRoomsList();
            // A null response keeps the previous list. The timestamp still advances, so the next
            // attempt waits a full interval.
            if (zoomRoomsListResponse != null)
                _zoomRooms = zoomRoomsListResponse.ZoomRooms;

            _lastZoomRoomCacheRefresh = DateTime.Now;
        }

        /// <summary>
        /// In fact, this method uses call information to find out what a Zoom Room is currently busy with.
        /// Zoom user API is used in real-time when Zoom users are detected on the Zoom system to provide CQR data for such users. When a Zoom Room sign-in on the Zoom system, it is displayed as Zoom user.
        /// Therefore all CQR data for Zoom Room, that signed-in, is available via existing APIs on Zoom client applications. But there is an exception.
        /// There can be a situation, when someone leaves the meeting, but the Zoom Room is still existing on the Zoom system. In this situation Zoom user API is not readily available because Zoom Room had left the Zoom Room meeting so there is no active Zoom room meeting for Zoom user API.
        /// For this situation the only way to detect such discrepancies is to iterate on all Zoom Rooms on Zoom system, and find out if they present on this Zoom system as Zoom user. If they are present, no additional actions are required, otherwise it is possible to compile CQR report based-on callNow.txt data.
        /// </summary>
        /// <param name="zoomMeetings">Current zoom meetings, hosted on the endpoint</param>
        public void ProcessZoomRoomEndpointData(ICollection<ZoomDetailedMeeting> zoomMeetings)
        {
            // Each collector keeps its own timestamp, so one Zoom system's upload does not hold
            // back another's. It is set only after a successful upload, so a failed upload is
            // retried on the next poll. Its initial MinValue lets the first call through.
            var nextLastCqrDateTime = LastCqrReportsDeliveryDatetime.AddSeconds(CqrReportsDeliveryIntervalInSeconds);
            // With the 10-second spacing, a last delivery at time t makes every poll before t + 10
            // s skip this pass.
            if (DateTime.Now < nextLastCqrDateTime)
            {
                Logger.Trace("Skipping collection of Zoom Room endpoints CQR data for current cycle. Minimal expected key frame delivery time is scheduled for: {0}.", nextLastCqrDateTime.ToLongTimeString());
                return;
            }

            Logger.Trace("Starting collection of Zoom Room endpoints CQR data.");

            // Update cached zoomRooms data if expires
            UpdateZoomRooms();

            // With no rooms nothing is sent and the delivery timestamp does not move, so the check
            // repeats on every poll.
            if (_zoomRooms == null || _zoomRooms.Count == 0) return;

            var endpointList = new List<EndpointSnapshotCQR>();
            // For each Zoom Room, compile a CQR report
            foreach (var zoomRoom in _zoomRooms)
            {
                var zoomRoomStatus = GetZoomRoomPresenceStatus(zoomRoom.Status);
                var zoomRoomEndpoint = EndpointPresenceManager.Instance.GetEndpointFromZoomRoom(zoomRoom);

                // Rooms that have no matching endpoint are left out of the report.
                if (zoomRoomEndpoint == null) continue;
                Participant zoomRoomQos = null;
                // Both maps must hold the room name, because the QoS ID is built from the meeting
                // UUID and the user ID in the same "{uuid}-{userId}" form used during
                // reconciliation. The maps are filled only by reconciliation, which runs only with
                // detail enabled.
                if (_zoomRoomParticipants.ContainsKey(zoomRoom.RoomName) && _zoomRoomMeetings.ContainsKey(zoomRoom.RoomName))
                {
                    zoomRoomStatus = PresenceStatus.InCall;
                    var zoomRoomParticipant = _zoomRoomParticipants[zoomRoom.RoomName];
                    var currentZoomMeeting = _zoomRoomMeetings[zoomRoom.RoomName];
                    var participantId = string.Format("{0}-{1}", currentZoomMeeting.Uuid, zoomRoomParticipant.UserId);
                    zoomRoomQos = _participantCache.GetEntryWithoutSet(participantId);
                }
                else if (zoomRoomStatus.Equals(PresenceStatus.InCall))
                {
                    // Zoom reports the room as in a meeting, but no tracked participant backs that
                    // status, so the room is reported as Available with no call data.
                    zoomRoomStatus = PresenceStatus.Available;
                }

                // The room's meeting ID is sent as the call's remote address.
                var endpointSnapshotCqr = GenerateCqrReport(zoomRoomEndpoint, zoomRoom.MeetingId, zoomRoomQos, zoomRoomStatus);

                endpointList.Add(endpointSnapshotCqr);
            }

            if (endpointList.Count > 0)
            {
                SendCqrReports(endpointList);
            }

            Logger.Trace("Collection of Zoom Room endpoints CQR data is completed.");
        }

        private void SendCqrReports(List<EndpointSnapshotCQR> endpointCqrReports)
        {
            if (endpointCqrReports == null || !endpointCqrReports.Any())
            {
                Logger.Trace("No CQR endpoint reports to upload.");
                return;
            }

            try
            {
                // Every upload is a "key" report that lists all rooms, not only the rooms that
                // changed.
                var monitorReport = new MonitorReport("key", endpointCqrReports.Cast<object>().ToList());
                var content = JsonConvert.SerializeObject(monitorReport, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                Logger.Trace("Sending CQR endpoint reports (endpoint ids: {0}) for Zoom Room to the server...", 
                    string.Join(", ", endpointCqrReports.Select(e => e.id)));

                ServiceWrapper.Instance.UploadRealTimeVMonitorDoc(content);

                LastCqrReportsDeliveryDatetime = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. The delivery timestamp stays unchanged, so
                // the next poll tries again.
                Logger.Error(ex, "Unable to send CQR reports for Zoom Room endpoint. Zoom system {0} #{1}", System.name, System.id);
            }
        }

        private EndpointSnapshotCQR GenerateCqrReport(Endpoint zoomRoomEndpoint, string remoteAddress, Participant zoomRoomQos, PresenceStatus zoomRoomStatus)
        {
            // Reason is always "None". A report with no QoS carries only the ID and status.
            var endpointSnapshotCqr = new EndpointSnapshotCQR
            {
                id = zoomRoomEndpoint.id,
                status = zoomRoomStatus.ToString(),
                Reason = "None",
            };

            if (zoomRoomQos != null)
            {
                endpointSnapshotCqr.calls = new List<EndpointCall>
                {
                    new EndpointCall
                    {
                        Bitrate = zoomRoomQos.BitRate ?? -1, // Engines in DB do not accept NULL
                        CallType = zoomRoomQos.CallType,
                        id = zoomRoomQos.Id,
                        name = zoomRoomQos.Name,
                        Presentation = zoomRoomQos.Presentation == "None" ? "Off" : zoomRoomQos.Presentation,
                        StartTime = zoomRoomQos.StartTime,
                        RemoteAddress = remoteAddress,
                        RxAudio = zoomRoomQos.RxAudio,
                        RxPresentation = zoomRoomQos.RxPresentation,
                        RxVideo = zoomRoomQos.RxVideo,
                        TxAudio = zoomRoomQos.TxAudio,
                        TxPresentation = zoomRoomQos.TxPresentation,
                        TxVideo = zoomRoomQos.TxVideo
                    }
                };
            }

            return endpointSnapshotCqr;
        }

        private PresenceStatus GetZoomRoomPresenceStatus(string zoomRoomStatus)
        {
            // Matching is exact and case-sensitive. Any other status string is logged on every
            // occurrence and mapped to PresenceStatus.None.
            switch (zoomRoomStatus)
            {
                case "In Meeting":
                    return PresenceStatus.InCall;
                case "Available":
                    return PresenceStatus.Available;
                case "Offline":
                    return PresenceStatus.NotAvailable;
                default:
                    Logger.Warn("Encountered unknown Zoom Room presence status \"{0}\"", zoomRoomStatus);
                    return PresenceStatus.None;
            }
        }
    }
}
