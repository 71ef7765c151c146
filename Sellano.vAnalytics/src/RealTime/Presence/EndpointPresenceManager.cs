/*
 * Tracks a presence status for each configured endpoint by combining the statuses of its aliases,
 * and uploads those statuses as JSON documents through the shared service wrapper. UpdateEndpoints
 * pulls changed and deleted endpoints, keeps Zoom room endpoints in separate lookups by room id
 * and email, and indexes the other endpoints by alias. Alias status events from
 * AliasPresenceManager re-evaluate every endpoint that shares the alias, and each endpoint whose
 * status changes is queued in a delta set. Init subscribes to those events and starts a background
 * loop that turns the state into keyframe, delta or heartbeat documents; Dispose ends that loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sellano.Common;
using Sellano.vAnalytics.VAS;
using Newtonsoft.Json;
using NLog;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.Collector.Models;

namespace Sellano.vAnalytics.RealTime.Presence
{
    public class EndpointPresenceManager : IDisposable
    {
        #region fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly EndpointPresenceManager SingletonInstance = new EndpointPresenceManager();

        public static EndpointPresenceManager Instance { get { return SingletonInstance; } }

        private const string MiscDataZoomRoomId = "zoomRoomId";
        private const string MiscDataZoomRoomEmail = "zoomRoomEmail";

        private readonly ServiceWrapper _service = ServiceWrapper.Instance;

        /// <summary>
        /// Non-Zoom endpoints by id; only these get a status and appear in uploaded documents.
        /// </summary>
        private readonly Dictionary<long, Endpoint> _endpoints = new Dictionary<long, Endpoint>();
        /// <summary>
        /// Last computed status per endpoint id, read in full when a keyframe is built.
        /// </summary>
        private readonly Dictionary<long, PresenceStatus> _endpointState = new Dictionary<long, PresenceStatus>();
        /// <summary>
        /// Alias to endpoint ids; one alias can map to several endpoints, and an alias is dropped
        /// once its set becomes empty.
        /// </summary>
        private readonly Dictionary<string, HashSet<long>> _endpointAddresses = new Dictionary<string, HashSet<long>>();
        private List<string> _relevantAddresses = new List<string>();
        private readonly Dictionary<string, Endpoint> _zoomRoomsById = new Dictionary<string, Endpoint>();
        private readonly Dictionary<string, Endpoint> _zoomRoomsByEmail = new Dictionary<string, Endpoint>();
        /// <summary>
        /// Ids whose status changed since the last document; cleared whenever a keyframe or delta
        /// frame is built.
        /// </summary>
        private readonly HashSet<long> _deltaEndpointIds = new HashSet<long>();
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Set only after a successful upload; both times start at DateTime.MinValue, so the first
        /// document built is a keyframe.
        /// </summary>
        private DateTime _timeLastDocUpload;
        private DateTime _timeLastKeyFrameUpload;

        private bool _running;
        private static readonly TimeSpan IntervalSendHeartbeat = new TimeSpan(0, 0, 60);

        public event EndpointsConfigChangeSignal OnEndpointsConfigChange;

        #endregion

        private EndpointPresenceManager() { }

        public IEnumerable<string> RelevantAddresses { get { return _relevantAddresses; } }

        internal TimeSpan IntervalSendKeyFrame { get { return CollectorManager.Instance.IntervalSendKeyFrame; } }

        /// <summary>
        /// Must run once before any presence is uploaded: it hooks alias status changes and starts
        /// the polling loop on its own task.
        /// </summary>
        public void Init()
        {
            AliasPresenceManager.Instance.OnAliasPresenceStatusChange += OnAliasPresenceStatusChange;

            var asyncTask = new AsyncTask(UploadDocumentPolling);
            asyncTask.StartTask();
        }

        /// <summary>
        /// Mutates the given endpoints in place, appending "/" and the device name to the aliases
        /// string of each endpoint that has one.
        /// </summary>
        private Endpoint[] UpdateEndpointAliasesWithCucmDeviceNames(Endpoint[] endpoints)
        {
            foreach (Endpoint endpoint in endpoints.Where(e => !string.IsNullOrWhiteSpace(e.CucmDeviceName)))
            {
                endpoint.aliases = endpoint.aliases + "/" + endpoint.CucmDeviceName;
            }
            return endpoints;
        }

        /// <summary>
        /// Applies one batch from GetEndpointsUpdated: upserts endpoints, then removes deleted ids,
        /// and rebuilds RelevantAddresses and raises OnEndpointsConfigChange only when the batch
        /// held any updates or deletions.
        /// </summary>
        public void UpdateEndpoints()
        {
            var edc = _service.GetEndpointsUpdated();
            Logger.Info("EndpointPresenceManager - Invoked GetEndpointsUpdated");
            if (edc.Endpoint == null)
            {
                Logger.Info("EndpointPresenceManager - No updated endpoints found");
            }

            var requireConfigUpdate = false;

            if (edc.Endpoint != null)
            {
                edc.Endpoint = UpdateEndpointAliasesWithCucmDeviceNames(edc.Endpoint);

                Logger.Info("EndpointPresenceManager - Updated endpoint count: {0}", edc.Endpoint.Count());

                requireConfigUpdate = true;

                foreach (Endpoint ep in edc.Endpoint)
                {
                    var embeddedData = StringDataUtil.DecomposeData(ep.miscData);

                    var isZoomRoomEndpoint = false;
                    // An endpoint whose misc data carries a non-blank Zoom room id or email goes
                    // into the Zoom lookups instead of the alias index and is never evaluated.
                    if (embeddedData.ContainsKey(MiscDataZoomRoomId)) {
                        var zoomRoomId = embeddedData[MiscDataZoomRoomId];
                        if (!string.IsNullOrWhiteSpace(zoomRoomId)) {
                            lock(_zoomRoomsById)
                            {
                                _zoomRoomsById[zoomRoomId] = ep;
                                isZoomRoomEndpoint = true;
                            }
                        }
                    }
                    if (embeddedData.ContainsKey(MiscDataZoomRoomEmail)) {
                        var zoomRoomEmail = embeddedData[MiscDataZoomRoomEmail];
                        if (!string.IsNullOrWhiteSpace(zoomRoomEmail)) {
                            lock (_zoomRoomsByEmail)
                            {
                                _zoomRoomsByEmail[zoomRoomEmail] = ep;
                                isZoomRoomEndpoint = true;
                            }
                        }
                    }

                    if (!isZoomRoomEndpoint) {
                        var endpointId = ep.id;
                        lock (_endpoints)
                        {
                            _endpoints[endpointId] = ep;
                        }

                        lock (_endpointAddresses)
                        {
                            var endpointIdsByAddress = _endpointAddresses;

                            // Unlinks this id from every alias first, so aliases removed from the
                            // endpoint since the last update stop pointing at it; ToList snapshots
                            // the matches because the loop edits the dictionary.
                            foreach (var addrToId in endpointIdsByAddress.Where(addrToId => addrToId.Value.Contains(endpointId)).ToList())
                            {
                                var address = addrToId.Key;
                                _endpointAddresses[address].Remove(endpointId);
                                if (_endpointAddresses[address].Count == 0)
                                {
                                    _endpointAddresses.Remove(address);
                                }
                            }

                            foreach (var alias in ep.Aliases)
                            {
                                if (_endpointAddresses.ContainsKey(alias))
                                {
                                    var endpointIDs = _endpointAddresses[alias];
                                    // Because this id was just unlinked, the set here holds only
                                    // other endpoints, unless the same alias repeats in
                                    // ep.Aliases; a shared alias is only logged and the endpoint
                                    // is still added to it.
                                    if (endpointIDs.Any(eId => eId != endpointId))
                                    {
                                        var endpointNames = "";
                                        foreach (var otherEndpointId in _endpointAddresses[alias])
                                        {
                                            endpointNames += string.Format("\"{0}\", ", _endpoints[otherEndpointId].name);
                                        }
                                        Logger.Warn("CONFIG ERROR: Alias \"{0}\" is mapped to multiple endpoints: {1} and \"{2}\"",
                                            alias, endpointNames, ep.name);
                                    }
                                }
                                if (!_endpointAddresses.ContainsKey(alias))
                                {
                                    _endpointAddresses[alias] = new HashSet<long>();
                                }
                                _endpointAddresses[alias].Add(endpointId);
                            }
                        }

                        // Recomputes status right away, so a new or changed endpoint is queued for
                        // the next delta frame if its status differs.
                        EvaluateEndpoint(endpointId);
                    }
                }
            }

            if (!string.IsNullOrEmpty(edc.deletedEndpointIds))
            {
                requireConfigUpdate = true;

                // Ids arrive as a comma-separated string, e.g. "12,15"; a piece that is not a
                // number makes Convert.ToInt64 throw and ends the update partway.
                var deletedEndpointIds = edc.deletedEndpointIds.Split(new[] { ',' });
                foreach (var sDeletedEndpointId in deletedEndpointIds)
                {
                    var deletedEndpointId = Convert.ToInt64(sDeletedEndpointId);

                    // A deleted id may belong to a Zoom room endpoint, which lives only in the
                    // Zoom lookups, so those are searched by id when it is not in _endpoints.
                    var deletedEndpoint = _endpoints.ContainsKey(deletedEndpointId) ? _endpoints[deletedEndpointId]
                        : _zoomRoomsById.Values.Concat(_zoomRoomsByEmail.Values).FirstOrDefault(e => e.id == deletedEndpointId);
                    if (deletedEndpoint != null)
                    {
                        var embeddedData = StringDataUtil.DecomposeData(deletedEndpoint.miscData);
                        if (embeddedData.ContainsKey(MiscDataZoomRoomId)) {
                            var zoomRoomId = embeddedData[MiscDataZoomRoomId];
                            if (!string.IsNullOrWhiteSpace(zoomRoomId)) {
                                lock(_zoomRoomsById) {
                                    _zoomRoomsById.Remove(zoomRoomId);
                                }
                            }
                        }
                        if (embeddedData.ContainsKey(MiscDataZoomRoomEmail)) {
                            var zoomRoomEmail = embeddedData[MiscDataZoomRoomEmail];
                            if (!string.IsNullOrWhiteSpace(zoomRoomEmail)) {
                                lock(_zoomRoomsByEmail) {
                                    _zoomRoomsByEmail.Remove(zoomRoomEmail);
                                }
                            }
                        }
                    }

                    // Removal is done for every listed id, even one found nowhere, so a delete of
                    // an unknown id is harmless.
                    lock (_endpoints)
                    {
                        _endpoints.Remove(deletedEndpointId);
                    }

                    lock (_endpointState)
                    {
                        _endpointState.Remove(deletedEndpointId);
                    }

                    lock (_endpointAddresses)
                    {
                        var endpointIdsByAddress = _endpointAddresses;

                        foreach (var addrToId in endpointIdsByAddress.Where(addrToId => addrToId.Value.Contains(deletedEndpointId)).ToList())
                        {
                            var address = addrToId.Key;
                            _endpointAddresses[address].Remove(deletedEndpointId);
                            if (_endpointAddresses[address].Count == 0)
                            {
                                _endpointAddresses.Remove(address);
                            }
                        }
                    }
                }
            }

            if (!requireConfigUpdate)
            {
                return;
            }

            lock (_relevantAddresses)
            {
                // Replaces the list with a fresh snapshot of all aliases currently mapped to at
                // least one endpoint.
                _relevantAddresses = _endpointAddresses.Keys.ToList();
            }

            NotifyEndpointsConfigChanged();
        }

        /// <summary>
        /// Parses miscData written as "name=value" pairs joined by ';', e.g. "a=1;b=2" with key "b"
        /// gives "2". Pairs that do not split into exactly two parts are skipped, so "a=" and
        /// "a=b=c" are ignored; a name repeated with a value makes Dictionary.Add throw. Returns
        /// null for empty miscData or a missing key.
        /// </summary>
        public string GetPropertyFromEndpointMiscInfo(Endpoint endpoint,
            string propertyKey)
        {
            if (string.IsNullOrEmpty(endpoint.miscData))
            {
                return null;
            }

            //prop1=value1;prop2=value2
            var propAndValues = endpoint.miscData.Split(new [] {';'},
                StringSplitOptions.RemoveEmptyEntries);

            var nameValueDict = new Dictionary<string, string>();

            foreach (var propAndValue in propAndValues)
            {
                var nameAndValue = propAndValue.Split(new[]{'='},
                    StringSplitOptions.RemoveEmptyEntries);

                if (nameAndValue.Count() == 2)
                {
                    nameValueDict.Add(nameAndValue[0],nameAndValue[1]);
                }
            }

            if (!nameValueDict.ContainsKey(propertyKey))
            {
                return null;
            }

            return nameValueDict[propertyKey];
        }

        /// <summary>
        /// Matches on room id before email; returns null when neither lookup has the room.
        /// </summary>
        public Endpoint GetEndpointFromZoomRoom(ZoomRoom zoomRoom) {
            if (_zoomRoomsById.ContainsKey(zoomRoom.Id)) {
                return _zoomRoomsById[zoomRoom.Id];
            }
            if (_zoomRoomsByEmail.ContainsKey(zoomRoom.Email)) {
                return _zoomRoomsByEmail[zoomRoom.Email];
            }
            return null;
        }

        private void NotifyEndpointsConfigChanged()
        {
            if (OnEndpointsConfigChange != null)
            {
                OnEndpointsConfigChange();
            }
        }

        /// <summary>
        /// Wakes the polling loop if it is waiting because real-time polling was disabled, so it
        /// rechecks the setting without waiting out its 60 s timeout.
        /// </summary>
        public void NotifyRealTimeEnabled()
        {
            lock (this)
            {
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Re-evaluates every endpoint that lists the changed alias; ids are copied under the lock
        /// so evaluation runs without holding it.
        /// </summary>
        private void OnAliasPresenceStatusChange(string address, PresenceStatus status)
        {
            List<long> ids;
            lock (_endpointAddresses)
            {
                if (!_endpointAddresses.ContainsKey(address))
                {
                    Logger.Warn("Endpoint corresponding to address \"{0}\" not found", address);
                    Logger.Debug("dictionary _endpointAddresses currently contains {0} entries", _endpointAddresses.Count);
                    return;
                }
                ids = _endpointAddresses[address].ToList();
            }
            if (ids.Count == 0)
            {
                Logger.Warn("No endpoints corresponding to address \"{0}\" found", address);
                return;
            }
            foreach (var id in ids)
            {
                EvaluateEndpoint(id);
            }
        }

        /// <summary>
        /// Stores the new status and queues the id for a delta frame only when it differs from the
        /// previous one; -1 marks an endpoint with no recorded state, so a first evaluation is
        /// queued.
        /// </summary>
        private void EvaluateEndpoint(long endpointId)
        {
            var prevStatus = (PresenceStatus)(_endpointState.ContainsKey(endpointId) ? (int)_endpointState[endpointId] : -1);
            lock (_endpointState) // Coordinating _deltaEndpointIds here in addition to _endpointState
            {
                _endpointState[endpointId] = StatusForEndpoint(endpointId);
                if (prevStatus == _endpointState[endpointId])
                {
                    return;
                }
                lock (_deltaEndpointIds)
                {
                    _deltaEndpointIds.Add(endpointId);
                }
            }
        }

        /// <summary>
        /// Waits 5 s, then loops until Dispose. With polling enabled it uploads and sleeps the
        /// configured interval, or 10 s after a failure; otherwise it waits up to 60 s for a pulse
        /// from NotifyRealTimeEnabled or Dispose.
        /// </summary>
        private void UploadDocumentPolling()
        {
            Thread.Sleep(5000);
            _running = true;
            while (_running)
            {
                lock (this)
                {
                    if (CollectorManager.Instance.RealTimePollEnabled)
                    {
                        try
                        {
                            UploadEndpointRealtimeDoc();
                            Thread.Sleep(CollectorManager.Instance.RealTimePollIntervalMs);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Unable to upload endpoint presence information");
                            Thread.Sleep(10000);
                        }
                    }
                    else
                    {
                        Monitor.Wait(this, 60 * 1000);
                    }
                }
            }
        }

        /// <summary>
        /// Calculate PresenceStatus for an endpoint based on the combined statuses of its aliases
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private PresenceStatus StatusForEndpoint(long id)
        {
            // An endpoint with no aliases, or an unknown id, reports None.
            var maxStatus = PresenceStatus.None;
            Endpoint endpoint;
            lock (_endpoints)
            {
                _endpoints.TryGetValue(id, out endpoint);
            }
            if (endpoint == null)
            {
                Logger.Warn("Unrecognized endpoint id {0}", id);
                return maxStatus;
            }
            foreach (var alias in endpoint.Aliases)
            {
                // Takes the highest numeric status among the aliases, e.g. statuses with values 1
                // and 2 give the value-2 status, except that InCall returns at once regardless of
                // the rest.
                var aliasStatus = AliasPresenceManager.Instance.Status(alias);
                if (aliasStatus == PresenceStatus.InCall)
                {
                    return aliasStatus;
                }
                maxStatus = (PresenceStatus)Math.Max((int)maxStatus, (int)aliasStatus);
            }
            return maxStatus;
        }

        // Important: must be called only from the UploadDocumentPolling thread for proper synonisation of data structures
        private void UploadEndpointRealtimeDoc()
        {
            // A null document means there is nothing due to send this cycle.
            var doc = ConstructRealTimeDoc();
            if (doc == null)
            {
                return;
            }

            try
            {
                var serialized = JsonConvert.SerializeObject(doc, _jsonSerializerSettings);
                _service.UploadRealTimeEndpointDoc(serialized);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Unable to send real time endpoint data");
                // When a frame that lists endpoints fails to upload, its ids are put back in the
                // delta set so they go out with a later document.
                var deltaDoc = doc as EndpointPresenceNormalFrame;
                if (deltaDoc != null)
                {
                    lock (_deltaEndpointIds)
                    {
                        foreach (var endpoint in deltaDoc.Endpoints)
                        {
                            _deltaEndpointIds.Add(endpoint.Id);
                        }
                    }
                }
                return;
            }

            // Timestamps move only on success, so a failed keyframe is tried again on the next
            // cycle.
            _timeLastDocUpload = DateTime.Now;
            if (doc as EndpointPresenceKeyFrame != null)
            {
                _timeLastKeyFrameUpload = DateTime.Now;
            }
        }

        /// <summary>
        /// Picks at most one document per cycle, in priority order: a keyframe once
        /// IntervalSendKeyFrame has passed since the last keyframe, else a delta frame of changed
        /// endpoints, else a heartbeat once 60 s pass with no upload, else null.
        /// </summary>
        private EndpointPresenceDocument ConstructRealTimeDoc()
        {
            //Time to send a keyframe
            if (DateTime.Now - _timeLastKeyFrameUpload >= IntervalSendKeyFrame)
            {
                lock (_endpointState)
                {
                    lock (_deltaEndpointIds)
                    {
                        // A keyframe carries every endpoint's status, so pending deltas are
                        // dropped as already covered.
                        _deltaEndpointIds.Clear();
                        return new EndpointPresenceKeyFrame
                        {
                            Endpoints = _endpointState
                                .Select(kv => new EndpointDocument { Id = kv.Key, Status = kv.Value.ToString() })
                                .ToArray()
                        };
                    }
                }
            }

            if (_deltaEndpointIds.Count > 0)
            {
                lock (_endpointState)
                {
                    lock (_deltaEndpointIds)
                    {
                        // Only ids still present in _endpointState are reported; ids of endpoints
                        // deleted since they were queued drop out here.
                        var sEndpointReports = _endpointState
                            .Where(kv => _deltaEndpointIds.Contains(kv.Key))
                            .Select(kv => new EndpointDocument { Id = kv.Key, Status = kv.Value.ToString() })
                            .ToArray();
                        _deltaEndpointIds.Clear();
                        return new EndpointPresenceDeltaFrame
                        {
                            Endpoints = sEndpointReports
                        };
                    }
                }
            }

            // Example: no status changes and the last upload 61 s ago gives an empty heartbeat
            // frame.
            if (DateTime.Now - _timeLastDocUpload >= IntervalSendHeartbeat)
            {
                return new EndpointPresenceHeartbeatFrame();
            }

            return null;
        }

        /// <summary>
        /// Clears the running flag and pulses the loop so a wait ends early; the loop then exits on
        /// its next check.
        /// </summary>
        public void Dispose()
        {
            _running = false;
            lock (this)
            {
                Monitor.PulseAll(this);
            }
        }
    }
}
