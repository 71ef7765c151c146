/*
 * Polls an MCU over its remote interface and turns the replies into a flat summary dictionary of
 * device, health, port-usage and time fields. When detail display is enabled, it also keeps a
 * model of VMRs and their connected participants and uploads it as JSON: either a full
 * "detail-key" document or a "detail-delta" document that holds only the changed VMRs. A
 * background thread drives a RefreshingCache that re-queries each participant's call-quality
 * statistics. Both that thread and the polling path record changed VMR ids in a shared set, which
 * is locked on every access. The set is cleared only after an upload succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.XPath;
using Newtonsoft.Json;
using NLog;
using Sellano.Common;
using Sellano.CodianRemoteManagement;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Real-time collector for an MCU system. Summary data is produced on every call of
    /// GetRealTimeData, while the VMR/participant tracking and the refresh thread exist only when
    /// detail display was enabled at construction.
    /// </summary>
    public sealed class McuRealTimeCollector : CodianRealTimeCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every VMR present in the latest conference poll, keyed by its uniqueId as a string,
        /// including VMRs with no connected participant. Vmr objects are reused across polls so
        /// their participant lists persist, and an entry is removed once its VMR no longer appears
        /// in the conference list.
        /// </summary>
        private readonly IDictionary<string, Vmr> _allVmrs = new Dictionary<string, Vmr>();
        /// <summary>
        /// Ids of VMRs that have at least one connected participant. An id is added when a
        /// connected participant is found and removed when the VMR disappears or its participant
        /// count drops to zero.
        /// </summary>
        private readonly HashSet<string> _activeVmrIds = new HashSet<string>();
        /// <summary>
        /// Ids of VMRs whose uploaded data changed since the last successful upload. The refresh
        /// thread writes to it as well, so every access locks on this set itself.
        /// </summary>
        private readonly HashSet<string> _deltaActiveVmrIds = new HashSet<string>();

        /// <summary>
        /// Stays DateTime.MinValue until the first key frame is sent, so the elapsed time checked
        /// in ConstructActiveVmrsDetail starts out huge. It is compared against DateTime.Now, not
        /// UTC.
        /// </summary>
        private DateTime _timeLastKeyFrameUpload;
        /// <summary>
        /// Tolerance for the DateTime overload of UpdateField: timestamps that differ by five
        /// seconds or less do not count as a change.
        /// </summary>
        private readonly TimeSpan _fiveSeconds = new TimeSpan(0, 0, 0, 5);

        /// <summary>
        /// Lower bound that AdjustRefreshFrequency never reduces the cache TTL below; it is read
        /// from configuration with a default of 10.
        /// </summary>
        private int _minRefreshTtl;
        /// <summary>
        /// Null whenever no refresh thread is running; RefreshParticipants sets it back to null
        /// when it exits, so StartRefreshing can start a new one.
        /// </summary>
        private Thread _refreshingThread;

        /// <summary>
        /// Participants keyed by "vmrUniqueId-participantName" ids; Set and Clear calls lock on
        /// this object.
        /// </summary>
        private RefreshingCache<string, Participant> _participantRefreshingCache;

        /// <summary>
        /// The cache, the minimum TTL and the refresh thread are created only when both RtEnabled
        /// and RtDetailEnabled are true; otherwise they stay null.
        /// </summary>
        internal McuRealTimeCollector(ViSystem system) : base(system)
        {
            if (!RtEnabled || !RtDetailEnabled)
            {
                // Code below requires detail display to be enabled
                return;
            }

            InitForRtDetail(system);
        }

        /// <summary>
        /// Loads the device, health, gatekeeper and time replies first, then the active conference
        /// and participant lists. The detail model is updated before the summary is built, and both
        /// steps share the same participant list.
        /// </summary>
        public override IDictionary<string, object> GetRealTimeData()
        {
            XPathNavigator deviceNav = XPathUtil.Load(Collector.Remote.DeviceQuery());
            XPathNavigator healthNav = XPathUtil.Load(Collector.Remote.DeviceHealthQuery());
            XPathNavigator gkNav = XPathUtil.Load(Collector.Remote.GatekeeperQuery());
            XPathNavigator timeNav = XPathUtil.Load(Collector.Remote.DeviceTimeQuery());

            // Taken right after the time reply is loaded, so UtcTimeOffset can compare it with the
            // MCU's reported current time when NTP is off.
            DateTime utcNow = DateTime.UtcNow;

            List<XPathNavigator> confsNavs = GetActiveConferences();
            List<XPathNavigator> partsNavs = GetActiveParticipants();

            if (RtDetailEnabled)
            {
                ProcessActiveVmrs(timeNav, utcNow, gkNav, confsNavs, partsNavs);
            }

            return ProcessSummaryData(deviceNav, healthNav, timeNav, partsNavs);
        }

        /// <summary>
        /// Each GetApiResponseValue call returns a value boxed as the requested type, or null when
        /// it is absent (this is why the results are cast to nullable types). Port usage is added
        /// to the same dictionary by CalculatePortUsageFromParticipantData.
        /// </summary>
        public IDictionary<string, object> ProcessSummaryData(XPathNavigator deviceNav, XPathNavigator healthNav,
            XPathNavigator timeNav, List<XPathNavigator> partsNavs)
        {
            IDictionary<string, object> respDict = new Dictionary<string, object>();

            respDict["RestartTime"] = GetApiResponseValue(deviceNav, "restartTime", typeof(DateTime));
            respDict["Serial"] = GetApiResponseValue(deviceNav, "serial", typeof(string));
            respDict["ApiVersion"] = GetApiResponseValue(deviceNav, "apiVersion", typeof(string));
            respDict["Model"] = GetApiResponseValue(deviceNav, "model", typeof(string));
            respDict["SoftwareVersion"] = GetApiResponseValue(deviceNav, "softwareVersion", typeof(string));
            respDict["BuildVersion"] = GetApiResponseValue(deviceNav, "buildVersion", typeof(string));
            respDict["VideoPortLimit"] = GetApiResponseValue(deviceNav, "totalVideoPorts", typeof(int));
            respDict["AudioOnlyPortLimit"] = GetApiResponseValue(deviceNav, "totalAudioOnlyPorts", typeof(int));
            // A missing content-port count is stored as 0 rather than null.
            respDict["ContentPortLimit"] = GetApiResponseValue(deviceNav, "totalStreamingAndContentPorts", typeof(int)) ?? 0;
            respDict["PortReservationMode"] = GetApiResponseValue(deviceNav, "portReservationMode", typeof(string));
            respDict["MaxVideoResolution"] = GetApiResponseValue(deviceNav, "maxVideoResolution", typeof(string));
            respDict["RebootRequired"] = GetApiResponseValue(deviceNav, "rebootRequired", typeof(bool));
            respDict["FinishedBooting"] = GetApiResponseValue(deviceNav, "finishedBooting", typeof(bool));
            respDict["MediaResourcesPercent"] = GetApiResponseValue(deviceNav, "mediaResources", typeof(int));

            int contentPortLimit;
            try
            {
                // Convert.ToInt32 runs on the boxed value; any conversion failure falls back to 0
                // in the catch block.
                contentPortLimit = Convert.ToInt32(respDict["ContentPortLimit"]);
            }
            catch (Exception)
            {
                contentPortLimit = 0;
            }

            // The flag is true when the device reports no streaming/content ports, whether the
            // limit is zero, negative, missing or could not be converted.
            CalculatePortUsageFromParticipantData(partsNavs, contentPortLimit <= 0, respDict);

            //+++ health
            respDict["CpuLoadPercent"] = GetApiResponseValue(healthNav, "cpuLoad", typeof(int));
            respDict["MediaLoadPercent"] = GetApiResponseValue(healthNav, "mediaLoad", typeof(int));
            respDict["AudioLoadPercent"] = GetApiResponseValue(healthNav, "audioLoad", typeof(int));
            respDict["VideoLoadPercent"] = GetApiResponseValue(healthNav, "videoLoad", typeof(int));

            respDict["FanStatus"] = GetApiResponseValue(healthNav, "fanStatus", typeof(string));
            respDict["FanStatusWorst"] = GetApiResponseValue(healthNav, "fanStatusWorst", typeof(string));

            respDict["TemperatureStatus"] = GetApiResponseValue(healthNav, "temperatureStatus", typeof(string));
            respDict["TemperatureStatusWorst"] = GetApiResponseValue(healthNav, "temperatureStatusWorst", typeof(string));

            respDict["RtcBatteryStatus"] = GetApiResponseValue(healthNav, "rtcBatteryStatus", typeof(string));
            respDict["RtcBatteryStatusWorst"] = GetApiResponseValue(healthNav, "rtcBatteryStatusWorst", typeof(string));

            respDict["VoltagesStatus"] = GetApiResponseValue(healthNav, "voltagesStatus", typeof(string));
            respDict["VoltagesStatusWorst"] = GetApiResponseValue(healthNav, "voltagesStatusWorst", typeof(string));

            respDict["OperationalStatus"] = GetApiResponseValue(healthNav, "operationalStatus", typeof(string));
            //--- health

            //+++ time
            respDict["NtpEnabled"] = GetApiResponseValue(timeNav, "ntpEnabled", typeof(bool));
            // The offset hours and minutes are stored here as separate fields; UtcTimeOffset
            // combines them for the detail timestamps.
            respDict["UtcOffsetHours"] = GetApiResponseValue(timeNav, "utcOffsetHours", typeof(int));
            respDict["UtcOffsetMinutes"] = GetApiResponseValue(timeNav, "utcOffsetMinutes", typeof(int));
            respDict["NtpHost"] = GetApiResponseValue(timeNav, "ntpHost", typeof(string));
            respDict["NtpStatus"] = GetApiResponseValue(timeNav, "ntpStatus", typeof(string));
            //--- time

            return respDict;
        }

        /// <summary>
        /// The cache gets RefreshParticipantQuality as its refresh callback. The thread is started
        /// last so that the cache and _minRefreshTtl exist before its first Refresh call.
        /// </summary>
        private void InitForRtDetail(ViSystem system)
        {
            _participantRefreshingCache = new RefreshingCache<string, Participant>(RefreshParticipantQuality);

            _minRefreshTtl = system.GetConfig("rt.detail.refresh.interval", 10);

            StartRefreshing();
        }

        /// <summary>
        /// Starts at most one thread. It is a background thread, so it does not keep the process
        /// alive.
        /// </summary>
        private void StartRefreshing()
        {
            if (null == _refreshingThread)
            {
                _refreshingThread = new Thread(RefreshParticipants) { IsBackground = true };
                _refreshingThread.Start();
            }
        }

        /// <summary>
        /// Runs until IsActive turns false. It sets the server logging context to this system's id
        /// and calls Refresh once a second, backing off five seconds after any exception so that a
        /// failing MCU is not hammered.
        /// </summary>
        private void RefreshParticipants()
        {
            ServerLoggingTarget.CurrentContext = System.id;
            Logger.Debug("Starting participant detail refreshing thread for MCU system {0} #{1}", System.name, System.id);

            while (IsActive)
            {
                try
                {
                    _participantRefreshingCache.Refresh();
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error when refreshing participant call statistics detail for MCU system {0} #{1}",
                        System.name, System.id);
                    Thread.Sleep(5000);
                }
            }

            Logger.Debug("Participant detail refreshing thread terminated for MCU system {0} #{1}",
                System.name, System.id);
            _refreshingThread = null;
        }

        /// <summary>
        /// Tunes the cache TTL from the number of connected participants using integer division.
        /// With ttl 10 and count 200, 200/10 = 20, so the TTL becomes 15. With ttl 15 and count 15,
        /// 15/15 = 1 and 15 &gt; min 10, so the TTL becomes Max(7, 10) = 10. A count of 0 also
        /// triggers the reduce branch whenever the TTL is above the minimum.
        /// </summary>
        private void AdjustRefreshFrequency(int count)
        {
            int ttl = _participantRefreshingCache.Ttl;

            if (count / ttl >= 20)
            {
                _participantRefreshingCache.Ttl = ttl + ttl/2;
                Logger.Debug("extend TTL of call quality cache to {0}", _participantRefreshingCache.Ttl);
            }
            else if (ttl > _minRefreshTtl && count / ttl <= 1)
            {
                _participantRefreshingCache.Ttl = Math.Max(ttl / 2, _minRefreshTtl);
                Logger.Debug("reduce TTL of call quality cache to {0}", _participantRefreshingCache.Ttl);
            }
        }

        /// <summary>
        /// Fetches the statistics of one participant, addressed by its parent VMR name and its
        /// internal name, protocol and type. It rewrites the six audio, video and content channels
        /// and marks the parent VMR in the delta set if any channel changed. It is called by the
        /// cache on the refresh thread and directly by QueryActiveVmrs for new participants, and it
        /// always returns the same Participant object.
        /// </summary>
        private Participant RefreshParticipantQuality(string id, Participant part)
        {
            Logger.Trace("Refreshing call quality data for participant \"{0}\" in VMR \"{1}\", MCU system {2} #{3}",
                part.Name, part.Parent.Name, System.name, System.id);

            string statisticsXml = Collector.Remote.ParticipantStatistics(part.Parent.Name,
                part.InternalName, part.Protocol, part.Type);

            XPathNavigator responseNav = XPathUtil.Load(statisticsXml);

            try
            {
                // Throws when the device reply reports a fault; the exception message then decides
                // whether the participant is treated as gone.
                CodianRemote.CheckResponse(responseNav);
            }
            catch(Exception e)
            {
                Logger.Warn(e, "Unable to refresh call quality data for participant \"{0}\" in VMR \"{1}\", MCU system {2} #{3}",
                    part.Name, part.Parent.Name, System.name, System.id);

                // Only these two message texts mean the participant has left the call. Other
                // faults keep the entry so that it is retried on a later refresh.
                if (e.Message.Contains("no such participant") ||
                    e.Message.Contains("participant not currently active"))
                {
                    Logger.Warn("Removing stale participant data \"{0}\" in VMR \"{1}\", MCU system {2} #{3}" +
                        " from refreshing cache", part.Name, part.Parent.Name, System.name, System.id);
                    // Locked on the cache object because the polling thread also calls Set and
                    // Clear on it.
                    lock (_participantRefreshingCache)
                    {
                        _participantRefreshingCache.Clear(id);
                    }
                }

                // The participant is returned unchanged, so its channels keep their previous
                // values.
                return part;
            }

            //+++ audio media receive
            string arAudioCodec = (string) GetApiResponseValue(responseNav, "audio/media/receive/codec", typeof(string));
            // Each statistic is null when the reply lacks the element; the null values flow on
            // into UpdateChannel.
            int? arAudioCodecBitRate =
                (int?) GetApiResponseValue(responseNav, "audio/media/receive/codecBitRate", typeof(int));
            int? arAudioJitter = (int?) GetApiResponseValue(responseNav, "audio/media/receive/jitter", typeof(int));
            int? arAudioPacketsTransfered =
                (int?) GetApiResponseValue(responseNav, "audio/media/receive/packetsTransfered", typeof(int));
            int? arAudioPacketsErrors =
                (int?) GetApiResponseValue(responseNav, "audio/media/receive/packetsErrors", typeof(int));
            //--- audio media receive

            //+++ audio media transmit
            string atAudioCodec = (string) GetApiResponseValue(responseNav, "audio/media/transmit/codec", typeof(string));
            int? atAudioCodecBitRate =
                (int?) GetApiResponseValue(responseNav, "audio/media/transmit/codecBitRate", typeof(int));
            int? atAudioPacketsTransfered =
                (int?) GetApiResponseValue(responseNav, "audio/media/transmit/packetsTransfered", typeof(int));
            //--- audio media transmit

            int? audioPacketLoss =
                (int?) GetApiResponseValue(responseNav, "audio/control/rtcpPacketLossReported", typeof(int));

            //+++ video media receive
            string arVideoCodec = (string) GetApiResponseValue(responseNav, "video/media/receive/codec", typeof(string));

            int? arWidth = (int?) GetApiResponseValue(responseNav, "video/media/receive/width", typeof(int));
            int? arHeight = (int?)GetApiResponseValue(responseNav, "video/media/receive/height", typeof(int));
            int? arVideoFramerate =
                (int?) GetApiResponseValue(responseNav, "video/media/receive/frameRate", typeof(int));
            int? arVideoBitRate =
                (int?) GetApiResponseValue(responseNav, "video/media/receive/actualBitRate", typeof(int));
            int? arVideoJitter = (int?) GetApiResponseValue(responseNav, "video/media/receive/jitter", typeof(int));
            int? arVideoPacketsTransfered =
                (int?) GetApiResponseValue(responseNav, "video/media/receive/packetsTransfered", typeof(int));
            int? arVideoPacketsErrors =
                    (int?) GetApiResponseValue(responseNav, "video/media/receive/packetsErrors", typeof (int));
            //--- video media receive

            //+++ video media transmit
            string atVideoCodec = (string) GetApiResponseValue(responseNav, "video/media/transmit/codec", typeof(string));
            int? atWidth = (int?) GetApiResponseValue(responseNav, "video/media/transmit/width", typeof(int));
            int? atHeight = (int?) GetApiResponseValue(responseNav, "video/media/transmit/height", typeof(int));
            int? atVideoBitRate =
                (int?) GetApiResponseValue(responseNav, "video/media/transmit/actualBitRate", typeof(int));
            int? atVideoPacketsTransfered =
                (int?) GetApiResponseValue(responseNav, "video/media/transmit/packetsTransfered", typeof(int));
            int? atVideoFramerate =
                (int?)GetApiResponseValue(responseNav, "video/media/transmit/frameRate", typeof(int));
            //--- video media transmit

            int? videoPacketLoss =
                (int?) GetApiResponseValue(responseNav, "video/control/rtcpPacketLossReported", typeof(int));

            //+++ content media receive
            string arContentContentType = (string) GetApiResponseValue(responseNav,
                "content/media/receive/contentType", typeof(string));
            string arContentCodec = (string) GetApiResponseValue(responseNav,
                "content/media/receive/codec", typeof(string));

            int? arContentWidth = (int?) GetApiResponseValue(responseNav, "content/media/receive/width", typeof(int));
            int? arContentHeight = (int?) GetApiResponseValue(responseNav, "content/media/receive/height", typeof(int));
            int? arContentFrameRate =
                (int?) GetApiResponseValue(responseNav, "content/media/receive/frameRate", typeof(int));
            int? arContentBitRate =
                (int?) GetApiResponseValue(responseNav, "content/media/receive/actualBitRate", typeof(int));
            int? arContentJitter = (int?) GetApiResponseValue(responseNav, "content/media/receive/jitter", typeof(int));
            int? arContentPacketsTransfered =
                (int?) GetApiResponseValue(responseNav, "content/media/receive/packetsTransfered", typeof(int));
            int? arContentPacketsErrors =
                (int?) GetApiResponseValue(responseNav, "content/media/receive/packetsErrors", typeof(int));
            //--- content media receive

            //+++  content media transmit
            string atContentContentType = (string) GetApiResponseValue(responseNav,
                "content/media/transmit/contentType", typeof(string));
            string atContentCodec = (string) GetApiResponseValue(responseNav,
                "content/media/transmit/codec", typeof(string));

            int? atContentWidth = (int?) GetApiResponseValue(responseNav, "content/media/transmit/width", typeof(int));
            int? atContentHeight = (int?) GetApiResponseValue(responseNav, "content/media/transmit/height", typeof(int));
            int? atContentBitRate =
                (int?) GetApiResponseValue(responseNav, "content/media/transmit/actualBitRate", typeof(int));
            int? atContentPacketsTransfered =
                (int?) GetApiResponseValue(responseNav, "content/media/transmit/packetsTransfered", typeof(int));
            //--- content media transmit

            int? contentPacketLoss =
                (int?) GetApiResponseValue(responseNav, "content/control/rtcpPacketLossReported", typeof(int));

            int? atContentFramerate =
                    (int?) GetApiResponseValue(responseNav, "content/media/transmit/frameRate", typeof (int));

            // Receive jitter is divided by 100 and rounded half away from zero: 250 becomes 2.5
            // and rounds to 3, while 249 becomes 2. Transmit jitter is never read.
            if (arAudioJitter != null)
            {
                arAudioJitter = Convert.ToInt32((Math.Round(arAudioJitter.Value/100d,
                    MidpointRounding.AwayFromZero)));
            }

            if (arVideoJitter != null)
            {
                arVideoJitter = Convert.ToInt32((Math.Round(arVideoJitter.Value/100d,
                    MidpointRounding.AwayFromZero)));
            }

            if (arContentJitter != null)
            {
                arContentJitter = Convert.ToInt32((Math.Round(arContentJitter.Value/100d,
                    MidpointRounding.AwayFromZero)));
            }

            // The receive audio channel takes packet errors and packets transferred for its loss
            // figure. Frame rate and resolution are null for audio.
            bool changed = UpdateChannel(ref part.RxAudio, arAudioCodecBitRate, arAudioCodec,
                default(double?), arAudioJitter, null, arAudioPacketsErrors, arAudioPacketsTransfered);

            // Putting "|| changed" on the right means UpdateChannel always runs; with the operands
            // swapped, short-circuiting would skip the update once an earlier channel had changed.
            // The transmit side uses the RTCP-reported packet loss as its error count.
            changed = UpdateChannel(ref part.TxAudio, atAudioCodecBitRate, atAudioCodec,
                default(double?), null, null, audioPacketLoss, atAudioPacketsTransfered) || changed;

            // A video channel exists only when a codec is reported and it is not "none". Otherwise
            // the channel is set to null, which counts as a change only if a channel existed
            // before.
            if (!string.IsNullOrEmpty(arVideoCodec) && !"none".Equals(arVideoCodec))
            {
                // Formatted as width x height, so 1280 and 720 give "1280x720". It is null if
                // either dimension is missing.
                string resolution = (arWidth != null && arHeight != null) ?
                    string.Format("{0}x{1}", arWidth, arHeight) : null;
                changed = UpdateChannel(ref part.RxVideo, arVideoBitRate, arVideoCodec,
                    arVideoFramerate, arVideoJitter, resolution, arVideoPacketsErrors, arVideoPacketsTransfered) || changed;
            }
            else
            {
                changed = UpdateNullChannel(ref part.RxVideo) || changed;
            }

            if (!string.IsNullOrEmpty(atVideoCodec) && !"none".Equals(atVideoCodec))
            {
                string resolution = (atWidth != null && atHeight != null) ?
                    string.Format("{0}x{1}", atWidth, atHeight) : null;
                changed = UpdateChannel(ref part.TxVideo, atVideoBitRate, atVideoCodec,
                    atVideoFramerate, null, resolution, videoPacketLoss, atVideoPacketsTransfered) || changed;
            }
            else
            {
                changed = UpdateNullChannel(ref part.TxVideo) || changed;
            }

            // A presentation channel also needs a non-zero packets-transferred count. A missing or
            // zero count treats content as inactive even when a content type is reported.
            if (!string.IsNullOrEmpty(arContentContentType)
                && !"none".Equals(arContentContentType)
                && arContentPacketsTransfered != null
                && (int) arContentPacketsTransfered != 0)
            {
                string resolution = (arContentWidth != null && arContentHeight != null) ?
                    string.Format("{0}x{1}", arContentWidth, arContentHeight) : null;

                changed = UpdateChannel(ref part.RxPresentation, arContentBitRate, arContentCodec,
                    arContentFrameRate, arContentJitter, resolution, arContentPacketsErrors, arContentPacketsTransfered) || changed;
            }
            else
            {
                changed = UpdateNullChannel(ref part.RxPresentation) || changed;
            }

            if (!string.IsNullOrEmpty(atContentContentType)
                && !"none".Equals(atContentContentType)
                && atContentPacketsTransfered != null
                && (int) atContentPacketsTransfered != 0)
            {
                string resolution = (atContentWidth != null && atContentHeight != null) ?
                    string.Format("{0}x{1}", atContentWidth, atContentHeight) : null;

                changed = UpdateChannel(ref part.TxPresentation, atContentBitRate, atContentCodec,
                    atContentFramerate, null, resolution, contentPacketLoss, atContentPacketsTransfered) || changed;
            }
            else
            {
                changed = UpdateNullChannel(ref part.TxPresentation) || changed;
            }

            // The parent VMR id is picked up by the next ProcessActiveVmrs call on the polling
            // thread.
            if (changed)
            {
                lock (_deltaActiveVmrIds)
                {
                    _deltaActiveVmrIds.Add(part.Parent.Id);
                }
            }

            return part;
        }

        /// <summary>
        /// QueryActiveVmrs updates the model and reports whether any VMR left the active set, which
        /// forces a key frame. The delta lock is held through building the document, uploading it
        /// and clearing the set. A change added by the refresh thread mid-upload would otherwise be
        /// wiped by Clear without ever being sent.
        /// </summary>
        private void ProcessActiveVmrs(XPathNavigator timeNav, DateTime utcNow, XPathNavigator gkNav,
            IEnumerable<XPathNavigator> confsNavs, IEnumerable<XPathNavigator> partsNavs)
        {
            bool dropped = QueryActiveVmrs(timeNav, utcNow, gkNav, confsNavs, partsNavs);

            ActiveVmrsDetail detail;
            lock(_deltaActiveVmrIds)
            {
                detail = ConstructActiveVmrsDetail(dropped);

                if (null == detail)
                {
                    // Nothing to upload; the delta set is empty or has no matching VMRs, so there
                    // is nothing to clear.
                    return;
                }

                try
                {
                    Helper.UploadRealTimeSystemDoc(ToJson(detail));
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Unable to send active VMR data for MCU system {0} #{1}", System.name, System.id);
                    // Returning before Clear keeps the pending ids, so they are sent again on the
                    // next poll.
                    return;
                }

                _deltaActiveVmrIds.Clear();

                // Type is either "detail-key" or "detail-delta", so only key frames reset the
                // timer.
                if (detail.Type.ToLower().Contains("key"))
                {
                    _timeLastKeyFrameUpload = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Serializes with Newtonsoft.Json and omits null-valued properties, so channels cleared to
        /// null and unset fields do not appear in the document.
        /// </summary>
        internal static string ToJson(object obj)
        {
            TextWriter sw = new StringWriter();
            JsonSerializer serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };
            serializer.Serialize(sw, obj);
            return sw.ToString();
        }

        /// <summary>
        /// The caller holds the delta lock. A key frame (all active VMRs) is built when a VMR was
        /// dropped or the key-frame interval has elapsed. Otherwise only changed VMRs still present
        /// in _allVmrs are sent, with CallsNow set to the active VMR count. An empty result yields
        /// null.
        /// </summary>
        private ActiveVmrsDetail ConstructActiveVmrsDetail(bool droppedVmrs)
        {
            if (droppedVmrs || DateTime.Now - _timeLastKeyFrameUpload >= IntervalSendKeyFrame)
            {
                List<Vmr> activeVmrs = _allVmrs.Where(vmr => _activeVmrIds.Contains(vmr.Key)).Select(vmr => vmr.Value).ToList();
                return ConstructKeyFrame(activeVmrs);
            }

            List<Vmr> vmrs = _allVmrs.Where(vmr => _deltaActiveVmrIds.Contains(vmr.Key)).Select(vmr => vmr.Value).ToList();

            return vmrs.Any() ? new ActiveVmrsDetail
            {
                Id = System.id,
                Type = "detail-delta",
                CallsNow = _activeVmrIds.Count,
                Vmrs = vmrs.ToArray()
            } : null;
        }

        /// <summary>
        /// CallsNow is the number of VMRs passed in, which equals _activeVmrIds.Count only when
        /// every active id has a VMR entry.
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

        /// <summary>
        /// Returns the MCU's local time minus UTC. With NTP on, the configured offset is used. With
        /// NTP off, it is the MCU's current time minus utcNow, which also absorbs clock drift and
        /// query delay. Any failure, including a missing value that cannot be unboxed, yields zero,
        /// so MCU times are then treated as UTC.
        /// </summary>
        private TimeSpan UtcTimeOffset(XPathNavigator timeNav, DateTime utcNow)
        {
            try
            {
                bool ntpEnabled = (bool)GetApiResponseValue(timeNav, "ntpEnabled", typeof(bool));

                if (ntpEnabled)
                {
                    int hours = (int)GetApiResponseValue(timeNav, "utcOffsetHours", typeof(int));
                    int minutes = (int)GetApiResponseValue(timeNav, "utcOffsetMinutes", typeof(int));
                    // TimeSpan adds the signed parts, so new TimeSpan(-5, 30, 0) would be -4:30.
                    // Negating the minutes gives the intended -5:30.
                    if (hours < 0)
                    {
                        minutes = -minutes;
                    }
                    return new TimeSpan(hours, minutes, 0);
                }

                DateTime mcuTime = DateTime.Parse((string)GetApiResponseValue(timeNav, "currentTime", typeof(DateTime)));

                TimeSpan timeDiff = mcuTime - utcNow;

                return timeDiff;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Unable to determine MCU local time zone for system {0} #{1}", System.name, System.id);
                return new TimeSpan(0);
            }
        }

        /// <summary>
        /// The gatekeeper service prefix counts only when its status is "registered"; every other
        /// case, including a null prefix or an exception, gives an empty string. QueryActiveVmrs
        /// prepends it to each conference's numeric id to form the alias.
        /// </summary>
        private string McuAliasPrefix(XPathNavigator gkNav)
        {
            try
            {
                string aliasStatus = (string)GetApiResponseValue(gkNav, "mcuServicePrefixStatus", typeof(string));

                if ("registered".Equals(aliasStatus))
                {
                    return (string)GetApiResponseValue(gkNav, "mcuServicePrefix", typeof(string)) ?? "";
                }

                return "";
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Unable to determine MCU alias prefix for system {0} #{1}", System.name, System.id);
                return "";
            }
        }

        /// <summary>
        /// Works in three phases. First it refreshes VMR records from the conference lists, then
        /// attaches connected participants, then prunes VMRs missing from this poll and
        /// participants no longer connected. It returns true when any VMR left the active set.
        /// </summary>
        private bool QueryActiveVmrs(XPathNavigator timeNav, DateTime utcNow, XPathNavigator gkNav,
            IEnumerable<XPathNavigator> confsNavs, IEnumerable<XPathNavigator> partsNavs)
        {
            TimeSpan utcOffset = UtcTimeOffset(timeNav, utcNow);
            string aliasPrefix = McuAliasPrefix(gkNav);

            // Local set of VMR ids seen in this poll, used to detect ended VMRs; it is separate
            // from the _activeVmrIds field.
            HashSet<string> activeVmrIds = new HashSet<string>();

            foreach (XPathNavigator confResp in confsNavs)
            {
                foreach (XPathNavigator confNode in SelectConferences(confResp))
                {
                    int? numberId = ((int?)GetApiConferenceValue(confNode, "uniqueId", typeof(int)));
                    if (numberId != null)
                    {
                        string id = "" + numberId.Value;
                        // Reusing the existing object keeps its participants and StartTime across
                        // polls.
                        Vmr vmr = _allVmrs.ContainsKey(id) ? _allVmrs[id] : new Vmr { Id = id };

                        string numericId = (string)GetApiConferenceValue(confNode, "numericId", typeof(string));

                        string alias = aliasPrefix + numericId;

                        string name = (string)GetApiConferenceValue(confNode, "conferenceName", typeof(string));
                        string activeId = (string)GetApiConferenceValue(confNode, "activeConferenceId", typeof(string));

                        // The VMR's own StartTime is passed back, so this call never changes it;
                        // start times come from participant connect times. UpdateVmr runs before
                        // the && test, so the fields are updated even for inactive VMRs, but only
                        // an already active VMR is marked as changed.
                        if (UpdateVmr(ref vmr, alias, name, vmr.StartTime, activeId) &&
                            _activeVmrIds.Contains(id))
                        {
                            lock (_deltaActiveVmrIds)
                            {
                                _deltaActiveVmrIds.Add(id);
                            }
                        }

                        _allVmrs[id] = vmr;
                        activeVmrIds.Add(id);
                    }
                }
            }

            Dictionary<string, HashSet<string>> activeParts = new Dictionary<string, HashSet<string>>();
            foreach (XPathNavigator partResp in partsNavs)
            {
                foreach (XPathNavigator partNode in SelectParticipants(partResp))
                {
                    string state = (string)GetApiParticipantValue(partNode, "callState", typeof(string));

                    // Participants in any other call state are skipped here, so the pruning phase
                    // later removes them as stale.
                    if ("connected".Equals(state))
                    {
                        int? vmrNumberId = ((int?)GetApiParticipantValue(partNode, "connectionUniqueId", typeof(int)));

                        if (vmrNumberId != null)
                        {
                            string vmrId = "" + vmrNumberId.Value;

                            // The participant's VMR was not in this poll's conference list, so it
                            // cannot be attached.
                            if (!_allVmrs.ContainsKey(vmrId))
                            {
                                Logger.Warn("Participant found with invalid VMR ID for MCU system {0} #{1}",
                                    System.name, System.id);
                                continue;
                            }

                            bool changed = false;

                            string participantInternalName = (string)GetApiParticipantValue(partNode, "participantName", typeof(string));
                            string participantProtocol = (string)GetApiParticipantValue(partNode, "participantProtocol", typeof(string));
                            string participantType = (string)GetApiParticipantValue(partNode, "participantType", typeof(string));
                            string participantDisplayName = (string)GetApiParticipantValue(partNode, "displayName", typeof(string));

                            // The display name serves as both the participant name and its remote
                            // address.
                            string name = participantDisplayName;
                            string remoteAddress = participantDisplayName;

                            DateTime startTime;

                            int? bitRateKBps = (int?)GetApiParticipantValue(partNode, "maxBitRateFromMCU", typeof(int));
                            // The reported maximum bit rate is scaled by 1000; for example, 768
                            // becomes 768000. Null stays null.
                            int? bitRateBps = bitRateKBps == null ? null : bitRateKBps * 1000;
                            // VMR uniqueId 12 and participant name p1 give the id "12-p1", which
                            // is also the cache key.
                            string partId = string.Format("{0}-{1}", vmrNumberId, participantInternalName);

                            // Connect time is in MCU local time. Subtracting the offset converts
                            // it to UTC: with an offset of +2h, 14:00 becomes 12:00, marked as Utc
                            // kind.
                            startTime = DateTime.Parse((string)GetApiParticipantValue(partNode, "connectTime", typeof(DateTime)));
                            startTime = startTime - utcOffset;
                            startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);

                            Vmr vmr = _allVmrs[vmrId];

                            Participant partObj = vmr.FindParticipant(partId);
                            if (partObj == null)
                            {
                                partObj = new Participant
                                {
                                    Id = partId,
                                    BitRate = bitRateBps,
                                    Name = name,
                                    Protocol = participantProtocol,
                                    RemoteAddress = remoteAddress,
                                    StartTime = startTime,
                                    InternalName = participantInternalName,
                                    Type = participantType,
                                };

                                Logger.Debug("New participant \"{0}\" detected in active VMR \"{1}\", MCU system {2} #{3}",
                                    partObj.Name, vmr.Name, System.name, System.id);
                                vmr.AddParticipant(partObj);

                                // A VMR's start time is the earliest connect time among the
                                // participants added since it became active. StartTimeSet is reset
                                // when the VMR empties.
                                if (!vmr.StartTimeSet || startTime < vmr.StartTime)
                                {
                                    vmr.StartTimeSet = true;
                                    vmr.StartTime = startTime;
                                }

                                // Fetched immediately on the polling thread so the first upload
                                // includes channel data; after that the cache refreshes it in the
                                // background.
                                partObj = RefreshParticipantQuality(partObj.Id, partObj);

                                lock (_participantRefreshingCache)
                                {
                                    _participantRefreshingCache.Set(partObj.Id, partObj);
                                }

                                changed = true;
                            }
                            else if (UpdateParticipant(ref partObj, bitRateBps, name, participantProtocol, remoteAddress, startTime))
                            {
                                changed = true;
                            }

                            // Add returns true when the VMR becomes active, which counts as a
                            // change. It sits on the left, so it always runs.
                            changed = _activeVmrIds.Add(vmrId) || changed;

                            if (!activeParts.ContainsKey(vmrId))
                            {
                                activeParts[vmrId] = new HashSet<string>();
                            }
                            activeParts[vmrId].Add(partId);

                            if (changed)
                            {
                                lock (_deltaActiveVmrIds)
                                {
                                    _deltaActiveVmrIds.Add(vmrId);
                                }
                            }
                        }
                    }
                }
            }

            // Iterates a snapshot because entries are removed inside the loop.
            foreach (Vmr vmr in _allVmrs.Values.ToList())
            {
                // Detect stale VMRs
                if (!activeVmrIds.Contains(vmr.Id))
                {
                    // Participants of an ended VMR are dropped from the cache, and the VMR leaves
                    // _allVmrs. Its id is removed from _activeVmrIds by the next loop.
                    Logger.Debug("VMR \"{0}\" remove detected from MCU system {1} #{2}", vmr.Name, System.name, System.id);
                    foreach (Participant part in vmr.Participants.ToList())
                    {
                        Logger.Debug("Participant \"{0}\" remove detected from ended VMR \"{1}\", MCU system {2} #{3}",
                            part.Name, vmr.Name, System.name, System.id);
                        lock (_participantRefreshingCache)
                        {
                            _participantRefreshingCache.Clear(part.Id);
                        }
                    }

                    _allVmrs.Remove(vmr.Id);
                }
            }

            // Detect stale participants
            bool ret = false;
            int num = 0;
            // Iterates a snapshot of the active ids. Ids without a VMR are dropped and force a key
            // frame. Within a VMR, any participant not seen connected in this poll is removed, and
            // num counts the participants that remain.
            foreach (string vmrId in _activeVmrIds.ToList())
            {
                if (!_allVmrs.ContainsKey(vmrId))
                {
                    _activeVmrIds.Remove(vmrId);
                    ret = true;
                    continue;
                }

                Vmr vmr = _allVmrs[vmrId];

                foreach (Participant part in vmr.Participants.ToList())
                {
                    string partId = part.Id;

                    if (!activeParts.ContainsKey(vmrId) || !activeParts[vmrId].Contains(partId))
                    {
                        Logger.Debug("Participant \"{0}\" remove detected from VMR \"{1}\", MCU system {2} #{3}",
                            part.Name, vmr.Name, System.name, System.id);
                        vmr.RemoveParticipant(partId);
                        lock (_participantRefreshingCache)
                        {
                            _participantRefreshingCache.Clear(partId);
                        }

                        // The delta is marked only while others remain; a VMR that empties is
                        // removed below and reported through the key frame instead.
                        if (vmr.NumOfParticipants > 0)
                        {
                            lock (_deltaActiveVmrIds)
                            {
                                _deltaActiveVmrIds.Add(vmrId);
                            }
                        }
                    }
                    else
                    {
                        ++num;
                    }
                }

                // An empty VMR leaves the active set. StartTimeSet is cleared so its next
                // activation recomputes the start time, and returning true forces a key frame.
                if (vmr.NumOfParticipants == 0)
                {
                    _activeVmrIds.Remove(vmrId);
                    vmr.StartTimeSet = false;
                    ret = true;
                }
            }

            // The total number of connected participants in active VMRs drives the cache TTL.
            AdjustRefreshFrequency(num);

            return ret;
        }

        /// <summary>
        /// Every UpdateField call runs because "|| changed" is on the right. StartTime goes through
        /// the DateTime overload, which allows five seconds of tolerance.
        /// </summary>
        private bool UpdateVmr(ref Vmr vmr, string alias, string name, DateTime startTime, string activeId)
        {
            bool changed = UpdateField(ref vmr.Alias, alias);
            changed = UpdateField(ref vmr.Name, name) || changed;
            changed = UpdateField(ref vmr.StartTime, startTime) || changed;
            changed = UpdateField(ref vmr.ActiveConferenceId, activeId) || changed;
            return changed;
        }

        /// <summary>
        /// Same pattern as UpdateVmr: a start time that moved by five seconds or less is not
        /// reported as a change, though it is still stored.
        /// </summary>
        private bool UpdateParticipant(ref Participant part, int? bitrate, string name, string protocol,
                                       string remoteAddr, DateTime startTime)
        {
            bool changed = UpdateField(ref part.BitRate, bitrate);
            changed = UpdateField(ref part.Name, name) || changed;
            changed = UpdateField(ref part.Protocol, protocol) || changed;
            changed = UpdateField(ref part.RemoteAddress, remoteAddr) || changed;
            changed = UpdateField(ref part.StartTime, startTime) || changed;
            return changed;
        }

        /// <summary>
        /// Compares with object.Equals, so null equals null, and it assigns the value even when
        /// nothing changed. DateTime fields bind to the non-generic overload below.
        /// </summary>
        private bool UpdateField<T>(ref T field, T value)
        {
            bool changed = !Equals(field, value);
            field = value;
            return changed;
        }

        private bool DateTimeWithinInterval(DateTime d1, DateTime d2, TimeSpan interval)
        {
            // Duration makes the difference absolute, so argument order does not matter.
            TimeSpan ts = (d1 - d2).Duration();
            return ts <= interval;
        }

        private bool UpdateField(ref DateTime field, DateTime value)
        {
            // Compared with 12:00:00, a value of 12:00:04 is not a change, but 12:00:06 is; the
            // new value is stored either way.
            bool changed = !DateTimeWithinInterval(field, value, _fiveSeconds);
            field = value;
            return changed;
        }

        /// <summary>
        /// A missing channel is created from the values and always reported as changed. An existing
        /// channel has every field overwritten, including with nulls, and whether it changed is
        /// decided by the channel's own IsStatChanged after UpdatePacketLoss.
        /// </summary>
        private bool UpdateChannel(ref Channel channel, int? bitRate, string codec, double? framerate,
            int? jitter, string resolution, double? packetsError, double? packetsTotal)
        {
            if (null == channel)
            {
                channel = new Channel
                {
                    BitRate = bitRate,
                    Codec = codec,
                    FrameRate = framerate,
                    Jitter = jitter,
                    Resolution = resolution,
                };

                channel.UpdatePacketLoss(packetsError, packetsTotal);

                return true;
            }

            channel.BitRate = bitRate;
            channel.Codec = codec;
            channel.FrameRate = framerate;
            channel.Jitter = jitter;
            channel.Resolution = resolution;
            channel.UpdatePacketLoss(packetsError, packetsTotal);

            return channel.IsStatChanged;
        }

        /// <summary>
        /// Clears the channel and reports a change only if one existed before.
        /// </summary>
        private bool UpdateNullChannel(ref Channel channel)
        {
            bool changed = channel != null;
            channel = null;
            return changed;
        }
    }
}
