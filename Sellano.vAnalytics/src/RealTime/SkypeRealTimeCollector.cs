/*
 * Collects real-time call data for one conferencing system. On each poll, GetRealTimeData reads
 * the Component table through the configured SQL connection and subscribes this instance to the
 * shared HTTP receiver for every front-end server FQDN. It then flushes pending frames and drops
 * calls and VMRs that have been silent too long. Pushed XML messages arrive in OnReceiving, which
 * routes them by ConferenceId either to direct-call state in _activeCalls or to VMR state in
 * _allVmrs and _activeVmrIds, then uploads a JSON frame. Frames are key frames listing everything,
 * or deltas built from the ids collected in the delta sets, and raw payloads are also forwarded
 * when forwarding URLs are configured.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using Sellano.Common;
using Sellano.Common.Database;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.Utils.Extensions;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
    // http://technet.microsoft.com/en-us/library/jj205356.aspx
    public class SkypeRealTimeCollector : RealTimeCollector, ISkypePayloadHandler
    {
        /// <summary>
        /// Compared case-sensitively with the Authentication entry of the connection info; only an
        /// exact match turns on integrated authentication in the connection string.
        /// </summary>
        private const string WindowsAuthType = "Windows";
        /// <summary>
        /// Stamped as the Protocol of every VMR participant and every direct call created from
        /// pushed packets.
        /// </summary>
        private const string MsDataLayerProtocol = "MSSIP";

        #region Logger
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Fields and properties

        /// <summary>
        /// Side of a media channel that a packet describes; it chooses between the Rx* and Tx*
        /// channel slots in GetChannel and SetChannel.
        /// </summary>
        private enum DataDirection
        {
            Incoming = 0,
            Outgoing = 1
        }

        /// <summary>
        /// VMR state keyed by conference id. A VMR is stored here only after a packet carrying a
        /// start or update item; packets with other items alone build an object that is thrown
        /// away.
        /// </summary>
        private readonly IDictionary<string, SkypeVmr> _allVmrs = new Dictionary<string, SkypeVmr>();
        /// <summary>
        /// Conference ids that have had a Start item and have not yet ended or gone stale; key
        /// frames list only stored VMRs whose ids are here. Also the lock object used when VMRs are
        /// removed.
        /// </summary>
        private readonly HashSet<string> _activeVmrIds = new HashSet<string>();
        /// <summary>
        /// Conference ids changed since the last successful VMR upload. Also the lock that
        /// serializes VMR frame building and upload against new triggers.
        /// </summary>
        private readonly HashSet<string> _deltaActiveVmrIds = new HashSet<string>();
        /// <summary>
        /// Front-end server FQDNs this instance is subscribed to on the shared receiver, kept so
        /// they can be unsubscribed on re-initialization or disposal.
        /// </summary>
        private readonly HashSet<string> _frontendUrls = new HashSet<string>();
        /// <summary>
        /// Call ids changed since the last successful call upload; also the lock object for call
        /// frame generation and triggering.
        /// </summary>
        private readonly HashSet<string> _deltaCallIds = new HashSet<string>();
        /// <summary>
        /// Direct calls keyed by call id. Every access in this class takes a lock on the dictionary
        /// itself, because packet handling and the polling path both read and change it.
        /// </summary>
        private readonly IDictionary<string, ActiveCall> _activeCalls = new Dictionary<string, ActiveCall>();
        /// <summary>
        /// Null when the connection info has no forwardUrl or when RT is disabled; OnReceiving
        /// checks for null before forwarding.
        /// </summary>
        private readonly HttpUrlsForwarder _forwarder;
        /// <summary>
        /// Built in the constructor; stays null when RT is disabled because the constructor returns
        /// early.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Set by InitForRtDetail once subscriptions are in place; GetRealTimeData keeps calling
        /// InitForRtDetail while this is false.
        /// </summary>
        private bool _realTimeDetailInitDone;
        /// <summary>
        /// Local time of the last successful VMR key frame upload. Its default value makes the
        /// first elapsed-time check see a very long span, so the first VMR frame is a key frame.
        /// </summary>
        private DateTime _timeVmrLastKeyFrameUpload;
        /// <summary>
        /// Same role for direct call frames, updated only after a successful key frame upload in
        /// GenerateActiveCallDataFrame.
        /// </summary>
        private DateTime _timeActiveCallLastKeyFrameUpload;
        /// <summary>
        /// Minutes without any packet after which a call or VMR is dropped by the stale filters;
        /// defaults to 480, that is 8 hours.
        /// </summary>
        private int _filterStaleCallsMinutes;

        #endregion

        /// <summary>
        /// Reads forwarding URLs, poll interval, stale timeout and database connection details from
        /// the system's connection info and config. When RT is disabled it returns right after the
        /// base constructor, leaving _forwarder and _connectionString null.
        /// </summary>
        public SkypeRealTimeCollector(ViSystem system)
            : base(system)
        {
            if (!RtEnabled)
                return;

            // The connection info is a packed string decomposed into key/value pairs; each lookup
            // below falls back to the system's own host, username or password when its key is
            // missing.
            var connInfoDict = StringDataUtil.DecomposeData(system.connInfo);

            string forwardUrl;
            if (connInfoDict.TryGetValue("forwardUrl", out forwardUrl)
                && !String.IsNullOrEmpty(forwardUrl))
            {
                Logger.Info("Skype real time data will be forwarded to {0}", forwardUrl);
                _forwarder = new HttpUrlsForwarder();
                // Several URLs may be given separated by commas, for example "u1,u2" yields two
                // forwarding targets.
                var urls = forwardUrl.Trim().Split(',');
                _forwarder.AddUrls(urls);
            }
            else
            {
                Logger.Warn("No Skype real time data forwarding URL provided");
            }

            // Per-system poll interval, 10000 ms unless configured. The difference from the global
            // interval is kept in the base property; for example, with a global interval of 5000
            // ms it would be 10000 - 5000 = 5000.
            RtPollIntervalMs = system.GetConfig("rt.intervalMs", 10000);
            DifferenceSystemIntervalFromGlobalIntervalMs = RtPollIntervalMs - RealTimePollIntervalMs;
            
            // After this many minutes without a packet, calls and VMRs are dropped by
            // FilterStaleActiveCalls and FilterStaleActiveVmrs.
            _filterStaleCallsMinutes = system.GetConfig("van.skype.filterstalecalls.minutes", 480);

            var dbName = "xds";
            // When no index is found, dbConfigIndex is null, and concatenating null onto each key
            // prefix leaves just the prefix, so the bare keys are looked up instead.
            var dbConfigIndex = GetDbConfigIndexByDbName(dbName);
            if (dbConfigIndex == null)
            {
                Logger.Warn(
                    "Not able to identify index of database configuration settings. Will use default settings for DbName: {0}. Skype for Business system {1} #{2}.",
                    dbName, System.name, System.id);
            }
            var customHostKey = ConnInfoKey_CustomDbHost + dbConfigIndex;
            var customPortKey = ConnInfoKey_CustomPort + dbConfigIndex;
            var customUserNameKey = ConnInfoKey_UserName + dbConfigIndex;
            var customUserPwdKey = ConnInfoKey_UserPassword + dbConfigIndex;
            // A per-index custom host overrides the system host, and a per-index port overrides
            // the default port; when neither port key exists, port is null.
            var host = connInfoDict.ContainsKey(customHostKey) ? connInfoDict[customHostKey] : system.host;
            var defaultPort = connInfoDict.ContainsKey(ConnInfoKey_DefaultPort) ? connInfoDict[ConnInfoKey_DefaultPort] : null;
            var port = connInfoDict.ContainsKey(customPortKey) ? connInfoDict[customPortKey] : defaultPort;
            var serverUri = SqlUtil.ComposeServerUri(host, port);
            var userName = connInfoDict.ContainsKey(customUserNameKey)
                ? connInfoDict[customUserNameKey]
                : system.username;
            // Windows authentication is used only when the Authentication entry equals "Windows"
            // exactly.
            var useWinAuth = connInfoDict.ContainsKey("Authentication") && String.Equals(connInfoDict["Authentication"], WindowsAuthType);
            string userPassword;
            if (connInfoDict.ContainsKey(customUserPwdKey))
            {
                // A custom password is stored encrypted and is decrypted with a cipher keyed by
                // the resolved user name, so the user name must be resolved first; without the
                // key, the system password is used as is.
                var cipher = CipherFactory.Create("SimpleCipher", userName);
                userPassword = cipher.Decrypt(connInfoDict[customUserPwdKey]);
            }
            else
            {
                userPassword = system.password;
            }
            // Connection string for the database named by dbName, used by GetRealTimeData to read
            // the Component table on every poll.
            _connectionString = SqlUtil.ConstructConnectionString(serverUri, dbName, userName, userPassword, useWinAuth);
            _realTimeDetailInitDone = false;
        }

        // Calls the SkypeHttpReceiver getter and notifies it to stop listening on it's url.
        private void UnsubscribeUrls()
        {
            // The set itself is not cleared here; InitForRtDetail clears it right after calling
            // this method.
            foreach (var url in _frontendUrls)
            {
                SkypeHttpReceiver.Instance.Unsubscribe(url);
            }
        }

        /// <summary>
        /// Subscribes this instance with the shared receiver for each front-end server FQDN from
        /// the Component rows. Previous subscriptions are dropped first, so a repeated call does
        /// not leave old URLs registered. The done flag is set only after the loop, so if reading a
        /// row's Fqdn throws, the flag stays false and a later poll tries again.
        /// </summary>
        private void InitForRtDetail(IEnumerable<Dictionary<string, object>> frontEndServerInfos)
        {
            Logger.Debug("Setting up real time data listeners for Skype for Business system {0} #{1}", System.name,
                System.id);

            UnsubscribeUrls();
            _frontendUrls.Clear();

            foreach (var frontEndServerInfo in frontEndServerInfos)
            {
                var url = frontEndServerInfo["Fqdn"].ToString();
                Logger.Debug(
                    "Setting up real time data listener for Skype for Business system {0} #{1} on front end server URL {2}",
                    System.name, System.id, url);
                SkypeHttpReceiver.Instance.Subscribe(url, this);
                _frontendUrls.Add(url);
            }

            _realTimeDetailInitDone = true;
        }

        /// <summary>
        /// Unsubscribes from the receiver before the base disposal, so the receiver no longer maps
        /// these URLs to this handler.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeUrls();
            base.Dispose();
        }

        /// <summary>
        /// Polled entry point. It returns every Component row under FrontEndServers, sets up push
        /// subscriptions on first use, pushes any pending call and VMR frames, then drops stale
        /// entries. The stale filters sit in separate try blocks, so a failure in one still lets
        /// the other run and the result is still returned.
        /// </summary>
        public override IDictionary<string, object> GetRealTimeData()
        {
            var result = new Dictionary<string, object>();

            // Every row and every column of the table is returned; the table name is only assigned
            // to the DataTable afterwards.
            var componentSql = string.Format("select * from [{0}]", "Component");
            var componentData = SqlUtil.SelectFromTable(_connectionString, componentSql);

            componentData.TableName = "Component";
            var componentList = new List<Dictionary<string, object>>();
            foreach (DataRow row in componentData.Rows)
            {
                var componentForEachColumn = new Dictionary<string, object>();
                foreach (DataColumn column in componentData.Columns)
                {
                    var columnValue = row[column];
                    // SpecifyKind labels a DateTime column value as UTC without shifting it, so
                    // 10:00 stays 10:00 but is treated as UTC from then on. DBNull values skip
                    // this branch and pass through unchanged.
                    if ( column.DataType != null
                         && column.DataType.FullName != null
                         && column.DataType.FullName.Equals("System.DateTime")
                         && (!Convert.IsDBNull(columnValue)) )
                    {
                        var dateTimeValue = (DateTime)columnValue;
                        componentForEachColumn[column.ColumnName] =
                            DateTime.SpecifyKind( dateTimeValue, DateTimeKind.Utc);
                    }
                    else
                    {
                        componentForEachColumn[column.ColumnName] = columnValue;
                    }
                }
                componentList.Add(componentForEachColumn);
            }
            // The same list feeds InitForRtDetail, which reads its Fqdn column.
            result["FrontEndServers"] = componentList;

            // initializes real time detail setting up callback for receiving RT data 
            if (RtDetailEnabled && !_realTimeDetailInitDone)
                InitForRtDetail(componentList);

            // Passing false makes each frame a key frame only if the key-frame interval has
            // elapsed, otherwise a delta of pending changes or nothing at all. This flushes
            // changes whose earlier upload failed or that arrived between pushes.
            GenerateActiveCallDataFrame(false);
            GenerateVmrDataFrame(false);

            // Sets staleness for Calls
            try
            {
                FilterStaleActiveCalls();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error occurred while filtering stale Skype for Business active calls on system {0} #{1}", System.name, System.id);
            }

            // Sets staleness for VMRs
            try
            {
                FilterStaleActiveVmrs();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error occurred while filtering stale Skype for Business active VMRs on system {0} #{1}", System.name, System.id);
            }
            
            return result;
        }

        /// <summary>
        /// Drops calls whose last packet is older than _filterStaleCallsMinutes; with 480, a call
        /// last updated at 08:00 UTC is removed on the first poll after 16:00 UTC. Iterating over a
        /// snapshot lets entries be removed from the dictionary during the loop.
        /// </summary>
        private void FilterStaleActiveCalls()
        {
            // filters ActiveCalls
            var isAnyCallDropped = false;
            var currentUTCTime = DateTime.UtcNow;

            KeyValuePair<string, ActiveCall>[] activeCallsSnapshot;
            lock (_activeCalls)
                activeCallsSnapshot = _activeCalls.ToArray();
            foreach (var activeCall in activeCallsSnapshot)
            {
                if (activeCall.Value.LastUpdatedTime.AddMinutes(_filterStaleCallsMinutes) < currentUTCTime)
                {
                    Logger.Warn("Stale call detected. Removing it from the list of active calls. Id: {0}.", activeCall.Value.Id);
                    var lockTaken = false;
                    try
                    {
                        // The lock is taken again for each removal; if the key has already gone
                        // since the snapshot, Remove just returns false.
                        Monitor.Enter(_activeCalls, ref lockTaken);
                        _activeCalls.Remove(activeCall.Key);
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(_activeCalls);
                        }
                    }
                    isAnyCallDropped = true;
                }
            }

            // With nothing dropped, no frame is sent here. Otherwise a key frame is forced,
            // because a delta lists only calls still present and cannot show a removal.
            if (!isAnyCallDropped)
                return;

            ActiveCallsDetail activeCallsFrame;
            // ConstructActiveCallsDetail reads _activeCalls, so it runs under the dictionary lock.
            // This upload neither clears _deltaCallIds nor updates the key frame time.
            lock (_activeCalls)
                activeCallsFrame = ConstructActiveCallsDetail(true);
            if (activeCallsFrame == null)
                return;

            try
            {
                // upload corresponding RT data to VAS
                Helper.UploadRealTimeSystemDoc(activeCallsFrame.ToJson());
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to send active calls data for Skype system {0} #{1}", System.name,
                    System.id);
            }

        }

        /// <summary>
        /// VMR counterpart of FilterStaleActiveCalls. It drops VMRs whose LastUpdatedTime is older
        /// than the timeout from both _allVmrs and _activeVmrIds under the _activeVmrIds lock, then
        /// sends a key frame if any were dropped.
        /// </summary>
        private void FilterStaleActiveVmrs()
        {
            bool isAnyVmrDropped = false;
            DateTime currentUTCTime = DateTime.UtcNow;

            // ToArray takes a snapshot, so Remove inside the loop does not break enumeration of
            // the dictionary.
            foreach (var vmr in _allVmrs.ToArray())
            {
                if (vmr.Value.LastUpdatedTime.AddMinutes(_filterStaleCallsMinutes) < currentUTCTime)
                {
                    Logger.Warn("Stale VMR detected. Removing it from the list of active VMRs. Id: {0}.", vmr.Value.Id);
                    var lockTaken = false;
                    try
                    {
                        Monitor.Enter(_activeVmrIds, ref lockTaken);
                        _activeVmrIds.Remove(vmr.Key);
                        _allVmrs.Remove(vmr.Key);
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(_activeVmrIds);
                        }
                    }
                    isAnyVmrDropped = true;
                }
            }

            if (!isAnyVmrDropped)
                return;

            // Passing true always yields a key frame, so the null check below can only matter on
            // the delta path.
            var activeVmrsFrame = ConstructActiveVmrsDetail(true);
            if (activeVmrsFrame == null)
                return;

            try
            {
                Helper.UploadRealTimeSystemDoc(SkypeRealTimeCollector.ToJson(activeVmrsFrame));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to send active VMR data for Skype system {0} #{1}", System.name,
                    System.id);
            }
        }

        // Called by the receiver when a front-end server pushes a new payload.
        public void OnReceiving(string payload)
        {
            // Each payload holds one message. A message with an empty ConferenceId is treated as a
            // direct call, and any other as a VMR conference. After the state is updated, the
            // matching frame is generated right away and forced to a key frame when something
            // ended.
            Logger.Trace("Received payload: {0}", payload);
            try
            {
                // The reader ignores DTDs and has no resolver, so no external entities are fetched
                // while parsing. Parse errors throw and are caught below, where the whole payload
                // is logged.
                var xmlSerializer = new XmlSerializer(typeof(MessageType));
                using (var reader = new StringReader(payload))
                using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    var callDataPacket = xmlSerializer.Deserialize(xmlReader) as MessageType;
                    if (callDataPacket != null)
                    {
                        var isDirectCallData = string.IsNullOrEmpty(callDataPacket.ConnectionInfo.ConferenceId);

                        if (isDirectCallData)
                        {
                            Logger.Debug("Received data for Skype direct call id: {0} (conversation id: {1}). System: {2} #{3}", callDataPacket.ConnectionInfo.CallId, callDataPacket.ConnectionInfo.ConversationId, System.name, System.id);
                            var isAnyCallDropped = ProcessActiveCallDataPacket(callDataPacket);
                            GenerateActiveCallDataFrame(isAnyCallDropped);
                        }
                        else
                        {
                            Logger.Debug("Received data for Skype VMR conference id: {0}. System: {1} #{2}", callDataPacket.ConnectionInfo.ConferenceId, System.name, System.id);
                            var isAnyVmrDropped = ProcessVmrDataPacket(callDataPacket);
                            GenerateVmrDataFrame(isAnyVmrDropped);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to process Skype SDN API document for SKYPE system {0} #{1} with a next payload:\n{2}", System.name, System.id, payload);
            }

            // Forwarding sits outside the try, so raw payloads are forwarded even when parsing or
            // processing failed.
            if (_forwarder != null)
                _forwarder.SendPayload(payload);
        }

        // Generates active VMR data frame from data packets, sent by Skype server over http
        // and sends it to VAS
        private void GenerateVmrDataFrame(bool isAnyVmrDropped)
        {
            // The delta-set lock is held through build and upload, so TriggerVmrDeltaFrame calls
            // wait until this finishes, and ids added afterwards survive the Clear. On upload
            // failure the method returns before clearing, so the same changes are resent next time
            // and the key frame time is not advanced.
            var lockTaken = false;
            try
            {
                Monitor.Enter(_deltaActiveVmrIds, ref lockTaken);

                var activeVmrsFrame = ConstructActiveVmrsDetail(isAnyVmrDropped);
                if (activeVmrsFrame == null)
                    return;

                // upload corresponding RT data to VAS
                try
                {
                    Helper.UploadRealTimeSystemDoc(ToJson(activeVmrsFrame));
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Unable to send active VMR data for Skype system {0} #{1}", System.name,
                        System.id);
                    return;
                }

                // remove deltas after sending them to VAS
                _deltaActiveVmrIds.Clear();

                // set time of last key frame upload
                if (activeVmrsFrame.Type.ToLower().Contains("key"))
                    _timeVmrLastKeyFrameUpload = DateTime.Now;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_deltaActiveVmrIds);
                }
            }
        }

        // Constructs actual active VMR data frame based on the messages received
        // from the Skype API.
        private ActiveVmrsDetail ConstructActiveVmrsDetail(bool isAnyVmrDropped)
        {
            // Key frame when IntervalSendKeyFrame has passed since the last key upload or a VMR
            // just ended. It lists every stored VMR whose id is in _activeVmrIds, so stored VMRs
            // that never got a Start item are left out.
            if ((DateTime.Now - _timeVmrLastKeyFrameUpload >= IntervalSendKeyFrame) ||
                isAnyVmrDropped)
            {
                var activeVmrs = _allVmrs
                    .Where(vmr => _activeVmrIds.Contains(vmr.Key))
                    .Select(vmr => vmr.Value)
                    .ToList();

                var vmrKeyType = new ActiveVmrsDetail
                {
                    Id = System.id,
                    Type = "detail-key",
                    CallsNow = activeVmrs.Count,
                    Vmrs = activeVmrs.ToArray()
                };
                return vmrKeyType;
            }

            // Delta frame: stored VMRs whose ids were triggered since the last upload, while
            // CallsNow still counts all active ids. For example, 3 active VMRs with one changed
            // give Vmrs of length 1 and CallsNow 3. Triggered ids of VMRs already removed from
            // _allVmrs match nothing and drop out.
            var deltaSkypeVmrs = _allVmrs
                .Where(vmr => _deltaActiveVmrIds.Contains(vmr.Key))
                .Select(vmr => vmr.Value)
                .ToList();

            // in case there are no active SkypeVMRs - RT data is empty - don't send it to VAS
            if (!deltaSkypeVmrs.Any())
                return null;

            var vmrDeltaType = new ActiveVmrsDetail
            {
                Id = System.id,
                Type = "detail-delta",
                CallsNow = _activeVmrIds.Count,
                Vmrs = deltaSkypeVmrs.ToArray()
            };
            return vmrDeltaType;
        }

        // Main method for processing incoming data packets.
        // Single type of the data packet is processed by the corresponding methods.
        private bool ProcessVmrDataPacket(MessageType callData)
        {
            // Returns true when any Ended item closed the VMR, which makes the caller send a key
            // frame.
            var isVmrEnded = false;

            var vmrId = callData.ConnectionInfo.ConferenceId;
            // An unknown conference id gets a fresh VMR that uses the id as its alias; it is
            // stored at the end only if a start or update item was present.
            var currentVmr = _allVmrs.ContainsKey(vmrId)
                ? _allVmrs[vmrId]
                : new SkypeVmr {Id = vmrId, Alias = vmrId};

            currentVmr.LastUpdatedTime = DateTime.UtcNow; //to filter stale calls we have to mark active calls with last updated time.
            var dataPacketTimestamp = GetDataPacketTimeStamp(callData.ConnectionInfo);

            // StartTime keeps the earliest packet timestamp seen; packets stamped 10:05 and then
            // 10:01 leave 10:01.
            if (!currentVmr.StartTimeSet || dataPacketTimestamp < currentVmr.StartTime)
            {
                currentVmr.StartTimeSet = true;
                currentVmr.StartTime = dataPacketTimestamp;
            }

            bool isDirtyVmr = false;
            // Items and ItemsElementName are parallel arrays. The element name tells which XML
            // element an item came from, which is needed because several element names share
            // QualityType.
            for (int i = 0; i < callData.Items.Length; i++)
            {
                object packetDataType = callData.Items[i];
                ItemsChoiceType1 specificPacketType = callData.ItemsElementName[i];
                if (packetDataType is InviteType)
                {
                    Logger.Debug("InviteType has been received by Skype SDN: S4B system {0} #{1}, VMR ID: \"{2}\"", System.name, System.id, currentVmr.Id);
                }
                else if (packetDataType is StartOrUpdateType)
                {
                    ProcessStartOrUpdateDataPacket(packetDataType as StartOrUpdateType, specificPacketType, currentVmr,
                                                   dataPacketTimestamp);
                    isDirtyVmr = true;
                }
                else if (packetDataType is QualityType)
                {
                    var qualityMessage = packetDataType as QualityType;
                    // Only in-call quality reports are applied; quality items under other element
                    // names are ignored.
                    if (specificPacketType == ItemsChoiceType1.InCallQuality)
                    {
                        ProcessQosDataPacket(qualityMessage, currentVmr);
                    }
                }
                else if (packetDataType is EndedType)
                {
                    // The call stands to the left of ||, so every Ended item is processed even
                    // after an earlier one ended the VMR.
                    isVmrEnded = ProcessEndedTypeDataPacket(packetDataType as EndedType, currentVmr) || isVmrEnded;
                }
                else if (packetDataType is ErrorType)
                {
                    var error = packetDataType as ErrorType;
                    Logger.Error("ErrorType has been received by Skype SDN: S4B system {0} #{1}, VMR: \"{2}\" ({3})", System.name, System.id, currentVmr.Name, currentVmr.Id);
                    Logger.Error("ErrorType content for VMR={0}:\nResponsePhrase={1}\nMSDiagnostics={2}", currentVmr.Name,
                                 error.Properties.ResponsePhrase, error.Properties.MSDiagnostics);
                }
                else if (packetDataType is ByeType)
                {
                    Logger.Debug("ByeType has been received by Skype SDN: S4B system {0} #{1}, VMR ID: \"{2}\"", System.name, System.id, currentVmr.Id);
                }
                else
                {
                    Logger.Warn("Encountered data packet for not implemented Skype SDN type: {0}, S4B system {1} #{2}, VMR \"{3}\" ({4})",
                                packetDataType.GetType(), System.name, System.id, currentVmr.Name, currentVmr.Id);
                }
            }

            // For a new VMR this is the insertion; for a known one it rewrites the same entry.
            if (isDirtyVmr)
                _allVmrs[vmrId] = currentVmr;

            return isVmrEnded;
        }

        /// <summary>
        /// Applies a start or update item to a VMR. It names the VMR once, finds or creates the
        /// participant on the non-server side, copies the announced bandwidth into the matching
        /// Rx/Tx channel and marks the VMR for a delta frame. Only Start items, not Update items,
        /// add the VMR to the active set.
        /// </summary>
        private void ProcessStartOrUpdateDataPacket(StartOrUpdateType startOrUpdateType, ItemsChoiceType1 specificPacketType,
                                          Vmr currentVmr, DateTime dataPacketTimestamp)
        {
            if (string.IsNullOrEmpty(currentVmr.Name))
            {
                // as a name for VMR use pure "vmr" portion - in the form "Vmr@company.example"
                currentVmr.Name = GetVmrHostNameByStartPacket(startOrUpdateType, currentVmr.Id);
            }

            // The Type string is mapped to a modality, with data passed as the fallback argument.
            var modality = EnumUtil.GetEnumValue(startOrUpdateType.Type, ConnectionModalities.data);

            var isAppSharingPresent = startOrUpdateType.From.URI.Contains("applicationsharing") ||
                                      startOrUpdateType.To.URI.Contains("applicationsharing");

            // filters app sharing messages that touch video
            if ((modality == ConnectionModalities.video) && isAppSharingPresent)
                return;

            // An item sent from the conference server side counts as Outgoing; anything else
            // counts as Incoming.
            var direction = GetDataPacketDirection(startOrUpdateType.From.URI);

            var participant = GetVmrParticipantByStartUpdateDataPacket(currentVmr, startOrUpdateType, dataPacketTimestamp);

            Logger.Debug("Received start or update data packet for participant \"{0}\". VMR: \"{1}\" ({2}).",
                participant.Name, currentVmr.Name, currentVmr.Id);

            var channelData = startOrUpdateType.Properties;
            if (channelData != null)
            {
                // GetChannel returns the existing channel or a new one, and SetChannel attaches
                // it; attaching only takes effect for audio, video and application sharing, but
                // the delta is triggered in every case.
                var channel = GetChannel(participant, modality, direction);
                SetChannelBitrate(channelData, channel);
                SetChannel(ref participant, channel, modality, direction);

                // triggers a flag to send a new delta frame
                TriggerVmrDeltaFrame(currentVmr.Id);
            }

            if (specificPacketType == ItemsChoiceType1.Start)
            {
                _activeVmrIds.Add(currentVmr.Id);
            }
        }

        /// <summary>
        /// Quality for a VMR is attributed to the endpoint that is not the conference server. When
        /// that participant is unknown, CollectParticipantQuality logs a warning and does nothing.
        /// </summary>
        private void ProcessQosDataPacket(QualityType qualityType, Vmr currentVmr)
        {
            var endPoint = IsEndpointServer(qualityType.From.URI) ? qualityType.To : qualityType.From;
            var participantId = GetUniqueParticipantId(currentVmr.Id, endPoint.EPId);
            var participant = currentVmr.FindParticipant(participantId);

            CollectParticipantQuality(qualityType, participant);
        }

        /// <summary>
        /// Handles an Ended item for a VMR and returns true when the VMR itself is finished and
        /// removed. Items sent from the server side are ignored. Ending data removes the
        /// participant, while ending video or application sharing clears that participant's
        /// channels in both directions.
        /// </summary>
        private bool ProcessEndedTypeDataPacket(EndedType endedType, Vmr currentVmr)
        {
            // catching the change (appearance) of media in VMR
            var endpoint = endedType.From;
            if (IsEndpointServer(endpoint.URI))
                return false;

            var participantId = GetUniqueParticipantId(currentVmr.Id, endpoint.EPId);
            if (endedType.Type == ConnectionModalities.data)
            {
                // Removal happens only for a stored VMR that holds this participant. A delta is
                // triggered only while others remain, since an emptied VMR is removed below and a
                // key frame follows.
                if (_allVmrs.Keys.Contains(currentVmr.Id) &&
                    (currentVmr.Participants != null) &&
                    (currentVmr.Participants.SingleOrDefault(p => p.Id == participantId) != null))
                {
                    currentVmr.RemoveParticipant(participantId);
                    if (currentVmr.NumOfParticipants > 0)
                        TriggerVmrDeltaFrame(currentVmr.Id);

                }
            }
            else if (endedType.Type == ConnectionModalities.video)
            {
                var isAppSharingPresent = endedType.From.URI.Contains("applicationsharing") ||
                                    endedType.To.URI.Contains("applicationsharing");

                // filters app sharing messages that touch video
                if (isAppSharingPresent)
                    return false;

                var currentParticipant = currentVmr.FindParticipant(participantId);
                if (currentParticipant != null)
                {
                    currentParticipant.RxVideo = null;
                    currentParticipant.TxVideo = null;
                    TriggerVmrDeltaFrame(currentVmr.Id);
                }
            }
            else if (endedType.Type == ConnectionModalities.applicationsharing)
            {
                var currentParticipant = currentVmr.FindParticipant(participantId);
                if (currentParticipant != null)
                {
                    currentParticipant.RxPresentation = null;
                    currentParticipant.TxPresentation = null;
                    TriggerVmrDeltaFrame(currentVmr.Id);
                }
            }

            // All returns true for an empty list, so a VMR whose participants all left is closed
            // here too. An audio Ended item clears no channel, so it closes the VMR only when
            // every channel is already null.
            var isAllEndedParticipants = currentVmr.Participants
                .All(part => part.RxAudio == null && 
                             part.TxAudio == null && 
                             part.RxVideo == null && 
                             part.TxVideo == null &&
                             part.RxPresentation == null &&
                             part.TxPresentation == null);

            // Both collections change under the _activeVmrIds lock, the same lock the stale VMR
            // filter uses.
            if (currentVmr.NumOfParticipants == 0 || isAllEndedParticipants)
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(_activeVmrIds, ref lockTaken);
                    _activeVmrIds.Remove(currentVmr.Id);
                    _allVmrs.Remove(currentVmr.Id);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_activeVmrIds);
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies in-call quality to one of a participant's channels, treating a report from the
        /// server side as Outgoing. The delta is triggered through the participant's Parent, so
        /// Parent must be set on participants reaching this method.
        /// </summary>
        private void CollectParticipantQuality(QualityType qualityDataType, Participant vmrParticipant)
        {
            if (vmrParticipant == null)
            {
                Logger.Warn("Attempted to update quality data for null Skype VMR participant");
                return;
            }

            var direction = IsEndpointServer(qualityDataType.From.URI) ? DataDirection.Outgoing : DataDirection.Incoming;
            var channeltype = qualityDataType.Type;
            var QualityData = qualityDataType.Properties;
            if (QualityData != null)
            {
                var channel = GetChannel(vmrParticipant, channeltype, direction);
                channel = UpdateChannelData(channel, QualityData);
                SetChannel(ref vmrParticipant, channel, channeltype, direction);

                // triggers a flag to send a new delta frame
                TriggerVmrDeltaFrame(vmrParticipant.Parent.Id);
            }
        }

        /// <summary>
        /// Strips the scheme prefix and then applies the server test, so a server-side sender means
        /// Outgoing and any other sender means Incoming.
        /// </summary>
        private DataDirection GetDataPacketDirection(string dataSourceUri)
        {
            dataSourceUri = TreatAddress(dataSourceUri, new[] {"h323:", "sip:"});
            return IsEndpointServer(dataSourceUri) ? DataDirection.Outgoing : DataDirection.Incoming;
        }

        /// <summary>
        /// Finds the participant on the non-server side of the item by its VMR-scoped id. If none
        /// exists, it creates and adds one named after that side's URI without the h323:/sip:
        /// prefix, with the packet timestamp as its StartTime.
        /// </summary>
        private Participant GetVmrParticipantByStartUpdateDataPacket(Vmr currentVmr, StartOrUpdateType startOrUpdateType, DateTime dataPacketTimestamp)
        {
            var fromUri = TreatAddress(startOrUpdateType.From.URI, new[] { "h323:", "sip:" });
            var endpointInfoType = IsEndpointServer(fromUri) ? startOrUpdateType.To : startOrUpdateType.From;
            var participantId = GetUniqueParticipantId(currentVmr.Id, endpointInfoType.EPId);
            var participantUri = TreatAddress(endpointInfoType.URI, new[] { "h323:", "sip:" });
            var participant = currentVmr.FindParticipant(participantId);

            if (participant == null)
            {
                participant = new Participant
                {
                    Id = participantId,
                    Name = participantUri,
                    StartTime = dataPacketTimestamp,
                    Protocol = MsDataLayerProtocol,
                    RemoteAddress = participantUri
                };

                Logger.Debug("New participant \"{0}\" detected in active VMR \"{1}\" ({2}), S4B system {3} #{4}", participant.Name, currentVmr.Name, currentVmr.Id,
                    System.name, System.id);

                currentVmr.AddParticipant(participant);
            }
            return participant;
        }

        /// <summary>
        /// Strips each listed prefix in order, ignoring case, so "SIP:user@host" becomes
        /// "user@host". Because the prefixes are tried in sequence, "h323:sip:x" loses both while
        /// "sip:h323:x" keeps "h323:x". A null or empty address gives null, and a null or empty
        /// prefix list returns the address untouched.
        /// </summary>
        private static string TreatAddress(string address, string[] prefixes)
        {
            if (prefixes == null || prefixes.Length <= 0)
                return address;

            if (string.IsNullOrEmpty(address))
                return null;

            foreach (var p in prefixes)
            {
                if (address.StartsWith(p, StringComparison.InvariantCultureIgnoreCase))
                    address = address.Substring(p.Length);
            }
            return address;
        }

        /// <summary>
        /// Assigns the value and reports whether it differed, using the static Equals so that two
        /// nulls count as equal.
        /// </summary>
        private bool UpdateField<T>(ref T field, T value)
        {
            var fieldIsChanged = !Equals(field, value);
            field = value;
            return fieldIsChanged;
        }

        /// <summary>
        /// Each UpdateField call stands to the left of ||, so all three fields are assigned even
        /// after the first one reports a change; the result is true if any field changed.
        /// </summary>
        private bool UpdateParticipant(ref Participant part, string name, string protocol, string remoteAddr)
        {
            var fieldIsChanged = UpdateField(ref part.Name, name);
            fieldIsChanged = UpdateField(ref part.Protocol, protocol) || fieldIsChanged;
            fieldIsChanged = UpdateField(ref part.RemoteAddress, remoteAddr) || fieldIsChanged;
            return fieldIsChanged;
        }

        /// <summary>
        /// When the message carries no timestamp, new DateTime() (DateTime.MinValue) is used, which
        /// then wins the earliest-StartTime comparisons. Any exception during conversion falls back
        /// to the current UTC time.
        /// </summary>
        private DateTime GetDataPacketTimeStamp(ConnectionInfoType connectionInfo)
        {
            DateTime timestamp;
            try
            {
                timestamp = connectionInfo.TimeStampSpecified ? connectionInfo.TimeStamp : new DateTime();
                timestamp = DateTimeUtil.DateTimeAsUtc(timestamp);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to extract connection timestamp from S4B system {0} #{1}", System.name, System.id);
                timestamp = DateTime.UtcNow;
            }
            return timestamp;
        }

        /// <summary>
        /// An endpoint counts as the conference server when its URI carries the opaque=app:conf
        /// parameter; null or empty URIs count as not the server.
        /// </summary>
        private bool IsEndpointServer(string endpointUri)
        {
            return !string.IsNullOrEmpty(endpointUri) && endpointUri.Contains("opaque=app:conf");
        }

        /// <summary>
        /// Takes the VMR name from whichever side's URI is the conference URI for this VMR id,
        /// without its scheme prefix and parameters;
        /// "sip:room@host;gruu;opaque=app:conf:audio-video:id:X1" with id X1 gives "room@host". If
        /// neither side matches, the id itself is used.
        /// </summary>
        private string GetVmrHostNameByStartPacket(StartOrUpdateType startOrUpdateType, string vmrId)
        {
            Func<string, bool> predicate =
                uri => uri.Contains("opaque=app:conf") && uri.Contains(string.Format("id:{0}", vmrId));

            string endpointUri;
            if (predicate(startOrUpdateType.From.URI))
                endpointUri = TreatAddress(startOrUpdateType.From.URI, new[] { "h323:", "sip:" });
            else if (predicate(startOrUpdateType.To.URI))
                endpointUri = TreatAddress(startOrUpdateType.To.URI, new[] { "h323:", "sip:" });
            else
            {
                Logger.Warn("Can't detect VMR host name! Using VMR id as a name: {0}", vmrId);
                endpointUri = vmrId;
            }

            // Only the part before the first ';' is kept; a string without ';' comes back whole.
            endpointUri = endpointUri.Split(';')[0];
            return endpointUri;
        }

        /// <summary>
        /// Endpoint ids are scoped by VMR: VMR "c1" and endpoint "ep7" give "c1-ep7", so one
        /// endpoint in two VMRs yields two separate participants.
        /// </summary>
        private string GetUniqueParticipantId(string vmrId, string participantId)
        {
            return string.Format("{0}-{1}", vmrId, participantId);
        }
        
        /// <summary>
        /// Serializes with Newtonsoft.Json and omits null properties, so channels cleared to null
        /// when media ends drop out of the uploaded JSON.
        /// </summary>
        internal static string ToJson(object obj)
        {
            var writer = new StringWriter();
            var serializer = new Newtonsoft.Json.JsonSerializer
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            };
            serializer.Serialize(writer, obj);
            return writer.ToString();
        }

        /// <summary>
        /// Returns the participant's existing channel for the modality and direction, or a new
        /// unattached Channel when that slot is empty or the modality is data. Callers pass the
        /// result to SetChannel to store it.
        /// </summary>
        private Channel GetChannel(Participant participant, ConnectionModalities channeltype, DataDirection dataDirection)
        {
            Channel result = null;
            switch (dataDirection)
            {
                case DataDirection.Incoming:
                    switch (channeltype)
                    {
                        case ConnectionModalities.applicationsharing:
                            result = participant.RxPresentation;
                            break;
                        case ConnectionModalities.audio:
                            result = participant.RxAudio;
                            break;
                        case ConnectionModalities.video:
                            result = participant.RxVideo;
                            break;
                    }
                    break;
                case DataDirection.Outgoing :
                    switch (channeltype)
                    {
                        case ConnectionModalities.applicationsharing:
                            result = participant.TxPresentation;
                            break;
                        case ConnectionModalities.audio:
                            result = participant.TxAudio;
                            break;
                        case ConnectionModalities.video:
                            result = participant.TxVideo;
                            break;
                    }
                    break;
            }
            return result ?? new Channel();
        }

        /// <summary>
        /// Stores the channel in the slot picked by direction and modality; nothing is stored for
        /// data. Passing null clears the slot.
        /// </summary>
        private void SetChannel(ref Participant participant, Channel channel, ConnectionModalities channeltype, DataDirection dataDirection)
        {
            switch (dataDirection)
            {
                case DataDirection.Incoming:
                    switch (channeltype)
                    {
                        case ConnectionModalities.applicationsharing:
                            participant.RxPresentation = channel;
                            break;
                        case ConnectionModalities.audio:
                            participant.RxAudio = channel;
                            break;
                        case ConnectionModalities.video:
                            participant.RxVideo = channel;
                            break;
                    }
                    break;
                case DataDirection.Outgoing :
                    switch (channeltype)
                    {
                        case ConnectionModalities.applicationsharing:
                            participant.TxPresentation = channel;
                            break;
                        case ConnectionModalities.audio:
                            participant.TxAudio = channel;
                            break;
                        case ConnectionModalities.video:
                            participant.TxVideo = channel;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Walks the parallel Items/ItemsElementName arrays and copies each known metric onto the
        /// channel; unknown names are ignored. A codec's bandwidth fills BitRate only while it is
        /// null, whereas BitRateAvg overwrites it. So codec bandwidth 64000 followed by BitRateAvg
        /// 48000 ends at 48000, and the reverse order also leaves 48000.
        /// </summary>
        private Channel UpdateChannelData(Channel channelToUpdate, QualityPropertiesType qualityData)
        {
            if (qualityData != null)
            {
                for (int i = 0; i < qualityData.Items.Length; i++)
                {
                    var value = qualityData.Items[i];
                    var type = qualityData.ItemsElementName[i];
                    switch(type)
                    {
                        case ItemsChoiceType.Codec:
                            var codecData = value as CodecType;
                            if (codecData == null)
                                break;
                            channelToUpdate.Codec = codecData.Name;
                            channelToUpdate.BitRate = channelToUpdate.BitRate ?? (codecData.BandwidthSpecified ? codecData.Bandwidth : channelToUpdate.BitRate); // not very precise
                            break;
                        case ItemsChoiceType.PacketLossRate:
                            // Packet loss goes through the channel's own UpdatePacketLoss instead
                            // of a plain assignment.
                            channelToUpdate.UpdatePacketLoss(value.To<double?>());
                            break;
                        case ItemsChoiceType.FrameRate:
                            channelToUpdate.FrameRate = value.ToOrDefault<double?>();
                            break;
                        case ItemsChoiceType.BitRateAvg:
                            channelToUpdate.BitRate = value.ToOrDefault<int?>();
                            break;
                        case ItemsChoiceType.JitterInterArrival:
                            channelToUpdate.Jitter = value.ToOrDefault<int?>();
                            break;
                        case ItemsChoiceType.RoundTrip:
                            channelToUpdate.Latency = value.ToOrDefault<int?>();
                            break;
                    }
                }
            }
            return channelToUpdate;
        }
        #region Active Call
        // Generates active call data frame from data packets, sent by Skype server over http
        // and sends it to VAS
        private void GenerateActiveCallDataFrame(bool isAnyCallDropped)
        {
            // Same flow as GenerateVmrDataFrame: the _deltaCallIds lock is held across build and
            // upload, with _activeCalls locked inside it. Code that needs both locks should take
            // them in this order.
            var lockTaken = false;
            try
            {
                Monitor.Enter(_deltaCallIds, ref lockTaken);

                ActiveCallsDetail activeCallsFrame;
                lock (_activeCalls)
                    activeCallsFrame = ConstructActiveCallsDetail(isAnyCallDropped);
                if (activeCallsFrame == null)
                    return;
            
                // upload corresponding RT data to VAS
                try
                {
                    Helper.UploadRealTimeSystemDoc(activeCallsFrame.ToJson());
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Unable to send active calls data for Skype system {0} #{1}", System.name,
                        System.id);
                    return;
                }

                // remove deltas after sending them to VAS
                _deltaCallIds.Clear();

                // set time of last key frame upload
                if (activeCallsFrame.Type.ToLower().Contains("key"))
                    _timeActiveCallLastKeyFrameUpload = DateTime.Now;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_deltaCallIds);
                }
            }
        }

        // Constructs actual active call data frame based on the messages received
        // from the Skype API.
        private ActiveCallsDetail ConstructActiveCallsDetail(bool isAnyCallDropped)
        {
            // Key frame when the interval has passed or a call ended: every stored call is sent.
            // Otherwise a delta of stored calls whose ids were triggered is built. Ids of calls
            // never stored, such as from a quality report for an unknown call, match nothing, and
            // when nothing matches, null is returned and no upload happens.
            if ((DateTime.Now - _timeActiveCallLastKeyFrameUpload >= IntervalSendKeyFrame) || 
                isAnyCallDropped)
            {
                var activeCallsKeyFrame = new ActiveCallsDetail
                {
                    Id = System.id,
                    Type = "detail-key",
                    CallsNow = _activeCalls.Count,
                    Calls = _activeCalls.Values.ToArray()
                };
                return activeCallsKeyFrame;
            }

            var deltaActiveCalls = _activeCalls
                .Where(call => _deltaCallIds.Contains(call.Key))
                .ToDictionary(call => call.Key, curCall => curCall.Value);

            // in case there are no active deltas - RT data is empty - don't send it to VAS
            if (!deltaActiveCalls.Any())
            {
                return null;
            }
            
            // in case we added some deltas
            var activeCallsDeltaFrame = new ActiveCallsDetail
            {
                Id = System.id,
                Type = "detail-delta",
                CallsNow = _activeCalls.Count,
                Calls = deltaActiveCalls.Values.ToArray()
            };
            return activeCallsDeltaFrame;
        }

        // Main method for processing incoming active call data packets.
        // Single type of the data packet is processed by the corresponding methods.
        private bool ProcessActiveCallDataPacket(MessageType callData)
        {
            // Returns true when the call ended and was removed, which forces a key frame in the
            // caller.
            bool isCallDirty = false;
            bool isSubCall = false;
            bool isCallEnded = false;

            var callId = callData.ConnectionInfo.CallId;
            ActiveCall currentActiveCall;
            // An unknown call id gets a new call marked as media-routed with the MSSIP protocol;
            // it is stored at the end only if a start or update item was present.
            lock (_activeCalls)
                currentActiveCall = _activeCalls.ContainsKey(callId)
                                        ? _activeCalls[callId]
                                        : new ActiveCall {Id = callId, Protocol = MsDataLayerProtocol, MediaRouted = true};
            // in case of presentation need to properly locate the call ID in order to avoid key duplicate collision 
            currentActiveCall = LocateCorrectActiveCallIdForPresentation(callData) ?? currentActiveCall;
            // When the lookup redirected to another call, the message is a sub-call, for example a
            // separate application-sharing call between the same two endpoints as call A. All
            // further changes, including removal, then use call A's id.
            if (callId != currentActiveCall.Id)
            {
                isSubCall = true;
                callId = currentActiveCall.Id;
            }

            currentActiveCall.LastUpdatedTime = DateTime.UtcNow; //to filter stale calls we have to mark active calls with last updated time.
            var dataPacketTimestamp = GetDataPacketTimeStamp(callData.ConnectionInfo);
            // default(DateTimeOffset) marks an unset start time; otherwise the earlier of the
            // stored and packet timestamps is kept.
            if (currentActiveCall.StartTime == default(DateTimeOffset) || 
                dataPacketTimestamp < currentActiveCall.StartTime)
            {
                currentActiveCall.StartTime = dataPacketTimestamp;
            }
            // index tracks the position in ItemsElementName alongside the foreach, so every path
            // through the loop, including continue, must increment it.
            var index = 0;
            foreach (var packetDataType in callData.Items)
            {
                if (packetDataType is InviteType)
                {
                    Logger.Debug("InviteType has been received by Skype SDN: S4B system {0} #{1}, CallId \"{2}\"", System.name, System.id, callId);
                }
                else if (packetDataType is StartOrUpdateType)
                {
                    // Start/update items mark the call dirty, so a new call gets stored after the
                    // loop.
                    ProcessStartOrUpdateDataPacket(packetDataType as StartOrUpdateType, currentActiveCall, isSubCall);
                    isCallDirty = true;
                }
                else if (packetDataType is QualityType)
                {
                    var qualityMessage = packetDataType as QualityType;
                    // Quality items are applied only under the in-call quality element name,
                    // looked up by the parallel index.
                    if (callData.ItemsElementName[index] == ItemsChoiceType1.InCallQuality)
                    {
                        CollectActiveCallQuality(qualityMessage, currentActiveCall);
                    }
                }
                else if (packetDataType is EndedType)
                {
                    var etype = packetDataType as EndedType;
                    var type = etype.Type;
                    // Video Ended items on a sub-call are ignored, matching EstablishChannel,
                    // which never opens video on a sub-call.
                    if ((type == ConnectionModalities.video) && isSubCall)
                    {
                        index++;
                        continue;
                    }
                    // Ending video or application sharing clears the channel on the side given by
                    // the From URI; application sharing also clears the Presentation label so a
                    // later item can set it again.
                    if (( type == ConnectionModalities.video) || (type == ConnectionModalities.applicationsharing))
                    {
                        if (type == ConnectionModalities.applicationsharing)
                            currentActiveCall.Presentation = null;
                        var channelDataDirection = GetCallDirection(currentActiveCall, etype.From.URI);
                        SetChannel(ref currentActiveCall, null, type, channelDataDirection);
                        TriggerActiveCallDeltaFrame(currentActiveCall.Id);
                    }

                    var allMediaProtocolsReleased = (currentActiveCall.RxAudio == null &&
                                                     currentActiveCall.TxAudio == null &&
                                                     currentActiveCall.RxVideo == null &&
                                                     currentActiveCall.TxVideo == null &&
                                                     currentActiveCall.RxPresentation == null &&
                                                     currentActiveCall.TxPresentation == null);

                    // A data Ended item ends the call outright; otherwise the call ends once all
                    // six channels are null. break skips any remaining items in the same message.
                    if ((type == ConnectionModalities.data) || allMediaProtocolsReleased)
                    {
                        var lockTaken = false;
                        try
                        {
                            Monitor.Enter(_activeCalls, ref lockTaken);
                            _activeCalls.Remove(callId);
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(_activeCalls);
                            }
                        }
                        isCallEnded = true;
                        break;
                    }
                }
                else if (packetDataType is ErrorType)
                {
                    var error = packetDataType as ErrorType;
                    Logger.Warn("ErrorType has been received by Skype SDN: S4B system {0} #{1}, CallId \"{2}\"", System.name, System.id, callId);
                    Logger.Error("ErrorType content for CallId={0}:\nResponsePhrase={1}\nMSDiagnostics={2}", callId,
                                 error.Properties.ResponsePhrase, error.Properties.MSDiagnostics);
                }
                else if (packetDataType is ByeType)
                {
                    Logger.Debug("ByeType has been received by Skype SDN: S4B system {0} #{1}, CallId \"{2}\"", System.name, System.id, callId);
                }
                else
                {
                    Logger.Warn("Encountered data packet for not implemented Skype SDN type: {0}, S4B system {1} #{2}, CallId \"{3}\"", packetDataType.GetType(), System.name, System.id, callId);
                }
                index++;
            }

            // An ended call is not written back, so it cannot be re-added after its removal.
            if (!isCallEnded)
            {
                if (isCallDirty)
                {
                    lock (_activeCalls)
                        _activeCalls[currentActiveCall.Id] = currentActiveCall;
                }
            }
            return isCallEnded;
        }

        /// <summary>
        /// The HashSet collapses repeated triggers for the same call into one entry, and the lock
        /// makes this wait while a frame is being built and uploaded.
        /// </summary>
        private void TriggerActiveCallDeltaFrame(string activeCallId)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(_deltaCallIds, ref lockTaken);
                _deltaCallIds.Add(activeCallId);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_deltaCallIds);
                }
            }
        }

        /// <summary>
        /// VMR counterpart of TriggerActiveCallDeltaFrame, guarded by the same lock that
        /// GenerateVmrDataFrame holds.
        /// </summary>
        private void TriggerVmrDeltaFrame(string vmrId)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(_deltaActiveVmrIds, ref lockTaken);
                _deltaActiveVmrIds.Add(vmrId);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_deltaActiveVmrIds);
                }
            }
        }

        /// <summary>
        /// Decides from the first item only whether the message concerns application sharing, and
        /// if so returns the stored call between the same two endpoints. For any other modality, or
        /// when no such call exists, it returns null and the call id from the message is used.
        /// </summary>
        private ActiveCall LocateCorrectActiveCallIdForPresentation(MessageType callData)
        {
            var type = callData.Items.First();
            string fromParticipantUri = null;
            string toParticipantUri = null;
            ActiveCall currentActiveCall = null;

            var contentChannelType = ConnectionModalities.data;

            if (type is InviteType)
            {
                var invite = type as InviteType;
                // For Invite items the modality is taken from the SDP instead of a type field.
                contentChannelType = GetInviteChannelType(callData.RawSDP);
                fromParticipantUri = invite.Caller.URI;
                toParticipantUri = invite.Callee.URI;
            }
            else if (type is StartOrUpdateType)
            {
                var startOrUpdate = type as StartOrUpdateType;
                contentChannelType = EnumUtil.GetEnumValue(startOrUpdate.Type, ConnectionModalities.data);
                fromParticipantUri = startOrUpdate.From.URI;
                toParticipantUri = startOrUpdate.To.URI;
            }
            else if (type is QualityType)
            {
                var quality = type as QualityType;
                contentChannelType = quality.Type;
                fromParticipantUri = quality.From.URI;
                toParticipantUri = quality.To.URI;
            }
            else if (type is EndedType)
            {
                var endedType = type as EndedType;
                contentChannelType = endedType.Type;
                fromParticipantUri = endedType.From.URI;
                toParticipantUri = endedType.To.URI;
            }
            
            // detecting whether it is a content channel and redirecting to its parent
            if (contentChannelType == ConnectionModalities.applicationsharing)
            {
                currentActiveCall = GetActiveCallByParticipantUri(fromParticipantUri, toParticipantUri);
            }
            
            return currentActiveCall;
        }


        // in case of client integration there could be two channels created
        // for possibe future screen sharing, and if screen sharing is not used, that channel stays in "Start" state
        // but not progressing. So the only way to detect whether the channel is actually used by the screen sharing
        // is to check the media model in "Invite" message
        private ConnectionModalities GetInviteChannelType(string rawSdp)
        {
            // Only the first m= line counts: SDP whose first m= line is "m=audio 50000 RTP/AVP 0"
            // yields audio even if video follows. No m= line leaves data, which never triggers a
            // parent lookup.
            var channelType = ConnectionModalities.data;

            var sdpLines = rawSdp.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var mLine = sdpLines.FirstOrDefault(l => l.StartsWith("m="));
            if (mLine != null)
            {
                if (mLine.Contains("m=audio"))
                    channelType = ConnectionModalities.audio;
                else if (mLine.Contains("m=video"))
                    channelType = ConnectionModalities.video;
                else if (mLine.Contains("m=applicationsharing"))
                    channelType = ConnectionModalities.applicationsharing;
            }
            return channelType;
        }

        /// <summary>
        /// Sets the call's aliases from the first start or update item with prefixes stripped,
        /// opens or refreshes the channel, and marks the call for a delta even when no channel was
        /// set.
        /// </summary>
        private void ProcessStartOrUpdateDataPacket(StartOrUpdateType startOrUpdateType, ActiveCall activeCall,
            bool isSubCall)
        {
            if (string.IsNullOrEmpty(activeCall.SourceAlias) && string.IsNullOrEmpty(activeCall.DestinationAlias))
            {
                activeCall.SourceAlias = TreatAddress(startOrUpdateType.From.URI, new[] { "h323:", "sip:" });
                activeCall.DestinationAlias = TreatAddress(startOrUpdateType.To.URI, new[] { "h323:", "sip:" });
            }
            
            Logger.Debug("Trying to establish the channel for active call \"{0}\"", activeCall.Id);
            EstablishChannel(ref activeCall, startOrUpdateType, isSubCall);
            TriggerActiveCallDeltaFrame(activeCall.Id);
        }

        /// <summary>
        /// Direction is Outgoing when the From URI matches the call's SourceAlias. Data modality,
        /// and video on a sub-call, leave the channel untouched. The first application sharing item
        /// labels Presentation as Sending or Receiving from its direction, and later items keep
        /// that label.
        /// </summary>
        private void EstablishChannel(ref ActiveCall activeCall, StartOrUpdateType startOrUpdateType, bool isSubCall)
        {
            var direction = GetCallDirection(activeCall, startOrUpdateType.From.URI);

            var channelType = EnumUtil.GetEnumValue(startOrUpdateType.Type, ConnectionModalities.data);
            if (channelType == ConnectionModalities.data) {
                Logger.Warn("Could not identify and init the channel for Skype active call ({0})", activeCall.Id);
                return;
            }

            if (channelType == ConnectionModalities.video)
            {                
                if (isSubCall)
                    return;
            }

            if (channelType == ConnectionModalities.applicationsharing && string.IsNullOrEmpty(activeCall.Presentation))
            {
                activeCall.Presentation = direction == DataDirection.Outgoing ? "Sending" : "Receiving";
            }
            
            var channel = GetChannel(activeCall, channelType, direction);
            var channelData = startOrUpdateType.Properties;
            if (channelData != null)
            {
                SetChannelBitrate(channelData, channel);
                SetChannel(ref activeCall, channel, channelType, direction);
            }
        }

        /// <summary>
        /// Copies the announced average bandwidth into the channel's bit rate when the average is
        /// specified and either the bit rate is still null or zero, or the average is zero. For
        /// example, bit rate null with 32000 gives 32000, 64000 with 32000 stays 64000, and 64000
        /// with 0 becomes 0.
        /// </summary>
        private static void SetChannelBitrate(StartPropertiesType channelData, Channel channel)
        {
            var bitrateNotSet = channel.BitRate == null || (channel.BitRate == 0 && channel.BitRate != null);
            var bandwidthIsSet = channelData.Bandwidth != null && channelData.Bandwidth.AverageSpecified;
            var bandwidthIsZero = bandwidthIsSet && channelData.Bandwidth.Average == 0;

            if (bitrateNotSet && bandwidthIsSet || bandwidthIsZero)
            {
                channel.BitRate = channelData.Bandwidth.Average.ToOrDefault<int>();
            }
        }

        /// <summary>
        /// When the call has no aliases yet, they are taken from the quality report with To as
        /// source and From as destination, the reverse of the start/update rule. GetCallDirection
        /// then compares From with SourceAlias.
        /// </summary>
        private void CollectActiveCallQuality(QualityType qualityDataType, ActiveCall activeCall)
        {
            if (string.IsNullOrEmpty(activeCall.SourceAlias) && string.IsNullOrEmpty(activeCall.DestinationAlias))
            {
                activeCall.SourceAlias = TreatAddress(qualityDataType.To.URI, new[] { "h323:", "sip:" });
                activeCall.DestinationAlias = TreatAddress(qualityDataType.From.URI, new[] { "h323:", "sip:" });
            }
            
            var direction = GetCallDirection(activeCall, qualityDataType.From.URI);
            var channeltype = qualityDataType.Type;
            var QualityData = qualityDataType.Properties;

            if (QualityData != null)
            {
                var channel = GetChannel(activeCall, channeltype, direction);

                channel = UpdateChannelData(channel, QualityData);
                SetChannel(ref activeCall, channel, channeltype, direction);

                TriggerActiveCallDeltaFrame(activeCall.Id);
            }
        }

        /// <summary>
        /// Matches a call whose source and destination each equal one of the two prefix-stripped
        /// URIs, in either order; a call a@h to b@h matches a packet from sip:b@h to sip:a@h. The
        /// loop does not stop at a match, so with several matches the last one enumerated wins.
        /// </summary>
        private ActiveCall GetActiveCallByParticipantUri(string fromParticipantUri, string toParticipantUri)
        {
            ActiveCall result = null;
            var from = TreatAddress(fromParticipantUri, new[] {"h323:", "sip:"});
            var to = TreatAddress(toParticipantUri, new[] { "h323:", "sip:" });
            lock (_activeCalls)
            foreach (var call in _activeCalls)
            {
                var bySource = call.Value.SourceAlias == from || call.Value.SourceAlias == to;
                var byDest = call.Value.DestinationAlias == from || call.Value.DestinationAlias == to;
                if (bySource)
                {
                    if (byDest)
                    {
                        result = call.Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the prefix-stripped From URI with SourceAlias; a match means Outgoing and any
        /// other sender means Incoming.
        /// </summary>
        private DataDirection GetCallDirection(ActiveCall activeCall, string fromUri)
        {
            var treatedFromUri = TreatAddress(fromUri, new string[] {"h323:", "sip:"});
            return (treatedFromUri == activeCall.SourceAlias)
                ? DataDirection.Outgoing
                : DataDirection.Incoming;
        }

        /// <summary>
        /// Call-level counterpart of the participant GetChannel with the same slot rules: a new
        /// unattached Channel comes back for empty slots and for data.
        /// </summary>
        private Channel GetChannel(ActiveCall activeCall, ConnectionModalities channeltype, DataDirection dataDirection)
        {
            Channel result = null;
            switch (dataDirection)
            {
                case DataDirection.Incoming:
                    switch (channeltype)
                    {
                        case ConnectionModalities.applicationsharing:
                            result = activeCall.RxPresentation;
                            break;
                        case ConnectionModalities.audio:
                            result = activeCall.RxAudio;
                            break;
                        case ConnectionModalities.video:
                            result = activeCall.RxVideo;
                            break;
                    }
                    break;
                case DataDirection.Outgoing:
                    switch (channeltype)
                    {
                        case ConnectionModalities.applicationsharing:
                            result = activeCall.TxPresentation;
                            break;
                        case ConnectionModalities.audio:
                            result = activeCall.TxAudio;
                            break;
                        case ConnectionModalities.video:
                            result = activeCall.TxVideo;
                            break;
                    }
                    break;
            }
            return result ?? new Channel();
        }

        /// <summary>
        /// Call-level counterpart of the participant SetChannel; passing null clears the slot, as
        /// the Ended handling does.
        /// </summary>
        private void SetChannel(ref ActiveCall activeCall, Channel channel, ConnectionModalities channeltype, DataDirection dataDirection)
        {
            switch (dataDirection)
            {
                case DataDirection.Incoming:
                    switch (channeltype)
                    {
                        case ConnectionModalities.applicationsharing:
                            activeCall.RxPresentation = channel;
                            break;
                        case ConnectionModalities.audio:
                            activeCall.RxAudio = channel;
                            break;
                        case ConnectionModalities.video:
                            activeCall.RxVideo = channel;
                            break;
                    }
                    break;
                case DataDirection.Outgoing:
                    switch (channeltype)
                    {
                        case ConnectionModalities.applicationsharing:
                            activeCall.TxPresentation = channel;
                            break;
                        case ConnectionModalities.audio:
                            activeCall.TxAudio = channel;
                            break;
                        case ConnectionModalities.video:
                            activeCall.TxVideo = channel;
                            break;
                    }
                    break;
            }
        }
        #endregion
    }
}
