/*
 * Collects real-time capacity, load and call-detail data from one conferencing system through a
 * PexipAdapter, and turns it into documents for upload. GetRealTimeData drives each cycle in this
 * order: license counts, per-location port limits and media load, a fresh participant query, the
 * participant/Vmr diff, and endpoint presence. Two background threads keep refreshing caches of
 * participant quality and system-location statistics while IsActive holds, and GetRealTimeData
 * reads those caches instead of querying every location itself. Vmr changes raised by the adapter
 * are collected under lock(this) and drained by the poll, which sends either a full key frame or a
 * delta.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Sellano.Common;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.RealTime.Presence;
using NLog;
using Newtonsoft.Json;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    ///     Real time collector for Pexip infinity system.
    /// </summary>
    public sealed class PexipRealTimeCollector : RealTimeCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// How long a location name fetched from the configuration API is reused before
        /// RefreshSystemLocation queries it again.
        /// </summary>
        private static readonly TimeSpan sysLocationNameCacheDuration = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Shared by the real-time and detail setup paths; whichever runs first creates it and the
        /// other reuses it.
        /// </summary>
        private PexipAdapter _adapter;
        /// <summary>
        /// Lower bound for both refresh caches' TTL when AdjustRefreshFrequency or
        /// AdjustSysLocRefreshFrequency shrinks it; read from the "rt.detail.refresh.interval"
        /// setting with a default of 10.
        /// </summary>
        private int _minRefreshTtl;
        /// <summary>
        /// Each collector keeps its own timer, so one Pexip system's check does not hold back
        /// another's. The first orphan check runs at least ten minutes after the collector is made.
        /// </summary>
        private DateTime _lastOrphanCheckTime = DateTime.Now;
        private Thread _refreshingThread;
        private RefreshingCache<string, Participant> _participantRefreshingCache;
        /// <summary>
        /// Vmrs reported by the adapter's change event, waiting for the next poll; null means
        /// nothing is pending, and the poll swaps it back to null under lock(this).
        /// </summary>
        private List<Vmr> _changedVmr;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first poll always finds the key-frame interval
        /// elapsed and sends a full key frame.
        /// </summary>
        private DateTime _lastKeyFrameTime;

        /// <summary>
        /// Participant set from the previous poll, diffed against the fresh query to find joins and
        /// drops; OrphanCheck can also add entries to it.
        /// </summary>
        private HashSet<Participant> _prevParts = new HashSet<Participant>();
        private RefreshingCache<string, SystemLocation> _sysLocRefreshingCache;
        private Thread _sysLocRefreshingThread;
        /// <summary>
        /// Latest participant query result, replaced at each GetRealTimeData and read by both the
        /// detail diff and the presence pass.
        /// </summary>
        private HashSet<Participant> _cachedParticipants;
        /// <summary>
        /// Maps a system location id to the time its name was fetched and the name itself.
        /// </summary>
        private Dictionary<string, Tuple<DateTime, string>> _sysLocationNameCache;

        private HashSet<string> _aliasesRegistered = new HashSet<string>();

        private HashSet<string> _aliasesInCall = new HashSet<string>();

        /// <summary>
        /// Presence snapshot from the previous cycle, used as the baseline for change detection.
        /// </summary>
        private Dictionary<string, PresenceStatus> _presenceCache = new Dictionary<string, PresenceStatus>();

        internal PexipRealTimeCollector(ViSystem system)
            : base(system)
        {
            // With real-time collection disabled, no adapter, caches or threads are created and
            // those fields stay null.
            if (!RtEnabled)
            {
                return;
            }

            InitForRealTime(system);
            InitForDetail(system);
        }

        public override IDictionary<string, object> GetRealTimeData()
        {
            // Keys written here include VideoPortNow, VideoPortLimit, the three hardware limits,
            // MediaLoad and SystemLocations.
            var resultData = new Dictionary<string, object>();

            // video port limit data
            GetLicenseData(resultData);

            // get the data per system location
            var audioPortLimit = 0;
            var videoPortLimit = 0;
            var videoPortSdLimit = 0;
            var resultSysLocations = new List<SystemLocation>();
            double mediaLoad = 0;
            // Port limits come from this status listing on every call, while names and media load
            // come from the background-refreshed cache.
            foreach(var sysLocation in _adapter.GetApiResponseObjects("/status/v1/system_location/"))
            {
                var id = (string)sysLocation["id"];
                var maxAudioCalls = (int)sysLocation["max_audio_calls"];
                var maxHdCalls = (int)sysLocation["max_hd_calls"];
                var maxSdCalls = (int)sysLocation["max_sd_calls"];
                // Limits are added up for every listed location, including ones skipped below for
                // lacking cached statistics.
                audioPortLimit += maxAudioCalls;
                videoPortLimit += maxHdCalls;
                videoPortSdLimit += maxSdCalls;

                var sys = _sysLocRefreshingCache.GetEntry(id);
                if (sys == null)
                {
                    // sys ==null is possible when refreshing thread has created entry, but it didn't successfully fetch statistics.
                    continue;
                }
                if (sys.MediaLoad == null)
                {
                    continue;
                }
                
                // The cached entry gets the port limits just read before it is copied, so the copy
                // carries both fresh limits and the last refreshed load.
                sys.AudioPorts = maxAudioCalls;
                sys.VideoPorts = maxHdCalls;
                sys.VideoSdPorts = maxSdCalls;
                // A copy is sent so the background thread can keep mutating the cached object
                // while the result is serialized.
                resultSysLocations.Add(new SystemLocation(sys));
                // Each location's load is weighted by its HD call limit; the sum is divided by the
                // total HD limit below.
                mediaLoad += sys.MediaLoad.Value * maxHdCalls;
            }

            // the resource usage of a system is calculated in a per system location manner.
            // compute the resource usage of all system is done in a weighted mean fashion
            // by the denominator of weight: the video port limits defined in each system location
            // the numerator of weight: corresponding media load calculated in each system location
            resultData["AudioPortHardwareLimit"] = audioPortLimit;
            resultData["VideoPortHardwareLimit"] = videoPortLimit;
            resultData["VideoPortSdHardwareLimit"] = videoPortSdLimit;
            // Example: location A with 100 HD calls at load 0.5 and B with 50 HD calls at load 0.2
            // give (50 + 10) / 150 = 0.4.
            resultData["MediaLoad"] = mediaLoad / videoPortLimit;

            resultData["SystemLocations"] = resultSysLocations;

            // dynmaically adjust refreshing frequency
            AdjustSysLocRefreshFrequency(resultSysLocations.Count);

            // The participant query must run before the next two calls, because both read
            // _cachedParticipants.
            _cachedParticipants = _adapter.QueryParticipants();
            PollRealtimeDetailData();
            UpdateEndpointPresenceStatus();
            return resultData;
        }

        private void GetLicenseData(Dictionary<string, object> resultData)
        {
            // Version 9 and later read current and total ports from the licensing status; older
            // versions count participants and sum license records.
            int majorVersion = _adapter.MajorVersion;

            // since Pexip 9, we can get licensing information from the licensing status endpoint.
            // see manual: http://docs.pexip.com/api_manager/api_status.htm#licensing
            if (majorVersion >= 9)
            {
                var objLicensing = _adapter.Query("/status/v1/licensing/");
                var objects = objLicensing["objects"];
                // Only the first object of the licensing status is read for both values.
                resultData["VideoPortNow"] = (int)objects[0]["port_count"];
                resultData["VideoPortLimit"] = (int)objects[0]["port_total"];
                return;
            }
            
            // fall back to legacy licensing endpoint.
            resultData["VideoPortNow"] = _adapter.CountParticipants();

            // get number current licenses
            var objs = _adapter.Query("/configuration/v1/licence/");
            // Running total of concurrent plus overdraft ports across licenses that are unexpired
            // and grant ports.
            var concurrentSessions = 0;
            foreach (var objLicense in objs["objects"])
            {
                // The outer catch turns any failure while reading one license, such as a missing
                // or non-numeric concurrent field, into a warning, so one bad record does not stop
                // the total.
                try
                {
                    // expiration date might be null if this is an evaluation license
                    var expirationDateStr = "";
                    try
                    {
                        // The inner catch covers a date that cannot be parsed; that license is
                        // logged and left out of the total.
                        expirationDateStr = (string)objLicense["expiration_date"];

                        // if license does not have an expiration date, skip it
                        if (string.IsNullOrEmpty(expirationDateStr))
                            continue;

                        // check if license is for an expired evaluation license
                        if (!"PERMANENT".Equals(expirationDateStr.ToUpper()))
                        {
                            // Any value other than PERMANENT, compared without regard to case, is
                            // parsed as a date.
                            var expirationDateTime = DateTime.Parse(expirationDateStr);
                            // A license still counts until one full day after its expiration date
                            // has passed in UTC.
                            if (expirationDateTime.AddDays(1) <= DateTime.UtcNow)
                                continue;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e, "Unable to parse license expiration date \"{0}\" for Pexip system {1} #{2}", expirationDateStr, System.name, System.id);
                        continue;
                    }

                    // get license features
                    var features = (string)objLicense["features"];
                    // Only licenses whose features text contains "INCREMENT port" add to the video
                    // port limit.
                    if (string.IsNullOrEmpty(features) || !features.Contains("INCREMENT port"))
                    {
                        continue;
                    }

                    // The overdraft allowance is counted as extra capacity on top of the
                    // concurrent count.
                    concurrentSessions += (int)objLicense["concurrent"];
                    concurrentSessions += (int)objLicense["concurrent_overdraft"];
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Unable to parse Pexip license \"{0}\" for Pexip system {1} #{2}", objLicense, System.name, System.id);
                }
            }
            // The sum stays 0 when no license qualifies.
            resultData["VideoPortLimit"] = concurrentSessions;
        }

        private void InitForRealTime(ViSystem system)
        {
            if (_adapter == null)
            {
                _adapter = new PexipAdapter(system);
            }
            // Starts empty so the first poll's diff has a baseline before any participants are
            // queried.
            _cachedParticipants = new HashSet<Participant>();
            _sysLocationNameCache = new Dictionary<string, Tuple<DateTime, string>>();
            // RefreshSystemLocation is the callback the cache uses to fill or update each entry.
            _sysLocRefreshingCache = new RefreshingCache<string, SystemLocation>(RefreshSystemLocation);

            StartRefreshingSystemLocations();
        }

        private void StartRefreshingSystemLocations()
        {
            // A running thread is never started twice; the thread clears this field itself when it
            // exits.
            if (_sysLocRefreshingThread != null)
            {
                return;
            }

            _sysLocRefreshingThread = new Thread(RefreshSystemLocations) { IsBackground = true };
            _sysLocRefreshingThread.Start();
        }

        private void RefreshSystemLocations()
        {
            // Tags this thread's log output with the system id.
            ServerLoggingTarget.CurrentContext = System.id;

            Logger.Debug("Starting system location refreshing thread for Pexip system {0} #{1}", System.name, System.id);
            // Stops once IsActive turns false; refreshes roughly once a second and waits five
            // seconds after an error before trying again.
            while (IsActive)
            {
                try
                {
                    _sysLocRefreshingCache.Refresh();
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error when refreshing system locations for Pexip system {0} #{1}", System.name,
                        System.id);
                    Thread.Sleep(5000);
                }
            }
            Logger.Debug("System location refreshing thread terminated for Pexip system {0} #{1}", System.name, System.id);

            // Clearing the field lets StartRefreshingSystemLocations start a new thread later.
            _sysLocRefreshingThread = null;
        }

        private void AdjustSysLocRefreshFrequency(int count)
        {
            var currentTtl = _sysLocRefreshingCache.Ttl;
            // Lengthens the TTL by half when there are many entries for each unit of TTL. Example:
            // 200 locations with TTL 10 give 20, so the TTL becomes 15.
            if (count / currentTtl >= 20)
            {
                _sysLocRefreshingCache.Ttl = currentTtl + currentTtl / 2;
                Logger.Debug("extend TTL of system location cache to {0}", _sysLocRefreshingCache.Ttl);
            }
            else if (currentTtl > _minRefreshTtl && count / currentTtl <= 1)
            {
                // Halves the TTL, but never below _minRefreshTtl, when the load per TTL unit is at
                // most 1. Example: 5 locations, TTL 30 and minimum 10 give TTL 15.
                _sysLocRefreshingCache.Ttl = Math.Max(currentTtl / 2, _minRefreshTtl);
                Logger.Debug("reduce TTL of system location cache to {0}", _sysLocRefreshingCache.Ttl);
            }
        }

        /// <summary>
        /// Cache callback that receives an id and the existing entry (null for a new one) and
        /// returns the updated entry, or null when the fetch fails.
        /// </summary>
        private SystemLocation RefreshSystemLocation(string id, SystemLocation sysLocation)
        {
            try
            {
                if (sysLocation == null)
                {
                    sysLocation = new SystemLocation(id);
                }

                // retrieve name of system location.
                if (_sysLocationNameCache.ContainsKey(id) && 
                    _sysLocationNameCache[id].Item1 + sysLocationNameCacheDuration > DateTime.Now)
                {
                    // A name fetched less than ten minutes ago is reused, which avoids a
                    // configuration query on every refresh.
                    sysLocation.Name = _sysLocationNameCache[id].Item2;
                }
                else
                {
                    var objSchema = _adapter.Query("/configuration/v1/system_location/{0}/", id);
                    sysLocation.Name = (string)objSchema["name"];
                    // The name cache is written only after a successful query, so a failed query
                    // retries on the next refresh.
                    _sysLocationNameCache[id] = new Tuple<DateTime, string>(DateTime.Now, (string)objSchema["name"]);
                }
                
                // retrieve media load of system location
                var objStats = _adapter.Query("/status/v1/system_location/{0}/statistics/", id);
                // The API reports a percentage; 45 becomes 0.45, which is the form the weighted
                // mean in GetRealTimeData uses.
                sysLocation.MediaLoad = (double)objStats["media_load"] * 0.01; //treat percentage as a double value.

                return sysLocation;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Unable to refresh system location data for ID \"{0}\" for Pexip system {1} #{2}. Removing associated entry...", id, System.name, System.id);
                // Removing the entry makes GetRealTimeData skip this location until a later
                // refresh succeeds.
                lock (_sysLocRefreshingCache)
                {
                    _sysLocRefreshingCache.Clear(id);
                }
                return null;
            }
        }

        private void InitForDetail(ViSystem system)
        {
            if (_adapter == null)
            {
                _adapter = new PexipAdapter(system);
            }
            // Adapter Vmr-change events feed _changedVmr, which the poll later sends as a delta.
            _adapter.OnVmrChange += OnVmrChange;
            // The adapter's quality refresh is the callback that keeps each cached participant's
            // call quality current.
            _participantRefreshingCache = new RefreshingCache<string, Participant>(_adapter.RefreshParticipantQuality);
            _minRefreshTtl = system.GetConfig("rt.detail.refresh.interval", 10);
            // The participant refreshing thread starts here, in the constructor, and runs until
            // IsActive turns false.
            StartRefreshing();
        }

        private void OnVmrChange(Vmr vmr)
        {
            lock (this)
            {
                if (_changedVmr == null)
                {
                    _changedVmr = new List<Vmr>();
                }    

                _changedVmr.Add(vmr);
            }
        }

        private void OrphanCheck()
        {
            // Runs at most once every ten minutes; earlier calls return without querying.
            if (_lastOrphanCheckTime.AddMinutes(10) > DateTime.Now)
            {
                return;
            }

            // Walks every participant of the adapter's active Vmrs, looking for ones the diff has
            // not seen.
            var vmrs = _adapter.GetActiveVmrs();
            foreach (var vmr in vmrs)
            {
                foreach (var participant in vmr.Participants)
                {
                    // HashSet.Add returns true only for a participant not already in the previous
                    // snapshot; the orphan is logged and kept in _prevParts.
                    if (_prevParts.Add(participant))
                    {
                        Logger.Error("orphan participant found: {0} for Pexip system {1} #{2}", participant.Id, System.name, System.id);
                    }
                }
            }

            // The timestamp moves only after a full pass, so a query that throws leaves the check
            // due on the next poll.
            _lastOrphanCheckTime = DateTime.Now;
        }

        private void PollRealtimeDetailData()
        {
            // Runs before the diff, so orphans added to _prevParts and missing from the fresh
            // query count as disconnected in this same poll.
            OrphanCheck();

            // TTL is tuned to the current participant count by the same rules as the
            // system-location cache.
            AdjustRefreshFrequency(_cachedParticipants.Count);

            // Participants in the fresh query but not the previous snapshot are treated as joins.
            var newParts = _cachedParticipants.Except(_prevParts);

            // Participants in the previous snapshot but not the fresh query are treated as drops.
            var disconnectedParts = _prevParts.Except(_cachedParticipants);

            // The fresh set becomes the baseline for the next poll.
            _prevParts = _cachedParticipants;


            // Set when a Vmr loses its last participant, which forces a key frame in place of a
            // delta.
            var isVmrChanged = false;
            var vmrsUpdated = new HashSet<Vmr>();

            // loop for removing participants
            foreach (var part in disconnectedParts)
            {
                // A drop without a parent Vmr is only logged, because there is no Vmr to update.
                var vmr = part.Parent;
                if (vmr == null)
                {
                    Logger.Warn("Vmr is null for participant " + part.Id);
                    continue;
                }

                // Stops the background thread from refreshing quality for a participant that has
                // left.
                _participantRefreshingCache.Clear(part.Id);
                var oldPart = vmr.RemoveParticipant(part.Id);
                if (oldPart != null)
                {
                    Logger.Debug("dropped Participant {0} for Pexip system {1} #{2}", part.Id, System.id, System.name);
                }

                // An emptied Vmr is removed from the adapter's active list; a Vmr that still has
                // participants is sent in the delta.
                if (vmr.IsEmpty())
                {
                    Logger.Debug("VMR closed: {0} for Pexip system {1} #{2}", vmr.Id, System.id, System.name);
                    _adapter.RemoveActiveVmr(vmr.Id);
                    isVmrChanged = true;
                }
                else
                {
                    vmrsUpdated.Add(vmr);
                }
            }

            // loop for adding participants
            foreach (var part in newParts)
            {
                // The parent Vmr goes into the delta even when the quality fetch below fails.
                vmrsUpdated.Add(part.Parent);

                try
                {
                    // Quality is fetched at once, so the first upload already has values; then the
                    // participant joins the periodic refresh.
                    _adapter.RefreshParticipantQuality(part.Id, part);
                    // Only reached when the fetch succeeds; after a WebException the participant
                    // is not cached for refresh.
                    _participantRefreshingCache.Set(part.Id, part);
                    Logger.Debug("new Participant {0} for Pexip system {1} #{2}", part.Id, System.name, System.id);
                }
                catch (WebException e)
                {
                    Logger.Debug(e, "Exception in refreshing participant quality for participant {0} {1} on Pexip system {2} #{3}", part.Id, part.Name, System.name, System.id);
                }
            }

            if (vmrsUpdated.Count > 0)
            {
                Logger.Trace("{0} VMR(s) updated due to new/dropped participants for Pexip system {1} #{2}", vmrsUpdated.Count, System.name, System.id);
            }

            // loop for updated participants
            List<Vmr> changedVmrs;
            // Pending changes are taken under the same lock OnVmrChange uses, so an event arriving
            // during the poll goes to a new list.
            lock (this)
            {
                // Draining happens before the key-frame check, so a key frame also consumes
                // pending changes, since it carries every active Vmr.
                changedVmrs = _changedVmr;
                _changedVmr = null;
            }

            // check if a key frame needs to be sent
            if (isVmrChanged || (DateTime.Now - _lastKeyFrameTime >= IntervalSendKeyFrame))
            {
                // A key frame sends every active Vmr and replaces the delta for this poll.
                SendDetailDataInKeyFrame();
                return;
            }

            if (changedVmrs != null && changedVmrs.Count > 0)
            {
                Logger.Trace("{0} VMR(s) updated due to updated participants for Pexip system {1} #{2}", changedVmrs.Count, System.name, System.id);
                // Vmrs changed by adapter events are merged with those changed by joins and drops;
                // the set removes duplicates.
                vmrsUpdated.UnionWith(changedVmrs);
            }

            // When nothing changed, no delta is uploaded.
            if (vmrsUpdated.Count <= 0)
            {
                return;
            }

            var vmrArray = vmrsUpdated.ToArray();
            // The delta carries only the changed Vmrs but the full active count, so the receiver
            // can tell the total.
            var update = new
            {
                system_id = System.id,
                data_type = "detail-delta",
                active_vmr_count = _adapter.GetActiveVmrs().Count,
                vmr_json = vmrArray
            };

            // Null members are left out of the uploaded JSON by ToJson.
            Helper.UploadRealTimeSystemDoc(ToJson(update));
            Logger.Debug("{0} VMR(s) updated for Pexip system {1} #{2}", vmrsUpdated.Count, System.name, System.id);
        }

        private void StartRefreshing()
        {
            // The participant refreshing thread is created only once; RefreshParticipants clears
            // the field when it ends.
            if (_refreshingThread == null)
            {
                _refreshingThread = new Thread(RefreshParticipants) { IsBackground = true };
                _refreshingThread.Start();
            }
        }

        private void RefreshParticipants()
        {
            ServerLoggingTarget.CurrentContext = System.id;

            Logger.Debug("Starting participant detail refreshing thread for Pexip system {0} #{1}", System.name, System.id);
            // Stops once IsActive turns false; refreshes roughly once a second and waits five
            // seconds after an error.
            while (IsActive)
            {
                try
                {
                    _participantRefreshingCache.Refresh();
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error when refreshing Participant detail for Pexip system {0} #{1}", System.name, System.id);
                    Thread.Sleep(5000);
                }
            }
            Logger.Debug("Participant detail refreshing thread terminated for Pexip system {0} #{1}", System.name, System.id);

            // Clearing the field allows StartRefreshing to create a new thread later.
            _refreshingThread = null;
        }

        private void AdjustRefreshFrequency(int count)
        {
            var currentTtl = _participantRefreshingCache.Ttl;
            // Example: 300 participants with TTL 10 give 30, at least 20, so the TTL grows to 15.
            if (count / currentTtl >= 20)
            {
                _participantRefreshingCache.Ttl = currentTtl + currentTtl / 2;
                Logger.Debug("extend TTL of call quality cache to {0}", _participantRefreshingCache.Ttl);
            }
            else if (currentTtl > _minRefreshTtl && count / currentTtl <= 1)
            {
                // Example: 8 participants, TTL 40 and minimum 10 give at most 1, so the TTL
                // becomes max(20, 10) = 20.
                _participantRefreshingCache.Ttl = Math.Max(currentTtl / 2, _minRefreshTtl);
                Logger.Debug("reduce TTL of call quality cache to {0}", _participantRefreshingCache.Ttl);
            }
        }

        private void SendDetailDataInKeyFrame()
        {
            // Sends a full snapshot of every active Vmr, whatever changed since the last upload.
            var vmrArray = _adapter.GetActiveVmrs().ToArray();
            var update = new
            {
                system_id = System.id,
                data_type = "detail-key",
                active_vmr_count = vmrArray.Length,
                vmr_json = vmrArray
            };
            Helper.UploadRealTimeSystemDoc(ToJson(update));
            // Resets the interval that decides when the next key frame is forced.
            _lastKeyFrameTime = DateTime.Now;
        }

        internal static string ToJson(object obj)
        {
            var writer = new System.IO.StringWriter();
            // Null-valued properties are omitted, so SystemLocation fields that were never set do
            // not appear.
            new JsonSerializer { NullValueHandling = NullValueHandling.Ignore }.Serialize(writer, obj);
            return writer.ToString();
        }

        private void UpdateEndpointPresenceStatus()
        {
            // Presence is rebuilt from the participant set queried in this cycle and a fresh
            // registration query.
            Logger.Debug("Starting endpoint status update for Pexip system {0} #{1}", System.name, System.id);
            CollectActiveParticipantsData();
            CollectRegistrationAliasesData();
            // The map covers only the addresses AliasPresenceManager lists as relevant.
            var currentPresenceData = GeneratePresenceData();
            // The new map is compared with the previous cycle's before it replaces the cache.
            DoChangeDetection(currentPresenceData, _presenceCache);
            lock (_presenceCache)
            {
                _presenceCache = currentPresenceData;
            }
            Logger.Debug("Endpoint status has been updated for Pexip system {0} #{1}", System.name, System.id);
        }

        /// <summary>
        /// Collects and stores the addresses of all the current participants of 
        /// conferences hosted in this system.
        /// </summary>
        private void CollectActiveParticipantsData()
        {
            Logger.Debug("Collecting active participants data for Pexip system {0} #{1}", System.name, System.id);
            // Built in a new set and then swapped in, so GetAliasStatus reads either the old set
            // or the complete new one.
            var aliasesInCall = new HashSet<string>();
            // Participants without a remote address are skipped.
            var relevantParticipants = _cachedParticipants.Where(participant => !string.IsNullOrEmpty(participant.RemoteAddress));
            foreach (var participant in relevantParticipants)
            {
                // Normalized the same way as registration aliases, so both sets hold comparable
                // strings.
                var alias = TreatAddress(participant.RemoteAddress, participant.Protocol);
                aliasesInCall.Add(alias);
            }
            lock (_aliasesInCall)
            {
                _aliasesInCall = aliasesInCall;
            }
        }

        /// <summary>
        /// Collects and stores the addresses of all the registration aliases in this system.
        /// </summary>
        private void CollectRegistrationAliasesData()
        {
            Logger.Debug("Collecting registration aliases data for Pexip system {0} #{1}", System.name, System.id);
            var aliasesRegistered = new HashSet<string>();
            // Registered aliases are queried fresh from the adapter each cycle.
            var queriedRegistrationAliases = _adapter.QueryRegistrationAliases();
            // Registrations with an empty alias are skipped.
            var relevantRegistrationAliases = queriedRegistrationAliases.Where(alias => !string.IsNullOrEmpty(alias.Alias));
            foreach (var registrationAlias in relevantRegistrationAliases)
            {
                // Protocol prefixes are stripped here, matching how in-call addresses are stored.
                var alias = TreatAddress(registrationAlias.Alias, registrationAlias.Protocol);
                aliasesRegistered.Add(alias);
            }
            lock (_aliasesRegistered)
            {
                _aliasesRegistered = aliasesRegistered;
            }
        }

        private Dictionary<string, PresenceStatus> GeneratePresenceData()
        {
            var presenceStatus = new Dictionary<string, PresenceStatus>();
            // Every relevant address gets an entry, including NotAvailable, so change detection
            // can see transitions to it.
            foreach (var relevantAddress in AliasPresenceManager.Instance.RelevantAddresses)
            {
                presenceStatus[relevantAddress] = GetAliasStatus(relevantAddress);
            }
            return presenceStatus;            
        }

        private PresenceStatus GetAliasStatus(string alias)
        {
            // InCall wins over Available: an alias that is registered and also in a call reports
            // InCall.
            if (_aliasesInCall.Contains(alias))
            {
                return PresenceStatus.InCall;
            }
            if (_aliasesRegistered.Contains(alias))
            {
                return PresenceStatus.Available;
            }
            // An alias that is neither in a call nor registered reports NotAvailable.
            return PresenceStatus.NotAvailable;
        }

        private void DoChangeDetection(IDictionary<string, PresenceStatus> currentPresenceStatus, IDictionary<string, PresenceStatus> previousPresenceStatus)
        {
            // Addresses only in the current snapshot are reported as new. Addresses in both are
            // reported only if their status changed. Addresses only in the previous snapshot are
            // reported as None. Example: previous {a: Available, b: InCall} and current
            // {a: InCall, c: NotAvailable} report c as NotAvailable, then a as InCall, then b as
            // None.
            var statusesToReport = new Dictionary<string, PresenceStatus>(currentPresenceStatus);
            // With no previous snapshot, every current entry is reported as new and nothing is
            // cleared.
            var statusesToClear = previousPresenceStatus != null ? new Dictionary<string, PresenceStatus>(previousPresenceStatus) : new Dictionary<string, PresenceStatus>();
            var statusesToOverride = new Dictionary<string, PresenceStatus>();
            if (previousPresenceStatus != null)
            {
                foreach (var previousStatus in previousPresenceStatus)
                {
                    PresenceStatus currentStatus;
                    // A key found in both snapshots is removed from the new and cleared sets; it
                    // is reported again only if its status differs.
                    if (statusesToReport.TryGetValue(previousStatus.Key, out currentStatus))
                    {
                        statusesToReport.Remove(previousStatus.Key);
                        statusesToClear.Remove(previousStatus.Key);
                        if (!currentStatus.Equals(previousStatus.Value))
                        {
                            statusesToOverride[previousStatus.Key] = currentStatus;
                        }
                    }
                }
            }
            // Order of reports: new addresses first, then changed ones, then cleared ones.
            ReportStatusChange(statusesToReport);
            ReportStatusChange(statusesToOverride);
            // Addresses that left the relevant set are reported as None so their presence is
            // reset.
            ReportStatusChange(statusesToClear.ToDictionary(s => s.Key, s => PresenceStatus.None));
        }

        private void ReportStatusChange(IDictionary<string, PresenceStatus> statusesToReport)
        {
            foreach (var statusChange in statusesToReport)
            {
                // Each change is tagged with this system's id.
                AliasPresenceManager.Instance.ReportStatusChange(System.id, statusChange.Key, statusChange.Value);
            }
        }

        private string TreatAddress(string address, string protocol)
        {
            // Null passes through unchanged; both callers filter out null and empty addresses
            // first.
            if (address == null)
            {
                return null;
            }
            // Without a protocol, nothing is stripped.
            if (string.IsNullOrEmpty(protocol))
            {
                return address;
            }
            // SIP in any case selects "sip:"; any other non-empty protocol selects "h323:".
            // Example: protocol "H323" with "h323:100" gives "100".
            var expectedPrefix = "SIP".Equals(protocol, StringComparison.OrdinalIgnoreCase) ? "sip:" : "h323:";
            // The prefix must match exactly in case; "SIP:x" under SIP is returned unchanged,
            // while "sip:x" gives "x".
            return address.StartsWith(expectedPrefix) ? address.Substring(expectedPrefix.Length) : address;
        }

        /// <summary>
        /// Represents a system location associated to this pexip system, and encapsulates its 
        /// information so that it can be serialized and sent to MDS as part of real time data reporting.
        /// </summary>
        private class SystemLocation
        {
             /// <summary>
             /// Private properties marked with JsonProperty are still serialized by Json.NET, so Id
             /// appears in the output.
             /// </summary>
             [JsonProperty(PropertyName = "Id")]
             private string Id { get; set; }

            /// <summary>
            /// The getter is private; the name is read only by the serializer and inside this
            /// class.
            /// </summary>
            [JsonProperty(PropertyName = "Name")]
             public string Name { private get; set; }

            /// <summary>
            /// Null until a statistics fetch succeeds; GetRealTimeData skips entries still at null.
            /// </summary>
            [JsonProperty(PropertyName = "MediaLoad")]
             public double? MediaLoad { get; set; }

            [JsonProperty(PropertyName = "AudioPortHardwareLimit")]
             public int? AudioPorts { private get; set; }

            [JsonProperty(PropertyName = "VideoPortHardwareLimit")]
             public int? VideoPorts { private get; set; }

             [JsonProperty(PropertyName = "VideoSdPortHardwareLimit")]
             public int? VideoSdPorts { private get; set; }

            /// <summary>
            /// Copy constructor that GetRealTimeData uses to snapshot a cached entry for output.
            /// </summary>
            public SystemLocation(SystemLocation sys)
            {
                Id = sys.Id;
                Name = sys.Name;
                MediaLoad = sys.MediaLoad;
                AudioPorts = sys.AudioPorts;
                VideoPorts = sys.VideoPorts;
                VideoSdPorts = sys.VideoSdPorts;
            }

            /// <summary>
            /// Creates an entry holding only its id; name and load are filled in by
            /// RefreshSystemLocation.
            /// </summary>
            public SystemLocation(string id)
            {
                Id = id;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // Only objects of the exact same runtime type can be equal.
                return obj.GetType() == GetType() && Equals((SystemLocation)obj);
            }

            private bool Equals(SystemLocation other)
            {
                // Equality covers all six fields, so entries with the same id but different load
                // are not equal.
                return string.Equals(Id, other.Id) && string.Equals(Name, other.Name) && 
                    MediaLoad.Equals(other.MediaLoad) && AudioPorts.Equals(other.AudioPorts) && 
                    VideoPorts.Equals(other.VideoPorts) && VideoSdPorts.Equals(other.VideoSdPorts);
            }

            public override int GetHashCode()
            {
                // Hashes only the id, which agrees with Equals, since equal entries always share
                // an id.
                return Id != null ? Id.GetHashCode() : 0;
            }
        }
    }
}
