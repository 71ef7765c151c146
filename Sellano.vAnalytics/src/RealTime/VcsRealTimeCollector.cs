/*
 * Polls a conferencing system's status XML and turns it into three outputs: capacity limits and
 * usage counters returned to the caller, optional per-call detail uploads, and alias presence
 * changes reported to the presence manager instance. Each GetRealTimeData call fetches four status
 * sections. If RtDetailEnabled is set, it refreshes the cached active calls and uploads either a
 * full key frame or a delta of changed calls. It then always recomputes presence before building
 * the summary. State carried between polls lives in the instance fields: the active call cache and
 * changed-call set, the last key frame time, the alias sets from the latest poll and the previous
 * presence map used for change detection.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;
using System.Linq;
using Sellano.vAnalytics.RealTime.Presence;
using Sellano.Common;
using NLog;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// One instance holds the per-system state carried from poll to poll. A fresh instance starts
    /// with no cached calls and an empty presence map, so its first poll sends a key frame and
    /// reports every relevant address.
    /// </summary>
    public sealed class VcsRealTimeCollector : RealTimeCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Source of the raw status XML; its System id is also the id used when reporting presence
        /// changes.
        /// </summary>
        private readonly VcsStatusCollector _statusCollector;
        /// <summary>
        /// Calls seen in the Connected state, keyed by the call's Tag value. Entries persist across
        /// polls so each channel and field can be compared with its previous value.
        /// </summary>
        private readonly IDictionary<string, ActiveCall> _activeCalls = new Dictionary<string, ActiveCall>();
        /// <summary>
        /// Tags of calls whose data changed since the last successful upload. It is cleared only
        /// after an upload succeeds, so changes survive a failed upload and are sent on a later
        /// poll.
        /// </summary>
        private readonly HashSet<string> _deltaCallIds = new HashSet<string>(); 
        /// <summary>
        /// Starts at DateTime.MinValue, so the first check in ConstructActiveCallsDetail sees an
        /// elapsed time far above any interval and sends a key frame.
        /// </summary>
        private DateTime _timeLastKeyFrameUpload;
        /// <summary>
        /// Aliases registered on the latest poll, with their sip: or h323: prefix stripped; the set
        /// is replaced, not edited, on each poll.
        /// </summary>
        private HashSet<string> _aliasesRegistered = new HashSet<string>();
        /// <summary>
        /// Aliases appearing on any call leg in the latest poll, prefix stripped, replaced
        /// wholesale on each poll like the registered set.
        /// </summary>
        private HashSet<string> _aliasesInCall = new HashSet<string>();
        /// <summary>
        /// Presence status per relevant address from the previous poll; it is compared with the new
        /// map to decide what to report, then replaced by it.
        /// </summary>
        private Dictionary<string, PresenceStatus> _presenceCache = new Dictionary<string, PresenceStatus>();
        
        #region VcsTypesConstants
        /// <summary>
        /// Labels chosen by DetermineVcsType from two configuration flags and returned under the
        /// VcsType summary key.
        /// </summary>
        private const string VcsTypeCtrl = "Control";
        private const string VcsTypeExpr = "Expressway";
        private const string VcsTypeCore = "Core";
        private const string VcsTypeEdge = "Edge";
        #endregion

        internal VcsRealTimeCollector(ViSystem system)
            : base(system)
        {
            // Each collector owns its own status source bound to the same system.
            _statusCollector = new VcsStatusCollector(system);
        }

        public override IDictionary<string, object> GetRealTimeData()
        {
            // All four sections are fetched before any processing, so call detail, presence and
            // summary on one poll are all computed from the same reads.
            var systemNav = GetXpathData("/Status/SystemUnit");
            var resourceNav = GetXpathData("/Status/ResourceUsage");

            var callNav = GetXpathData("/Status/Calls");
            var regNav = GetXpathData("/Status/Registrations");

            // Per-call detail is optional. When it is off, presence and summary still run, and the
            // active call cache and key frame timer are left untouched.
            if (RtDetailEnabled)
            {
                ProcessActiveCalls(systemNav, callNav);
            }
            
            // Presence runs on every poll and reads the same calls snapshot as the detail step.
            ProcessPresenceInfo(callNav, regNav);
            
            // Only the summary is returned; call detail and presence changes leave through uploads
            // and reports as side effects.
            return ProcessSummaryData(systemNav, resourceNav);
        }

        private XPathNavigator GetXpathData(string xpath)
        {
            // Fetches the XML for one status path and loads it into a navigator that callers query
            // with their own XPath.
            var xml = _statusCollector.GetXpath(xpath);
            return XPathUtil.Load(xml);
        }

        private IDictionary<string, object> ProcessSummaryData(XPathNavigator systemNav, XPathNavigator resourceNav)
        {
            var result = new Dictionary<string, object>();

            #region VcsType
            var vcsType = DetermineVcsType(systemNav);
            result["VcsType"] = vcsType;
            #endregion

            #region ObtainData
            // Configured limits come from the system section and usage counters from the resource
            // section; each key holds whatever GetInt returns for its path.
            result["NTCallLimit"] = systemNav.GetInt("/Status/SystemUnit/Software/Configuration/NonTraversalCalls");
            result["TCallLimit"] = systemNav.GetInt("/Status/SystemUnit/Software/Configuration/TraversalCalls");
            result["RegLimit"] = systemNav.GetInt("/Status/SystemUnit/Software/Configuration/Registrations");
            result["TurnLimit"] = systemNav.GetInt("/Status/SystemUnit/Software/Configuration/TURN/Relays");

            // Each counter family has Now (Current), Peak (Max) and Total entries, and the key
            // names pair with the limits above, e.g. TCallNow against TCallLimit.
            result["TCallNow"] = resourceNav.GetInt("/Status/ResourceUsage/Calls/Traversal/Current");
            result["TCallPeak"] = resourceNav.GetInt("/Status/ResourceUsage/Calls/Traversal/Max");
            result["TCallTotal"] = resourceNav.GetInt("/Status/ResourceUsage/Calls/Traversal/Total");
            result["NTCallNow"] = resourceNav.GetInt("/Status/ResourceUsage/Calls/NonTraversal/Current");
            result["NTCallPeak"] = resourceNav.GetInt("/Status/ResourceUsage/Calls/NonTraversal/Max");
            result["NTCallTotal"] = resourceNav.GetInt("/Status/ResourceUsage/Calls/NonTraversal/Total");
            result["RegNow"] = resourceNav.GetInt("/Status/ResourceUsage/Registrations/Current");
            result["RegPeak"] = resourceNav.GetInt("/Status/ResourceUsage/Registrations/Max");
            result["RegTotal"] = resourceNav.GetInt("/Status/ResourceUsage/Registrations/Total");
            result["TurnNow"] = resourceNav.GetInt("/Status/ResourceUsage/TURN/Relays/Current");
            result["TurnPeak"] = resourceNav.GetInt("/Status/ResourceUsage/TURN/Relays/Max");
            result["TurnTotal"] = resourceNav.GetInt("/Status/ResourceUsage/TURN/Relays/Total");
            #endregion

            return result;
        }

        private static string DetermineVcsType(XPathNavigator systemNav)
        {
            // Two flags give four labels: neither set gives Control, Expressway alone gives
            // Expressway, ExpresswaySeries alone gives Core, and both give Edge.
            var isExpr = systemNav.GetBool("/Status/SystemUnit/Software/Configuration/Expressway");
            var isExprSeries = systemNav.GetBool("/Status/SystemUnit/Software/Configuration/ExpresswaySeries");

            if (!isExprSeries)
            {
                if (!isExpr)
                {
                    return VcsTypeCtrl;
                }

                return VcsTypeExpr;
            }
                
            if (!isExpr)
            {
                return VcsTypeCore;
            }

            return VcsTypeEdge;
        }

        /// <summary>
        /// VCS collector lets us know the data type we will send using special types, the 
        /// values are:
        /// 
        /// detail-key   : Indicate that an entry will describe the state of EVERY active call.
        /// detail-delta : Indicate that an entry will describe the current state of a subset of active calls
        /// 
        /// remark : detail-key will be sent (setting the full baseline) when: detail-delta has not
        ///          been emitted within a configured time interval, OR if the number of active calls 
        ///          has changed (a call has been dropped)
        /// </summary>
        private void ProcessActiveCalls(XPathNavigator systemNav, XPathNavigator callsNav)
        {
            // Parse real time data
            var droppedCalls = QueryActiveCalls(systemNav, callsNav);

            // Write data upload packet using helper method
            var detail = ConstructActiveCallsDetail(droppedCalls);
            // A null detail means no key frame is due, no call was dropped and no cached call
            // changed, so nothing is uploaded on this poll.
            if (detail == null)
            {
                // nothing has changed
                return;
            }

            // Upload data and reset changed call IDs
            try
            {
                // The detail is serialized to JSON and handed to the base Helper; any exception is
                // caught below.
                Helper.UploadRealTimeSystemDoc(detail.ToJson());
            }
            catch (Exception ex)
            {
                // Returning here skips clearing _deltaCallIds and resetting the key frame time. A
                // key frame that was due by time therefore stays due, and changed call tags stay
                // queued for the next delta.
                Logger.Error(ex, "Unable to send active calls data for system {0} #{1}", System.name, System.id);
                return;
            }
            // Both key frames and deltas clear the changed set, since a key frame already carries
            // every active call.
            _deltaCallIds.Clear();
            
            // Check if you have to reset the upload time for keyframes
            if (detail.Type.ToLower().Contains("key"))
            {
                // Only a successful key frame restarts the interval timer; deltas leave it
                // running.
                _timeLastKeyFrameUpload = DateTime.Now;
            }
        }
        
        /// <summary>
        /// Build the up-to-date active calls detail structure to upload, depending on the broker state
        /// </summary>
        private ActiveCallsDetail ConstructActiveCallsDetail(bool droppedCalls)
        {
            // Example: with a 60 second interval and the last key frame 75 seconds ago, a key
            // frame is sent even if nothing changed. A dropped call forces one at once, because a
            // delta only lists calls still in the cache and so cannot show a removal.
            if (DateTime.Now - _timeLastKeyFrameUpload >= IntervalSendKeyFrame || droppedCalls)
            {
                // A key frame lists every cached call, changed or not.
                return ConstructKeyFrame(_activeCalls);
            }
            
            // We construct the interest set we will send, 
            // given the changed full baseline subset given by _deltaCallIds.
            var intrsDetail = _activeCalls
                .Where(call => _deltaCallIds.Contains(call.Key))
                .ToDictionary(call => call.Key, curCall => curCall.Value);
            
            // Only changed calls still in the cache are sent, but CallsNow counts all active
            // calls. With 5 active calls of which 2 changed, the delta has CallsNow 5 and two
            // entries in Calls.
            if (intrsDetail.Any())
            {
                // Send a delta with the detail fields not null
                return new ActiveCallsDetail {
                    Id = System.id, Type = "detail-delta", 
                    CallsNow = _activeCalls.Count, Calls = intrsDetail.Values.ToArray()
                };
            }

            // No detailed changes occurred and no keyframe is due, skip this upload
            return null;
        }
        
        /// <summary>
        /// Construct a full baseline as an up-to-date detail key frame
        /// </summary>
        private ActiveCallsDetail ConstructKeyFrame(IDictionary<string, ActiveCall> currentActiveCalls)
        {
            // Let's construct a message to upload a key frame = full snapshot.
            return new ActiveCallsDetail
            {
                Id = System.id,
                Type = "detail-key",
                CallsNow = currentActiveCalls.Count,
                Calls = currentActiveCalls.Values.ToArray()
            };
        }

        /// <summary>
        /// Estimates the device's offset from UTC as LocalTime minus SystemTime, rounded to a whole
        /// half hour. A parse failure is logged and gives a zero offset, so start times are then
        /// taken as UTC.
        /// </summary>
        private TimeSpan UtcTimeOffset(XPathNavigator systemNav)
        {
            try
            {
                var systemTime = DateTime.Parse(systemNav.GetString("/Status/SystemUnit/SystemTime"));
                var localTime = DateTime.Parse(systemNav.GetString("/Status/SystemUnit/LocalTime"));
                var delta = localTime - systemTime;

                // Round to nearest half-hour
                var halfHourSecs = (int)(Math.Round(delta.TotalSeconds / 1800.0, MidpointRounding.AwayFromZero) * 1800.0);
                // Example: LocalTime 14:29:50 and SystemTime 09:00:05 differ by 19785 seconds,
                // which is 10.99 half hours, rounded to 11, so 19800 seconds or +5:30. Exactly 900
                // seconds rounds away from zero to 1800. Rounding also keeps the result in whole
                // minutes, which DateTimeOffset requires of an offset.
                return new TimeSpan(0, 0, halfHourSecs);
            }
            catch (Exception ex)
            {
                // Logged as a warning rather than thrown, so one bad time value does not stop the
                // poll.
                Logger.Warn(ex, "Unable to determine VCS local time zone offset for system {0} #{1}", System.name, System.id);
                return new TimeSpan(0);
            }
        }

        #region VcsCallInformationImplementation
        
        /// <summary>
        /// Parse VCS active call data and update the member variable that serves as out buffer
        /// </summary>
        /// <returns>TRUE if we have dropped calls since last upload</returns>
        private bool QueryActiveCalls(XPathNavigator systemNav, XPathNavigator callsNav)
        {
            // The offset is computed once per poll and applied to every call's StartTime.
            var utcTimeOffset = UtcTimeOffset(systemNav);
            // Tags of every Connected call in this poll; any cached call absent from this set is
            // treated as dropped at the end.
            var loadedCallIds = new HashSet<string>();
            
            var calls = callsNav.Select("Status/Calls/Call");
            
            while (calls.MoveNext())
            {
                var call = calls.Current;
                var state = call.GetString("State");

                // Calls in any other state are skipped entirely, so they never enter the cache,
                // and a cached call that leaves Connected is removed as dropped.
                if ("Connected".Equals(state))
                {
                    var id = call.GetString("Tag");
                    // An existing cache entry is reused so updates can be compared with last
                    // poll's values. A new call starts with default fields, so its first
                    // non-default values count as changes.
                    var activeCall = _activeCalls.ContainsKey(id) ? _activeCalls[id] : new ActiveCall { Id = id };

                    var sourceAlias = call.GetString("SourceAlias");
                    var destinationAlias = call.GetString("DestinationAlias");
                    // StartTime is parsed as the device's local time and tagged with the estimated
                    // offset.
                    var startTime = new DateTimeOffset(DateTime.Parse(call.GetString("StartTime")), utcTimeOffset);
                    
                    // These defaults are kept when no session is Connected: no bitrate, not media
                    // routed, no presentation and no protocol.
                    int? callBitrate = null;
                    bool mediaRouted = false;
                    string presentation = "None";
                    string protocol = null;

                    var sessions = call.Select("Sessions/Session");
                    var mediaRetrieved = false;

                    // Only the first Connected session is used; the flag ends the loop after it.
                    while (sessions.MoveNext() && !mediaRetrieved) // Try to retrieve a session valid for us
                    {
                        var session = sessions.Current;
                        var sessionStatus = session.GetString("Status");

                        // Sessions in other states are passed over until a Connected one is found.
                        if ("Connected".Equals(sessionStatus))
                        {
                            // From my observation, only one session is written in the known status XML files (I cannot tell more on that)
                            mediaRetrieved = true;

                            var maxBandwidthMed = 1000;

                            // The allocated bandwidth is multiplied by 1000, with a missing value
                            // counting as 0: Allocated 768 gives 768000.
                            callBitrate = maxBandwidthMed * (session.GetInt("Bandwidth/Allocated")??0);

                            var inLeg = session.GetString("Participants/Incoming/Leg");
                            var outLeg = session.GetString("Participants/Outgoing/Leg");

                            // The session's incoming and outgoing leg numbers select the matching
                            // Legs/Leg entries by their item attribute, to read each side's
                            // protocol.
                            var sourceProto = call.GetString(string.Format("Legs/Leg[@item={0}]/Protocol", inLeg));
                            var destProto = call.GetString(string.Format("Legs/Leg[@item={0}]/Protocol", outLeg));

                            // Example: SIP on both sides gives SIP, SIP in and H323 out gives
                            // SIP->H323, and an empty side gives the source protocol alone, which
                            // may itself be empty.
                            protocol = string.Equals(sourceProto, destProto) || 
                                string.IsNullOrEmpty(destProto) || string.IsNullOrEmpty(sourceProto) ? 
                                    sourceProto : String.Format("{0}->{1}", sourceProto, destProto);

                            // A null value gives false. Channel data below is read only when media
                            // is routed through the session.
                            mediaRouted = Convert.ToBoolean(session.GetString("MediaRouted"));
                            
                            if (mediaRouted)
                            {
                                var channels = session.Select("Media/Channels/Channel");
                                
                                // Presentation resolution stuff, so we'll know which channel, based on its @item string,
                                // to use to set the presentation channel data (as "Content" policy). VCS
                                // authors must have forgotten to fill in the right media type name for presentation.
                                var preRate = (int?) 1000; // Start with a threshold that the presentation channel rate must exceed.
                                string presItem = null;
                                // The first pass picks the presentation channel: among channels
                                // that are neither Audio nor Video, the one with the highest Rate
                                // above 1000. Example: such channels at 1200 and 900 pick the 1200
                                // one. If none exceeds 1000, presItem stays null and no channel is
                                // treated as presentation.
                                while (channels.MoveNext())
                                {
                                    var chan = channels.Current;
                                    var medType = chan.GetString("Type");
                                    // Audio and Video are skipped here because the second pass
                                    // identifies them by Type directly.
                                    if ("Audio".Equals(medType) || "Video".Equals(medType)) continue;
                                    
                                    var bitrate = chan.GetInt("Rate");
                                    // A missing Rate makes the comparison false, so such a channel
                                    // is never chosen. On a tie, the earlier channel is kept
                                    // because the test is strictly greater.
                                    if (bitrate > preRate)
                                    {
                                        preRate = bitrate;
                                        presItem = chan.GetString("@item");
                                    }
                                }
                                
                                // The next query will be more precise (in tx or rx flow)
                                channels = session.Select("Media/Channels/Channel");
                                
                                // These flags record which of the six slots were seen this poll,
                                // so unseen ones can be cleared afterwards.
                                var isTxAudio = false;
                                var isTxVideo = false;
                                var isTxPres = false;
                                var isRxAudio = false;
                                var isRxVideo = false;
                                var isRxPres = false;
                                
                                while (channels.MoveNext())
                                {
                                    var channel = channels.Current;
                                    
                                    var type = channel.GetString("Type");
                                    var itemNo = channel.GetString("@item");
                                    var bitRate = channel.GetInt("Rate");
                                    var proto = channel.GetString("Protocol");

                                    // Lost and forwarded packet counts go to UpdateChannel, which
                                    // passes them to the channel's UpdatePacketLoss.
                                    var jitter = channel.GetInt("Packets/Analysis/Jitter");
                                    var lost = channel.GetInt("Packets/Analysis/Lost");
                                    var total = channel.GetInt("Packets/Forwarded/Total");

                                    var inL = channel.GetString("Incoming/Leg");
                                    var outL = channel.GetString("Outgoing/Leg");
                                    
                                    // transmit a.k.a. tx flow
                                    if (string.Equals(inLeg, inL) && string.Equals(outLeg, outL))
                                    {
                                        // A channel running from the session's incoming leg to its
                                        // outgoing leg is the transmit direction. The reversed
                                        // pair below is receive, and channels matching neither
                                        // pair are ignored.
                                        if ("Audio".Equals(type))
                                        {
                                            isTxAudio = true;
                                            if (UpdateChannel(ref activeCall.TxAudio, bitRate, proto, jitter, lost, total))
                                            {
                                                _deltaCallIds.Add(id);
                                            }
                                        }
                                        else if ("Video".Equals(type))
                                        {
                                            isTxVideo = true;
                                            if (UpdateChannel(ref activeCall.TxVideo, bitRate, proto, jitter, lost, total))
                                            {
                                                _deltaCallIds.Add(id);
                                            }
                                        }
                                        else if (!String.IsNullOrEmpty(presItem) && presItem.Equals(itemNo))
                                        {
                                            // A channel that is neither Audio nor Video counts as
                                            // presentation only when its item matches the one
                                            // picked in the first pass; other such channels are
                                            // ignored.
                                            isTxPres = true;
                                            if (UpdateChannel(ref activeCall.TxPresentation, bitRate, proto, jitter, lost, total))
                                            {
                                                _deltaCallIds.Add(id);
                                            }
                                            presentation = "Sending";
                                        }
                                    }
                                    else if (string.Equals(inLeg, outL) && string.Equals(outLeg, inL)) // Receive
                                    {
                                        if ("Audio".Equals(type))
                                        {
                                            isRxAudio = true;
                                            if (UpdateChannel(ref activeCall.RxAudio, bitRate, proto, jitter, lost, total))
                                            {
                                                _deltaCallIds.Add(id);
                                            }
                                        }
                                        else if ("Video".Equals(type))
                                        {
                                            isRxVideo = true;
                                            if (UpdateChannel(ref activeCall.RxVideo, bitRate, proto, jitter, lost, total))
                                            {
                                                _deltaCallIds.Add(id);
                                            }
                                        }
                                        else if (!String.IsNullOrEmpty(presItem) && presItem.Equals(itemNo))
                                        {
                                            isRxPres = true;
                                            if (UpdateChannel(ref activeCall.RxPresentation, bitRate, proto, jitter, lost, total))
                                            {
                                                _deltaCallIds.Add(id);
                                            }
                                            // When both directions carry presentation, the value
                                            // set by whichever matching channel comes last in the
                                            // list is kept.
                                            presentation = "Receiving";
                                        }
                                    }
                                }
                                
                                // Update locally with them that are null
                                if (!isTxAudio && UpdateNullChannel(ref activeCall.TxAudio))
                                {
                                    // Reached only when an unseen slot held data, because
                                    // UpdateNullChannel returns true only for a non-null slot.
                                    // Clearing that slot counts as a change, so the call goes out
                                    // in the next delta; the same applies to the five checks
                                    // below.
                                    _deltaCallIds.Add(id);
                                }
                                if (!isTxVideo && UpdateNullChannel(ref activeCall.TxVideo))
                                {
                                    _deltaCallIds.Add(id);
                                }
                                if (!isTxPres && UpdateNullChannel(ref activeCall.TxPresentation))
                                {
                                    _deltaCallIds.Add(id);
                                }
                                if (!isRxAudio && UpdateNullChannel(ref activeCall.RxAudio))
                                {
                                    _deltaCallIds.Add(id);
                                }
                                if (!isRxVideo && UpdateNullChannel(ref activeCall.RxVideo))
                                {
                                    _deltaCallIds.Add(id);
                                }
                                if (!isRxPres && UpdateNullChannel(ref activeCall.RxPresentation))
                                {
                                    _deltaCallIds.Add(id);
                                }
                            }
                        }
                    }

                    // Call-level fields are compared after the channels, so a call is marked
                    // changed if any channel or any call field differs.
                    if (UpdateCall(ref activeCall, callBitrate, destinationAlias, mediaRouted, presentation, protocol, sourceAlias, startTime))
                    {
                        _deltaCallIds.Add(id);
                    }

                    // Written back under its Tag, which also adds a new call to the cache.
                    _activeCalls[activeCall.Id] = activeCall;
                    loadedCallIds.Add(activeCall.Id);
                }
            }

            var dropped = false;
            
            // Cleanup my local view of Active call IDs (dropped calls)
            foreach (var id in _activeCalls.Keys.ToList())
            {
                // The keys were copied with ToList above, so removing entries here does not
                // disturb the enumeration.
                if (!loadedCallIds.Contains(id))
                {
                    _activeCalls.Remove(id);
                    dropped = true;
                }
            }

            // Only removals set this. A newly appearing call does not force a key frame; it
            // reaches the next upload through the changed set.
            return dropped;
        }
        
        /// <summary>
        /// Update the channel data for changes, and build up the channel data if it is missing. The start time and remote host cannot
        /// be captured at start, so these may take a while to be updated.
        /// </summary>
        private bool UpdateCall(ref ActiveCall call, int? callBitrate, string destinationAlias, bool mediaRouted, 
            string presentation, string protocol, string sourceAlias, DateTimeOffset startTime)
        {
            // Every field is updated even after a change is found. Each UpdateCallField call sits
            // on the left of ||, so it always runs; putting isStatChanged first would
            // short-circuit and skip later updates.
            var isStatChanged = UpdateCallField(ref call.Bitrate, callBitrate);

            isStatChanged = UpdateCallField(ref call.DestinationAlias, destinationAlias) || isStatChanged;
            isStatChanged = UpdateCallField(ref call.MediaRouted, mediaRouted) || isStatChanged;
            isStatChanged = UpdateCallField(ref call.Presentation, presentation) || isStatChanged;
            isStatChanged = UpdateCallField(ref call.Protocol, protocol) || isStatChanged;
            isStatChanged = UpdateCallField(ref call.SourceAlias, sourceAlias) || isStatChanged;
            isStatChanged = UpdateCallField(ref call.StartTime, startTime) || isStatChanged;

            return isStatChanged;
        }

        /// <summary>
        /// Do the updating to the field given if the value passed in argument is different from the current value of the field.
        /// Return false if there is nothing to change, true otherwise.
        /// </summary>
        private bool UpdateCallField<T>(ref T field, T value)
        {
            // Uses object.Equals, so two nulls count as equal and value types compare by value;
            // the field is assigned in both cases.
            var isStatChanged = !Equals(field, value);
            field = value;
            return isStatChanged;
        }
        
        /// <summary>
        /// Update the channel in the target call depending, in bitrate, codec type, jitter, packet loss.
        /// Note that the passed-in channel reference is to be assigned a channel element: it will allow
        /// a field to be filled after we created it here.
        /// </summary>
        private bool UpdateChannel(ref Channel channel, int? bitRate, string codec, int? jitter, double? packetsLost, double? packetsTotal)
        {
            // A missing slot is created from the new values and always reported as changed.
            if (channel == null)
            {
                channel = new Channel
                {
                    BitRate = bitRate,
                    Codec = codec,
                    Jitter = jitter
                };
                channel.UpdatePacketLoss(packetsLost, packetsTotal);
                
                // Now flag the fact that we changed the channel data (always the case if the channel is dynamically created)
                return true;
            }

            channel.BitRate = bitRate;
            channel.Codec = codec;
            channel.Jitter = jitter;
            channel.UpdatePacketLoss(packetsLost, packetsTotal);
            // An existing channel reports change through its own IsStatChanged, read after the
            // setters and UpdatePacketLoss have run.
            return channel.IsStatChanged;
        }

        /// <summary>
        /// Clears a channel slot and returns true only if it held a channel, so clearing an already
        /// empty slot is not a change.
        /// </summary>
        private bool UpdateNullChannel(ref Channel channel)
        {
            var result = !(channel == null);
            channel = null;
            return result;
        }
        
        #endregion
        
        #region AddressPresenceMonitoring

        /// <summary>
        /// Call aliases and registrations are parsed first because GeneratePresenceData reads the
        /// two sets they replace.
        /// </summary>
        private void ProcessPresenceInfo(XPathNavigator callsNav, XPathNavigator regsNav)
        {
            ParseCallData(callsNav);
            ParseRegistrationData(regsNav);
            
            var presenceData = GeneratePresenceData();
            
            // The previous map is compared before it is replaced. On the first poll it is empty,
            // so every relevant address is reported as new.
            DoChangeDetection(presenceData, _presenceCache);
            
            lock (_presenceCache)
            {
                _presenceCache = presenceData;    
            }
        }

        private Dictionary<string, PresenceStatus> GeneratePresenceData()
        {
            var data = new Dictionary<string, PresenceStatus>();

            // Only addresses listed by the presence manager are tracked. InCall takes priority, so
            // an address that is both in a call and registered is reported as InCall.
            foreach (var address in AliasPresenceManager.Instance.RelevantAddresses)
            {
                data[address] = InCall(address) ? PresenceStatus.InCall : (Registered(address)) ? 
                    PresenceStatus.Registered : PresenceStatus.None;
            }
            
            return data;
        }
        
        private void DoChangeDetection(IDictionary<string, PresenceStatus> curr, IDictionary<string, PresenceStatus> prev)
        {
            // The working copies are trimmed until only unmatched keys remain, leaving the inputs
            // untouched. Example: previous {a: Registered, b: InCall} and current {a: InCall, c:
            // None} report c as None (new), a as InCall (changed) and b as None (lost).
            var currCopy = new Dictionary<string, PresenceStatus>(curr);
            var prevCopy = prev != null ? new Dictionary<string, PresenceStatus>(prev) : 
                new Dictionary<string, PresenceStatus>();
            var deltas = new Dictionary<string, PresenceStatus>();
            
            if (prev != null)
            {
                // Keys present in both maps are removed from both copies; only those whose status
                // differs are kept as changes.
                foreach (var pair in prev)
                {
                    PresenceStatus presAfter;
                    if (currCopy.TryGetValue(pair.Key, out presAfter))
                    {
                        currCopy.Remove(pair.Key);
                        prevCopy.Remove(pair.Key);
                        
                        // Let's see if a change occurred in the intersection 
                        if (!presAfter.Equals(pair.Value))
                        {
                            deltas[pair.Key] = presAfter;
                        }
                    }
                }
            }

            // ------------------- ------------------- ------------------- -------------------
            //                      Some addresses appeared between iterations           
            // ------------------- ------------------- ------------------- -------------------
            foreach (var pair in currCopy)
            {
                // New addresses are reported with their current status, even when it is None.
                AliasPresenceManager.Instance.ReportStatusChange(_statusCollector.System.id, pair.Key, pair.Value);
            }

            // ------------------- ------------------- ------------------- -------------------
            //                        Some addresses changed their status           
            // ------------------- ------------------- ------------------- -------------------
            foreach (var pair in deltas)
            {
                AliasPresenceManager.Instance.ReportStatusChange(_statusCollector.System.id, pair.Key, pair.Value);
            }

            // ------------------- ------------------- ------------------- -------------------
            //               Some addresses were lost between iterations                    
            // ------------------- ------------------- ------------------- -------------------
            foreach (var pair in prevCopy)
            {
                // A vanished address is reported with PresenceStatus.None.
                AliasPresenceManager.Instance.ReportStatusChange(_statusCollector.System.id, pair.Key, PresenceStatus.None);
            }
        }
        
        private bool Registered(string alias)
        {
            return _aliasesRegistered.Contains(alias);
        }
        
        private bool InCall(string alias)
        {
            return _aliasesInCall.Contains(alias);
        }
        
        /// <summary>
        /// Parse all presence data from the registrations file
        /// </summary>
        private void ParseRegistrationData(XPathNavigator regsNav)
        {
            var regAliases = new HashSet<string>();
            
            // SIP registrations contribute their AOR; registrations with any other protocol
            // contribute the values under H323/Aliases.
            var regs = regsNav.Select("Status/Registrations/Registration");
            
            while (regs.MoveNext())
            {
                var reg = regs.Current;
                var protocol = reg.GetString("Protocol");

                if ("SIP".Equals(protocol))
                {
                    var aor = reg.GetString("SIP/AOR");

                    if (!String.IsNullOrEmpty(aor))
                    {
                        // The prefix is stripped so the stored form is the bare alias, e.g.
                        // sip:room1 becomes room1.
                        regAliases.Add(TreatAddress(aor, "sip:"));
                    }
                }
                else
                {
                    var aliases = reg.Select("H323/Aliases/Alias");

                    while (aliases.MoveNext())
                    {
                        var alias = aliases.Current;
                        var address = alias.GetString("Value");

                        if (!String.IsNullOrEmpty(address))
                        {
                            regAliases.Add(TreatAddress(address, "h323:"));
                        }
                    }
                }
            }
            
            // A fresh set replaces the old one, so aliases that are no longer registered drop out.
            lock (_aliasesRegistered)
            {
                _aliasesRegistered = regAliases;
            }
        }

        /// <summary>
        /// Parse all the addresses in call from the call information XML
        /// </summary>
        private void ParseCallData(XPathNavigator callsNav)
        {
            var callAliases = new HashSet<string>();
            
            // Unlike QueryActiveCalls, calls are not filtered by State here, so aliases on any
            // listed call count as in a call.
            var calls = callsNav.Select("Status/Calls/Call");
            
            while (calls.MoveNext())
            {
                var call = calls.Current;
                var legs = call.Select("Legs/Leg");

                while (legs.MoveNext())
                {
                    var leg = legs.Current;
                    var protocol = leg.GetString("Protocol");
                    // The leg's Protocol text names the child element that holds its aliases, e.g.
                    // SIP reads SIP/Aliases/Alias. Only SIP has the sip: prefix removed; any other
                    // protocol has h323: removed.
                    var participants = leg.Select(String.Format("{0}/Aliases/Alias", protocol));

                    while (participants.MoveNext())
                    {
                        var participant = participants.Current;
                        var address = participant.GetString("Value");
                        
                        if (!String.IsNullOrEmpty(address))
                        {
                            callAliases.Add(TreatAddress(address, "SIP".Equals(protocol) ? "sip:" : "h323:"));
                        }
                    }
                }
            }
            
            lock (_aliasesInCall)
            {
                _aliasesInCall = callAliases;
            }
        }

        /// <summary>
        /// Removes a leading prefix when present. The match is case-sensitive, so SIP:room1 is
        /// returned unchanged; a null address gives null, and an empty prefix returns the address
        /// as is.
        /// </summary>
        private static string TreatAddress(string address, string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                return address;
            }

            if (address == null)
            {
                return null;
            }
            
            return address.StartsWith(prefix) ? address.Substring(prefix.Length) : address;
        }
        #endregion
        
    }
}
