/*
 * Polls a conferencing server for its active call legs and calls, keeps an in-memory tree of VMRs
 * and their participants, and uploads full ("detail-key") or incremental ("detail-delta") JSON
 * snapshots of that tree. GetRealTimeData drives each cycle: PollCallLegs diffs the reported legs
 * against _prevCallLegs, HandleDroppedCallLeg and HandleNewCallLeg update _vmrCache, and VMR ids
 * collected by the OnVmrChange event handler under lock(this) are merged in. A background thread
 * keeps _participantRefreshCache current, and AdjustRefreshFrequency tunes that cache's TTL to the
 * number of legs. Vmr and Participant compare equal by Id alone, so sets of them deduplicate by
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.XPath;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.VAS;
using Newtonsoft.Json;
using Logger = NLog.Logger;
using System.Linq;
using System.IO;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Uses base-class members RtEnabled, System, IsActive, Helper and IntervalSendKeyFrame; the
    /// polling path and the refresh thread share _participantRefreshCache.
    /// </summary>
    public class AcanoRealTimeCollector : RealTimeCollector
    {
        private const string ConnInfoKeyProtocol = "Protocol";
        private const string ConnInfoKeyType = "serverType"; // key changed in later software version
        private const string ConnInfoKeyTokensLimit = "mediaTokensLimit"; // key changed in later software version
        /// <summary>
        /// The capitalized keys are read only when the lower-case keys above are absent; they are
        /// also the keys of the status dictionary built by GetSystemStatusData.
        /// </summary>
        private const string ConnInfoKeyType2 = "ServerType";
        private const string ConnInfoKeyTokensLimit2 = "MediaTokensLimit";

        /// <summary>
        /// Substring looked for in a participant's RemoteAddress by CheckIfAcanoP2P; a match marks
        /// the remote party as a conference rather than a point-to-point peer.
        /// </summary>
        private const string SkypeConferenceParticipantType = "opaque=app:conf:";
        private const string SkypeConf = "Lync/Skype Conference";
        private const string AcanoGWP2P = "CMS/Acano Gateway Call";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Call names that CheckIfAcanoGateway treats as gateway calls, including the literal
        /// "Unnamed".
        /// </summary>
        private static readonly List<string> SkypeType = new List<string> { "forwarded SIP to Lync call", "forwarded Lync to SIP call", "forwarded Lync to Lync call", "forwarded SIP to SIP call", "forwarded Lync to Acano call", "forwarded Acano to Lync call", "Unnamed" };
        private static readonly List<string> SipCallType = new List<string> { "forwarded SIP to Acano call" };
        private readonly string _url;
        private readonly string _serverType;
        private readonly int _mediaTokensLimit;
        /// <summary>
        /// Integer totals keyed by query path, loaded through QueryMiscData; InitForDetail gives
        /// its entries a Ttl of 5.
        /// </summary>
        private ShortTermCache<string, int> _miscCache;
        /// <summary>
        /// Participant detail keyed by call-leg id, loaded through _adapter.QueryParticipant and
        /// refreshed by the background thread started in StartRefreshing.
        /// </summary>
        private RefreshingCache<string, Participant> _participantRefreshCache;
        /// <summary>
        /// VMRs keyed by call id; read and written by PollCallLegs, its handlers, OrphanCheck and
        /// SendDetailDataInKeyFrame.
        /// </summary>
        private readonly Dictionary<string, Vmr> _vmrCache = new Dictionary<string, Vmr>();
        /// <summary>
        /// Legs already handled; a new leg is added only after HandleNewCallLeg succeeds, so a
        /// failed leg counts as new again on the next poll.
        /// </summary>
        private readonly HashSet<CallLeg> _prevCallLegs = new HashSet<CallLeg>();
        private Thread _refreshingThread;

        /// <summary>
        /// Ids reported by adapter events; written under lock(this) by OnVmrChange and swapped out
        /// to null by PollCallLegs.
        /// </summary>
        private HashSet<string> _changedVmr;
        private int _minRefreshTtl;
        private AcanoAdapter _adapter;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first poll sends a key frame.
        /// </summary>
        private DateTime _lastKeyFrameTime;
        /// <summary>
        /// Starts at construction time, so the first orphan check runs ten minutes later.
        /// </summary>
        private DateTime _lastOrphanCheckTime = DateTime.Now;

        internal AcanoRealTimeCollector(ViSystem system)
            : base(system)
        {
            // With real-time collection disabled the constructor stops here, and no adapter,
            // caches or refresh thread are created.
            if (!RtEnabled) return;

            var connInfo = StringDataUtil.DecomposeData(system.connInfo);
            var protocol = connInfo.ContainsKey(ConnInfoKeyProtocol) ? connInfo[ConnInfoKeyProtocol] : "HTTPS";
            _url = (protocol.Equals("HTTP") ? "http://" : "https://") + system.host.Trim(new[] { '/' });
            // The lower-case key wins over the capitalized one, and "X2" is the default when
            // neither is present.
            _serverType = connInfo.ContainsKey(ConnInfoKeyType) ? connInfo[ConnInfoKeyType] : connInfo.ContainsKey(ConnInfoKeyType2) ? connInfo[ConnInfoKeyType2] : "X2";
            if (string.Equals(_serverType, "VM"))
            {
                var mediaTokenLimit = connInfo.ContainsKey(ConnInfoKeyTokensLimit) ? connInfo[ConnInfoKeyTokensLimit] : connInfo.ContainsKey(ConnInfoKeyTokensLimit2) ? connInfo[ConnInfoKeyTokensLimit2] : "3000";
                try
                {
                    // Negative limits become positive, e.g. "-4000" gives 4000; non-numeric or
                    // out-of-range text throws and falls to the catch, which downgrades the server
                    // to X2.
                    _mediaTokensLimit = Math.Abs(Convert.ToInt32(mediaTokenLimit));
                }
                catch (Exception)
                {
                    Logger.Warn("Acano system {0} #{1} has invalid token limit \"{2}\". Setting server type to \"X2\"...", system.name, system.id, mediaTokenLimit);
                    _serverType = "X2";
                }
            }
            else if (!(string.Equals(_serverType, "X3") || string.Equals(_serverType, "X2")))
            {
                Logger.Warn("Acano system {0} #{1} has invalid server type \"{2}\". Setting to \"X2\"...", system.name, system.id, _serverType);
                _serverType = "X2";
            }
            // X2 and X3 get fixed limits of 3000 and 6000, which also covers a VM whose limit
            // failed to parse and was reset to X2.
            if (string.Equals(_serverType, "X3") || string.Equals(_serverType, "X2"))
            {
                _mediaTokensLimit = string.Equals(_serverType, "X3") ? 6000 : 3000;
            }
            // Runs last because the adapter it builds needs _url.
            InitForDetail(system);
        }

        private int QueryMiscData(string arg)
        {
            var nav = _adapter.Query(arg);
            var total = XPathUtil.GetInt(nav, arg + "/@total");
            return total ?? 0;
        }

        /// <summary>
        /// Poll Acano for current system status and calls
        /// </summary>
        /// <returns>system status data</returns>
        public override IDictionary<string, object> GetRealTimeData()
        {
            // Polling comes first because it updates the caches that the TTL adjustment and the
            // status figures read.
            var callLegs = PollCallLegs();
            AdjustRefreshFrequency(callLegs.Count);
            return GetSystemStatusData(callLegs);
        }

        /// <summary>
        /// Set refresh frequency based on current load
        /// </summary>
        /// <param name="count">Number of call legs</param>
        private void AdjustRefreshFrequency(int count)
        {
            // Integer division of legs per TTL unit: with ttl 10 and 250 legs, 25 >= 20, so ttl
            // grows to 15; with ttl 20 and 30 legs the ratio is 1, so ttl halves to Max(10, min).
            var ttl = _participantRefreshCache.Ttl;
            if (count / ttl >= 20)
            {
                _participantRefreshCache.Ttl = ttl + (ttl / 2);
                Logger.Debug("extend TTL of call quality cache to {0}", _participantRefreshCache.Ttl);
            }
            else if (ttl > _minRefreshTtl && count / ttl <= 1)
            {
                _participantRefreshCache.Ttl = Math.Max(ttl / 2, _minRefreshTtl);
                Logger.Debug("reduce TTL of call quality cache to {0}", _participantRefreshCache.Ttl);
            }
        }

        /// <summary>
        /// Media tokens are summed over each leg's cached participant, CallsNow counts VMRs in
        /// _vmrCache, and ParticipantsNow comes from the server's /participants total held in
        /// _miscCache.
        /// </summary>
        private IDictionary<string, object> GetSystemStatusData(ICollection<CallLeg> callLegs)
        {
            var cStatus = new Dictionary<string, object>();
            cStatus[ConnInfoKeyType2] = _serverType;
            cStatus[ConnInfoKeyTokensLimit2] = _mediaTokensLimit;
            cStatus["CallLegsNow"] = callLegs.Count;
            var mediaTokensQty = 0;
            Participant lookup;
            foreach (var cl in callLegs)
            {
                lookup = _participantRefreshCache.GetEntry(cl.Id);
                mediaTokensQty += lookup.MediaTokenQty;
            }
            cStatus["MediaTokensNow"] = mediaTokensQty;
            cStatus["CallsNow"] = _vmrCache.Count;
            cStatus["ParticipantsNow"] = _miscCache.GetEntry("/participants");
            return cStatus;
        }

        /// <summary>
        /// The adapter is built before the caches because their loaders are its methods, and the
        /// refresh thread starts only after both caches exist. The minimum TTL comes from
        /// "rt.detail.refresh.interval", defaulting to 10.
        /// </summary>
        private void InitForDetail(ViSystem system)
        {
            _adapter = new AcanoAdapter(_url, system.username, system.password);
            _adapter.OnVmrChange += OnVmrChange;

            _participantRefreshCache = new RefreshingCache<string, Participant>(_adapter.QueryParticipant);
            _minRefreshTtl = system.GetConfig("rt.detail.refresh.interval", 10);

            _miscCache = new ShortTermCache<string, int>(QueryMiscData) { Ttl = 5 };
            StartRefreshing();
        }

        /// <summary>
        /// returns true if participant in an Acano Gateway Call, false otherwise.
        /// Seems like initial call leg request will contain the callId, where callId is NOT byte-encoded
        /// </summary>
        /// <param name="participant"></param>
        /// <param name="calls"></param>
        /// <returns></returns>
        private bool CheckIfAcanoGateway(CallLeg participant, HashSet<CallRecord> calls)
        {
            // The first call record whose Id equals the leg's CallId decides the result by its
            // name; with no match a warning is logged and false returned.
            foreach (var call in calls)
            {
                if (string.Equals(participant.CallId, call.Id))
                    return SkypeType.Contains(call.Name);
            }
            Logger.Warn("No matching participant for participantID:{0} on /calls object with callID: {1}", participant.Id, participant.CallId);
            return false;
        }
        /// <summary>
        /// Acano has no skype conference indication on /calls vmr object. For now we will use this method to make
        /// sure that the current VMR is not being escalated to a Skype conference. If it is, we will signify the VMR
        /// as a Skype Conference
        /// </summary>
        /// <param name="participant"></param>
        /// <returns></returns>
        private bool CheckIfAcanoP2P(IEnumerable<CallLeg> participants, CallLeg leg)
        {
            // Scans the legs for the first whose cached participant belongs to this leg's call and
            // returns false when its remote address carries the conference marker; with no such
            // participant it returns true. HandleNewCallLeg passes the new legs, which include the
            // leg itself.
            foreach (var participant in participants)
            {
                var part = _participantRefreshCache.GetEntry(participant.Id);
                if (string.Equals(part.vmrId, leg.CallId))
                {
                    Logger.Debug("The current VMR with ID: {0} has escalated to a Skype Meeting with participants of type {1}", part.vmrId, SkypeConferenceParticipantType);
                    return !part.RemoteAddress.Contains(SkypeConferenceParticipantType);
                }
            }
            Logger.Debug("The current VMR with ID: {0} is an Acano Gateway P2P call ", leg.CallId);
            return true;
        }

        private bool CheckIfSkypePresentation(Participant participant)
        {
            return participant.AcanoLyncSubType == "applicationSharing";
        }

        /// <summary>
        /// Skype chat seems to come in through LYNC as 2 participants and multiple call legs.
        /// We do not want them to be counted as participants, so we will filter them out
        /// </summary>
        /// <param name="participants"></param>
        /// <returns></returns>
        private bool CheckIfSkypeChat(string remotePartyId)
        {
            // Either marker in the remote party id identifies a chat leg.
            return remotePartyId.Contains("app:conf:focus") || remotePartyId.Contains("app:conf:chat");
        }
        /// <summary>
        /// Poll Acano for current call leg and update logical state tree
        /// </summary>
        /// <returns>current call legs</returns>
        private ICollection<CallLeg> PollCallLegs()
        {
            // Runs before the diff, so legs it puts back into _prevCallLegs that the server no
            // longer reports show up in droppedLegs and are cleaned up in this same poll.
            OrphanCheck();

            var callLegs = _adapter.QueryActiveCallLegs();
            var calls = _adapter.QueryActiveCalls();
            // New legs are reported but not yet known; dropped legs are known but no longer
            // reported. ToList fixes both lists before the handlers change _prevCallLegs.
            var newLegs = callLegs.Except(_prevCallLegs).ToList();
            var droppedLegs = _prevCallLegs.Except(callLegs).ToList();

            var removed = false;
            var updatedVmrs = new HashSet<Vmr>();
            // Drops are handled before additions. The call stands left of || so every dropped leg
            // is processed even after one has set removed.
            foreach (var leg in droppedLegs)
                removed = HandleDroppedCallLeg(updatedVmrs, leg) || removed;

            foreach (var leg in newLegs)
                HandleNewCallLeg(callLegs, calls, newLegs, updatedVmrs, leg);

            // send key frame when number of VMRs change or at specified interval
            if (removed || DateTime.Now - _lastKeyFrameTime >= IntervalSendKeyFrame)
            {
                SendDetailDataInKeyFrame();
                return callLegs;
            }

            if (updatedVmrs.Count > 0)
            {
                Logger.Trace("{0} VMR(s) updated due to new/dropped participants for Acano system {1} #{2}", updatedVmrs.Count, System.name, System.id);
            }

            // now deal with EVENT notifications
            HashSet<string> vmrIds = null;
            // Swapping the set out under the lock lets events that arrive while this poll runs
            // collect in a fresh set.
            lock (this)
            {
                if (_changedVmr != null)
                {
                    vmrIds = _changedVmr;
                    _changedVmr = null;
                }
            }
            if (vmrIds != null)
            {
                if (vmrIds.Count > 0)
                {
                    Logger.Trace("{0} VMR(s) updated due to updated participants for Acano system {1} #{2}", vmrIds.Count, System.name, System.id);
                }
                foreach (var vmrId in vmrIds)
                {
                    Vmr vmr;
                    // Ids of VMRs that are not cached are ignored.
                    if (_vmrCache.TryGetValue(vmrId, out vmr)) updatedVmrs.Add(vmr);
                }
            }

            if (updatedVmrs.Count > 0)
            {
                // A VMR that closed sets removed and takes the key-frame path, so a delta carries
                // only VMRs still in _vmrCache.
                var obj = new { id = System.id, type = "detail-delta", CallsNow = _vmrCache.Count, Vmrs = updatedVmrs };
                Helper.UploadRealTimeSystemDoc(ToJson(obj));
                Logger.Debug("{0} VMR(s) updated for Acano system {1} #{2}", updatedVmrs.Count, System.name, System.id);
            }
            return callLegs;
        }

        /// <summary>
        /// Exceptions are caught and logged; because the leg is then not added to _prevCallLegs, it
        /// is retried on the next poll.
        /// </summary>
        private void HandleNewCallLeg(HashSet<CallLeg> currentCallLegs, HashSet<CallRecord> callRecords, List<CallLeg> newCallLegs, HashSet<Vmr> updatedVmrs, CallLeg leg)
        {
            try
            {
                var part = _participantRefreshCache.GetEntry(leg.Id);
                var remoteUri = part.RemoteAddress;
                // A participant without a remote address is skipped without being recorded, so it
                // counts as new again on the next poll.
                if (string.IsNullOrEmpty(remoteUri))
                    return;
                Vmr vmr;
                // The VMR is queried again when it is not cached, has no name or was provisionally
                // named as a gateway P2P call; the cached instance, or null, is passed to
                // QueryVmr.
                if (!_vmrCache.TryGetValue(leg.CallId, out vmr) || vmr.Name == null || vmr.Name == AcanoGWP2P)
                {
                    vmr = _adapter.QueryVmr(leg.CallId, vmr);

                    // For unnamed VMRs: a gateway call whose matched participant has the
                    // conference marker becomes SkypeConf, a gateway call without it becomes
                    // AcanoGWP2P unless already SkypeConf, and any other call takes its call
                    // record's name.
                    if (vmr.Name == "Unnamed")
                    {
                        if (CheckIfAcanoGateway(leg, callRecords))
                        {
                            if (!CheckIfAcanoP2P(newCallLegs, leg))
                            {
                                vmr.Name = SkypeConf;
                            }
                            else
                            {
                                //Aways set the VMR name to the first created skype call leg.It could have been a P2P call
                                //but was once a skype conference it will remain that way.
                                if (vmr.Name != SkypeConf)
                                {
                                    vmr.Name = AcanoGWP2P;
                                }
                            }
                        }
                        else
                        {
                            // Single throws when no call record, or more than one, has this id;
                            // the catch below then defers the leg to the next poll.
                            var callRecord = callRecords.Single(call => call.Id == leg.CallId);
                            vmr.Name = callRecord.Name;
                        }
                    }
                    // Keyed by the id of the returned VMR, not by leg.CallId.
                    _vmrCache[vmr.Id] = vmr;
                    Logger.Debug("New VMR {0} for Acano system {1} #{2}", leg.CallId, System.name, System.id);
                }

                //Skype Call Specific Handling 
                var skipAdding = false;
                // A presentation leg is not added as a participant; it marks a presentation
                // channel on the participant that shares its call group id. Both lookups use
                // Single, so a missing or ambiguous match throws and the leg is retried.
                if (CheckIfSkypePresentation(part))
                {
                    skipAdding = true;
                    var originalParticipant = GetOriginalParticipantFromPresentationGroupId(vmr, part.AcanoCallGroupId);
                    var originalCallLeg = currentCallLegs.Single(c => c.Id == originalParticipant.Id);

                    // Incoming sets RxPresentation, which Presentation reports as "Receiving";
                    // outgoing sets TxPresentation, reported as "Sending".
                    if (part.AcanoLegDirection == "incoming")
                    {
                        originalParticipant.RxPresentation = new Channel();
                    }
                    else if (part.AcanoLegDirection == "outgoing")
                    {
                        originalParticipant.TxPresentation = new Channel();

                    }
                    else
                    {
                        Logger.Warn("Unexpected Skype presentation call leg direction: {0}", part.AcanoLegDirection);
                    }
                }
                else if (CheckIfSkypeChat(remoteUri))
                {
                    skipAdding = true;
                    _participantRefreshCache.Clear(leg.Id);
                }

                // The VMR counts as updated even for skipped legs, so presentation changes reach
                // the delta upload.
                updatedVmrs.Add(vmr);
                if (!skipAdding)
                {
                    _participantRefreshCache.Set(leg.Id, part);
                    vmr.AddParticipant(part);
                    Logger.Debug("New Participant {0} for Acano system {1} #{2}", leg.Id, System.name, System.id);
                }
                else
                {
                    _participantRefreshCache.Clear(leg.Id);
                }
                // Only reached when nothing above threw.
                _prevCallLegs.Add(leg);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Can't process NEW call leg id: {0}. Will retry it on the next cycle.", leg.Id);
            }
        }

        /// <summary>
        /// Returns true only when the drop emptied a VMR and it was removed from _vmrCache.
        /// </summary>
        private bool HandleDroppedCallLeg(HashSet<Vmr> updatedVmrs, CallLeg leg)
        {
            var removed = false;
            try
            {
                Vmr vmr;
                if (!_vmrCache.TryGetValue(leg.CallId, out vmr))
                {
                    Logger.Error("Missing VMR {0} of CallLeg {1} for Acano system {2} #{3}", leg.CallId, leg.Id, System.name, System.id);
                }
                else
                {
                    Participant part;
                    var participantToDrop = _participantRefreshCache.GetEntry(leg.Id);
                    // A null cache entry takes the normal removal branch. SingleOrDefault throws
                    // when several participants share the group id, and the catch then leaves the
                    // leg for the next poll.
                    if (participantToDrop != null && CheckIfSkypePresentation(participantToDrop))
                    {
                        //Since we don't receive new call leg ids from Acano for presentation change events,
                        // we will have an issue removing the skype presentation, so we will assume that the
                        // first channel in the group which was notified by Acano channel is the incoming or
                        // outgoing presentation stream which is dropped.
                        part = vmr.Participants.SingleOrDefault(p => p.AcanoCallGroupId == participantToDrop.AcanoCallGroupId);
                        if (part != null)
                        {
                            part.RxPresentation = null;
                            part.TxPresentation = null;
                        }
                    }
                    else
                    {
                        part = vmr.RemoveParticipant(leg.Id);
                        if (part != null)
                            Logger.Debug("Dropped Participant {0} for Acano system {1} #{2}", leg.Id, System.name, System.id);
                        else
                            Logger.Error("Missing Participant {0} for Acano system {1} #{2}", leg.Id, System.name, System.id);

                        // The last participant leaving closes the VMR, which sets removed and
                        // forces a key frame in PollCallLegs.
                        if (vmr.IsEmpty())
                        {
                            Logger.Debug("VMR closed: {0} for Acano system {1} #{2}", vmr.Id, System.name, System.id);
                            _vmrCache.Remove(vmr.Id);
                            removed = true;
                        }
                        updatedVmrs.Add(vmr);
                    }
                }
                // Runs in both branches and when the VMR is missing; an exception above skips it,
                // so the leg stays in _prevCallLegs and is reported as dropped again next poll.
                _participantRefreshCache.Clear(leg.Id);
                _prevCallLegs.Remove(leg);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Can't process DROPPED call leg id: {0}. Will retry it on the next cycle.", leg.Id);
            }
            return removed;
        }

        private Participant GetOriginalParticipantFromPresentationGroupId(Vmr vmr, string groupId)
        {
            // Throws unless exactly one participant has the group id.
            return vmr.Participants.Single(p => p.AcanoCallGroupId == groupId);
        }
        /// <summary>
        /// Loop through all cached participants, perform consistency check of all current participants.
        /// Explicitly added for a fail-safe context to ensure that we are clearing up any non-compliance with
        /// abstract data records, generated internally. 
        /// This check will exist for all call participants in a non-completed P2P Call as well
        /// </summary>
        private void OrphanCheck()
        {
            // Runs at most once every ten minutes.
            if (_lastOrphanCheckTime.AddMinutes(10) > DateTime.Now)
                return;
            try
            {
                foreach (var vmr in _vmrCache.Values)
                {
                    foreach (var part in vmr.Participants)
                    {
                        // Add returns true when no tracked leg matches this participant; that leg
                        // then joins droppedLegs in PollCallLegs if the server no longer reports
                        // it.
                        if (_prevCallLegs.Add(new CallLeg { Id = part.Id, CallId = vmr.Id }))
                            Logger.Error("orphan participant found: {0} for Acano system {1} #{2}", part.Id, System.name, System.id);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error during OrphanCheck() for Acano system {0} #{1}", System.name, System.id);
            }
            // Updated even after an error, so a failing check is not retried before the next
            // ten-minute window.
            _lastOrphanCheckTime = DateTime.Now;
        }

        /// <summary>
        /// May be called from another thread; shares lock(this) with PollCallLegs and creates the
        /// set lazily after each swap.
        /// </summary>
        private void OnVmrChange(string vmrId)
        {
            lock (this)
            {
                if (_changedVmr == null) _changedVmr = new HashSet<string>();
                _changedVmr.Add(vmrId);
            }
        }

        /// <summary>
        /// send key frame
        /// </summary>
        private void SendDetailDataInKeyFrame()
        {
            // Sends every cached VMR and restarts the key-frame interval.
            var rt = new { id = System.id, type = "detail-key", CallsNow = _vmrCache.Count, Vmrs = _vmrCache.Values };
            Helper.UploadRealTimeSystemDoc(ToJson(rt));
            _lastKeyFrameTime = DateTime.Now;
        }

        /// <summary>
        /// Serializes with null members omitted, and members marked JsonIgnore are excluded; both
        /// upload payloads go through this method.
        /// </summary>
        internal static string ToJson(object obj)
        {
            var sb = new StringWriter();
            var writer = new JsonSerializer();
            writer.NullValueHandling = NullValueHandling.Ignore;
            writer.Serialize(sb, obj);
            return sb.ToString();
        }

        /// <summary>
        /// start a daemon thread to keep participant detail up-to-date
        /// </summary>
        private void StartRefreshing()
        {
            // At most one refresh thread runs; it resets the field when it exits, so a later call
            // can start a new one.
            if (_refreshingThread == null)
            {
                _refreshingThread = new Thread(RefreshParticipants) { IsBackground = true };
                _refreshingThread.Start();
            }
        }

        private void RefreshParticipants()
        {
            // Tags this thread's log output with the system id.
            ServerLoggingTarget.CurrentContext = System.id;
            Logger.Debug("Starting participant detail refreshing thread for Acano system {0} #{1}", System.name, System.id);
            // Loops until the collector is inactive, pausing 1 second after a successful refresh
            // and 5 seconds after a failure.
            while (IsActive)
            {
                try
                {
                    _participantRefreshCache.Refresh(); // may lead to orphans
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error when refreshing Participant(CallLeg) detail for Acano system {0} #{1}", System.name, System.id);
                    Thread.Sleep(5000);
                }
            }
            Logger.Debug("Participant detail refreshing thread terminated for Acano system {0} #{1}", System.name, System.id);
            _refreshingThread = null;
        }
    }

    /// <summary>
    /// The constructor always sets RecordType to "active-vmr".
    /// </summary>
    public class ActiveVmrsDetail
    {
        [JsonProperty(PropertyName = "id")]
        public long Id;
        [JsonProperty(PropertyName = "type")]
        public string Type;
        [JsonProperty(PropertyName = "recordType")]
        public string RecordType;

        public int CallsNow;
        public Vmr[] Vmrs;

        public ActiveVmrsDetail()
        {
            RecordType = "active-vmr";
        }
    }

    /// <summary>
    /// Equality and hash code use Id only, so sets keyed on Vmr treat VMRs with the same id as one.
    /// </summary>
    public class Vmr
    {
        [JsonProperty(PropertyName = "id", Order = -2)]
        public string Id;

        [JsonProperty(PropertyName = "name", Order = -1)]
        public string Name;

        public string Alias;
        public DateTime StartTime;
        public double? QualityRating;
        public string ActiveConferenceId;
        [JsonIgnore]
        internal bool StartTimeSet;

        /// <summary>
        /// True when any participant's Presentation is not "None" (case-insensitive), i.e. it is
        /// sending or receiving a presentation.
        /// </summary>
        public bool Presenting
        {
            get
            {
                return _parts.Any(p => p.Presentation != null && p.Presentation.ToLower() != "none");
            }
        }

        readonly List<Participant> _parts = new List<Participant>();

        /// <summary>
        /// The getter returns a copy of the list; the setter appends to the existing participants
        /// and does not set their Parent.
        /// </summary>
        public Participant[] Participants
        {
            get { return _parts.ToArray(); }
            set { _parts.AddRange(value); }
        }

        public int NumOfParticipants
        {
            get { return _parts == null ? 0 : _parts.Count; }
        }

        public void AddParticipant(Participant participant)
        {
            _parts.Add(participant);
            participant.Parent = this;
        }

        /// <summary>
        /// Removes the first participant with the id and returns at once, before the loop reaches
        /// the modified list again; null when none matches.
        /// </summary>
        public Participant RemoveParticipant(string id)
        {
            foreach (var participant in _parts)
            {
                if (participant.Id == id)
                {
                    _parts.Remove(participant);
                    return participant;
                }
            }
            return null;
        }

        public Participant FindParticipant(string id)
        {
            return _parts == null ? null : _parts.FirstOrDefault(part => part.Id == id);
        }

        public bool IsEmpty()
        {
            return _parts.Count == 0;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is Vmr && Id.Equals(((Vmr)obj).Id);
        }

        /// <summary>
        /// Compares name, id, start time, alias and participant count, then each participant
        /// against the one with the same id in the other VMR; a missing match or any exception
        /// gives false. QualityRating and ActiveConferenceId are not compared.
        /// </summary>
        public bool Similiar(Vmr other)
        {
            if (other == null || Name != other.Name || Id != other.Id ||
                StartTime != other.StartTime || Alias != other.Alias || Participants.Length != other.Participants.Length)
                return false;
            try
            {
                foreach (var part in Participants)
                {
                    var otherPart = other.FindParticipant(part.Id);
                    if (!part.Similiar(otherPart))
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// LastUpdatedTime is excluded from JSON.
    /// </summary>
    public class SkypeVmr : Vmr
    {
        /// <summary>
        /// Used to not update a conference too frequently (generally updated each time a participant changes state)
        /// </summary>
        [JsonIgnore]
        internal DateTime LastUpdatedTime;

        public SkypeVmr()
        {
        }
    }

    public class Participant
    {
        [JsonProperty(PropertyName = "id", Order = -2)]
        public string Id;

        public string vmrId;

        [JsonProperty(PropertyName = "name", Order = -1)]
        public string Name;

        public string RemoteAddress;
        public string LocalAddress;

        public string AcanoSubType; // main, presentationPrimary, recording
        public string AcanoLyncSubType;
        public string AcanoLegDirection;
        public string AcanoCallGroupId;
        public string Protocol;
        public int? BitRate;

        public DateTime StartTime;

        public Channel TxVideo;
        public Channel RxVideo;
        public Channel TxAudio;
        public Channel RxAudio;
        public Channel TxPresentation;
        public Channel RxPresentation;

        /// <summary>
        /// Summed over the active legs by GetSystemStatusData; excluded from uploads.
        /// </summary>
        [JsonIgnore]
        internal int MediaTokenQty;

        [JsonIgnore]
        internal string Type;
        [JsonIgnore]
        internal string InternalName;// used in Similiar() to check if attribute changed

        [JsonIgnore]
        internal Vmr Parent;

        /// <summary>
        /// "Video" when any video or presentation channel exists, "Audio" when only audio exists,
        /// "Control" when there is no channel.
        /// </summary>
        public string CallType
        {
            get
            {
                if (TxVideo == null && RxVideo == null &&
                    TxPresentation == null && RxPresentation == null)
                {
                    if (TxAudio == null && RxAudio == null)
                        return "Control"; // no audio or video in call leg
                    return "Audio"; // has audio but not video
                }
                return "Video"; // has video
            }
        }

        /// <summary>
        /// Receiving takes precedence: a participant with both presentation channels reports
        /// "Receiving".
        /// </summary>
        public string Presentation
        {
            get
            {
                if (RxPresentation == null)
                    return TxPresentation == null ? "None" : "Sending";
                return "Receiving";
            }
        }

        public string Encryption = "Unknown";

        /// <summary>
        /// Fixed order of transmit audio, presentation and video, then receive; Similiar compares
        /// two participants index by index, so both sides depend on this order.
        /// </summary>
        public Channel[] getChannelArray()
        {
            var channels = new Channel[6];
            channels[0] = TxAudio;
            channels[1] = TxPresentation;
            channels[2] = TxVideo;
            channels[3] = RxAudio;
            channels[4] = RxPresentation;
            channels[5] = RxVideo;
            return channels;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is Participant && Id.Equals(((Participant) obj).Id);
        }

        /// <summary>
        /// Channels are checked only where this participant has one, so a channel present only on
        /// the other side does not fail the check; RemoteAddress, StartTime and BitRate are not
        /// compared.
        /// </summary>
        public bool Similiar(Participant other)
        {
            if (other == null ||
                Name != other.Name || InternalName != other.InternalName ||
                LocalAddress != other.LocalAddress || Id != other.Id ||
                Type != other.Type)
                return false;
            var myChannels = getChannelArray();
            var otherChannels = other.getChannelArray();
            for (var i = 0; i < myChannels.Length; ++i)
            {
                if (myChannels[i] != null && !myChannels[i].Similiar(otherChannels[i]))
                    return false;
            }
            return true;
        }
    }
}
