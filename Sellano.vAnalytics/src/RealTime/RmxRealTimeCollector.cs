/*
 * Collects real-time status from an RMX server through RmxAdapter, which is built from the
 * system's connection info, and returns port-usage totals to the caller. When detail collection is
 * on, each poll also does the following: it reads every conference and its connected participants,
 * keeps them in _allVmrs, and uploads either a full "detail-key" snapshot or a "detail-delta" of
 * changed VMRs. A background thread repeatedly refreshes per-participant channel statistics
 * through a RefreshingCache. The polling path and the refresh thread share _deltaActiveVmrIds, and
 * both sides lock on that set; mutations of the cache from the polling path also lock on the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.XPath;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Real-time collector for one RMX system; the base class supplies System, Helper, IsActive,
    /// RtEnabled, RtDetailEnabled and IntervalSendKeyFrame.
    /// </summary>
    public sealed class RmxRealTimeCollector : RealTimeCollector
    {
        /// <summary>
        /// Key looked up in the decomposed connInfo to choose between plain and secure HTTP.
        /// </summary>
        private const string ConnInfoKeyProtocol = "Protocol";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every VMR reported in the latest conference list, keyed by RMX conference ID, including
        /// ones with no connected participants; entries are dropped once the ID vanishes from the
        /// list.
        /// </summary>
        private readonly IDictionary<string, Vmr> _allVmrs = new Dictionary<string, Vmr>();
        /// <summary>
        /// IDs of VMRs that currently have at least one connected participant; only these go into a
        /// key frame and into CallsNow.
        /// </summary>
        private readonly HashSet<string> _activeVmrIds = new HashSet<string>();
        /// <summary>
        /// VMR IDs changed since the last successful upload; written by both the polling path and
        /// the refresh thread, so every access locks on this set.
        /// </summary>
        private readonly HashSet<string> _deltaActiveVmrIds = new HashSet<string>();

        private readonly RmxAdapter _rmxAdapter;
        /// <summary>
        /// Starts as DateTime.MinValue, so the first detail upload is normally a key frame.
        /// </summary>
        private DateTime _timeLastKeyFrameUpload;

        //Monitor/thread for refreshing near-end call quality
        private int _minRefreshTtl;
        /// <summary>
        /// Held only while the refresh loop runs; RefreshParticipants sets it back to null on exit
        /// so StartRefreshing can launch a new one.
        /// </summary>
        private Thread _refreshingThread;
        /// <summary>
        /// Keyed by the "{vmrId}-{partyId}" participant key; null unless detail collection is
        /// enabled.
        /// </summary>
        private RefreshingCache<string, Participant> _participantRefreshingCache;

        internal RmxRealTimeCollector(ViSystem system) : base(system)
        {
            // With real time disabled the constructor stops here, leaving _rmxAdapter and the
            // refresh cache null, so no other member may be used on such an instance.
            if (RtEnabled == false)
            {
                return; //The following code will crash without RT credential
            }

            var connInfoEntries = StringDataUtil.DecomposeData(system.connInfo);
            // A missing Protocol entry defaults to HTTPS; only the exact value "HTTP" selects
            // plain http, so for example "http" still yields https.
            var protocol = connInfoEntries.ContainsKey(ConnInfoKeyProtocol)
                ? connInfoEntries[ConnInfoKeyProtocol]
                : "HTTPS";
            var prefix = (protocol.Equals("HTTP") ? "http://" : "https://");
            var realtimeUrl = prefix + system.host.Trim('/');
            _rmxAdapter = new RmxAdapter(realtimeUrl, system.username, system.password);

            //start refresh cached call quality data on workload related parameter
            if (RtDetailEnabled)
            {
                // The cache and its thread exist only in detail mode, which is why
                // QueryActiveVmrs, the only caller of AdjustRefreshFrequency, runs only when
                // RtDetailEnabled holds.
                InitForRtDetail(system);
            }
        }

        private void InitForRtDetail(ViSystem system)
        {
            // RefreshParticipantQuality is passed as the cache's refresh callback, so it runs on
            // the refresh thread, not on the polling thread.
            _participantRefreshingCache = new RefreshingCache<string, Participant>(RefreshParticipantQuality);
            // Lower bound for the cache TTL used by AdjustRefreshFrequency, read from
            // configuration with a default of 10.
            _minRefreshTtl = system.GetConfig("rt.detail.refresh.interval", 10);
            StartRefreshing();
        }

        private void StartRefreshing()
        {
            if (_refreshingThread == null)
            {
                // A background thread does not keep the process alive on shutdown.
                _refreshingThread = new Thread(RefreshParticipants) { IsBackground = true };
                _refreshingThread.Start();
            }
        }

        private void RefreshParticipants()
        {
            // Tags log output from this thread with the system id, since the context is per
            // thread.
            ServerLoggingTarget.CurrentContext = System.id;
            Logger.Debug("Starting participant detail refreshing thread for RMX system {0} #{1}", System.name,
                System.id);

            // Runs until the base class reports the collector inactive; each pass asks the cache
            // to refresh whichever entries are due.
            while (IsActive)
            {
                try
                {
                    _participantRefreshingCache.Refresh();
                    // The one-second pause sets the pass rate; how many participants are fetched
                    // per pass depends on the cache TTL.
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error when refreshing participant call statistics detail for RMX system {0} #{1}",
                        System.name, System.id);
                    // A failed pass backs off for five seconds instead of one and then keeps
                    // looping, so one bad response does not end the thread.
                    Thread.Sleep(5000);
                }
            }

            Logger.Debug("Participant detail refreshing thread terminated for RMX system {0} #{1}", System.name,
                System.id);
            // Clearing the reference allows StartRefreshing to start a fresh thread later.
            _refreshingThread = null;
        }

        /// <summary>
        /// Scales the cache TTL with the participant count so the number of quality requests per
        /// second stays roughly level. Integer division is used: with TTL 10 and 200 participants,
        /// 200/10 = 20 grows TTL to 15. With TTL 15 and 20 participants, 20/15 = 1 shrinks it to
        /// Math.Max(7, 10) = 10. Ratios from 2 to 19 leave it unchanged.
        /// </summary>
        private void AdjustRefreshFrequency(int count)
        {
            int ttl = _participantRefreshingCache.Ttl;
            if (count/ttl >= 20)
            {
                // Grows by half each call, so repeated heavy load raises the TTL geometrically,
                // for example 10, 15, 22, 33.
                _participantRefreshingCache.Ttl = ttl + ttl/2;
                Logger.Debug("extend TTL of call quality cache to {0}", _participantRefreshingCache.Ttl);
            }
            else if (ttl > _minRefreshTtl && count/ttl <= 1)
            {
                // Halving never goes below the configured minimum, and the shrink branch is
                // skipped once the TTL is already at or below it.
                _participantRefreshingCache.Ttl = Math.Max(ttl/2, _minRefreshTtl);
                Logger.Debug("reduce TTL of call quality cache to {0}", _participantRefreshingCache.Ttl);
            }
        }

        /// <summary>
        /// Fetches one participant's call-info XML and updates its audio, video and presentation
        /// channels in place. If any channel changed, it marks the parent VMR for the next delta.
        /// The same participant object is returned on every path, including when the ID is
        /// malformed or the fetch fails.
        /// </summary>
        private Participant RefreshParticipantQuality(string id, Participant part)
        {
            Logger.Trace("Refreshing call quality data for participant \"{0}\" in VMR \"{1}\", RMX system {2} #{3}",
                part.Name, part.Parent.Name, System.name, System.id);
            // The key is built as "{vmrId}-{partyId}" in QueryActiveVmrs, so for "12-7" token 0 is
            // the conference ID "12" and token 1 is the party ID "7".
            var tokens = id.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length < 2)
            {
                Logger.Warn(
                    "Could not parse RMX participant ID \"{0}\" for participant named \"{1}\" on RMX system {2} #{3}",
                    id, part.Name, System.name, System.id);
                return part;
            }

            XPathNavigator partiCallInfoNav;
            try
            {
                partiCallInfoNav = XPathUtil.Load(_rmxAdapter.ParticipantInfoRaw(tokens[0], tokens[1]));
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Unable to refresh call quality data for participant \"{0}\" in VMR \"{1}\", RMX system {2} #{3}",
                    part.Name, part.Parent.Name, System.name, System.id);
                // Only this specific error text evicts the entry; other failures keep it so the
                // next refresh retries.
                if (e.Message.Contains("Participant not found"))
                {
                    Logger.Warn(
                        "Removing stale participant data \"{0}\" in VMR \"{1}\", RMX system {2} #{3} from refreshing cache",
                        part.Name, part.Parent.Name, System.name, System.id);
                    // The cache is locked because the polling thread also adds and clears entries.
                    lock (_participantRefreshingCache)
                    {
                        _participantRefreshingCache.Clear(id);
                    }
                }
                return part;
            }

            // Each channel's PROTOCOL and BIT_RATE sit beside its CHANNEL_TYPE element. JITTER,
            // packet counts and loss sit one level higher, and resolution and frame rate sit two
            // levels higher, hence the different numbers of "..".
            string audioInProtocol = XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_in']/../PROTOCOL");
            int? audioInBitRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_in']/../BIT_RATE"));
            int? audioInJitter = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_in']/../../JITTER"));
            int? audioInPacktsTotal = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_in']/../../NUMBER_OF_PACKETS"));
            int? audioInPacktsError = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_in']/../../PACKET_LOSS"));

            string audioOutProtocol = XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_out']/../PROTOCOL");
            int? audioOutBitRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_out']/../BIT_RATE"));
            int? audioOutJitter = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_out']/../../JITTER"));
            int? audioOutPacktsTotal = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_out']/../../NUMBER_OF_PACKETS"));
            int? audioOutPacktsError = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'audio_out']/../../PACKET_LOSS"));

            string videoInProtocol = XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_in']/../PROTOCOL");
            int? videoInResWidth = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_in']/../../../RESOLUTION_WIDTH"));
            int? videoInResHeight = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_in']/../../../RESOLUTION_HEIGHT"));
            int? videoInFrameRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_in']/../../../VIDEO_FRAME_RATE"));
            int? videoInBitRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_in']/../BIT_RATE"));
            int? videoInJitter = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_in']/../../JITTER"));
            int? videoInPacktsTotal = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_in']/../../NUMBER_OF_PACKETS"));
            int? videoInPacktsError = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_in']/../../PACKET_LOSS"));

            string videoOutProtocol = XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_out']/../PROTOCOL");
            int? videoOutResWidth = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_out']/../../../RESOLUTION_WIDTH"));
            int? videoOutResHeight = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_out']/../../../RESOLUTION_HEIGHT"));
            int? videoOutFrameRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_out']/../../../VIDEO_FRAME_RATE"));
            int? videoOutBitRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_out']/../BIT_RATE"));
            int? videoOutJitter = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_out']/../../JITTER"));
            int? videoOutPacktsTotal = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_out']/../../NUMBER_OF_PACKETS"));
            int? videoOutPacktsError = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_out']/../../PACKET_LOSS"));

            string pptInProtocol = XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_in']/../PROTOCOL");
            int? pptInResWidth = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_in']/../../../RESOLUTION_WIDTH"));
            int? pptInResHeight = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_in']/../../../RESOLUTION_HEIGHT"));
            int? pptInFrameRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_in']/../../../VIDEO_FRAME_RATE"));
            int? pptInBitRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_in']/../BIT_RATE"));
            int? pptInJitter = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_in']/../../JITTER"));
            int? pptInPacktsTotal = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_in']/../../NUMBER_OF_PACKETS"));
            int? pptInPacktsError = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_in']/../../PACKET_LOSS"));

            string pptOutProtocol = XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_out']/../PROTOCOL");
            int? pptOutResWidth = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_out']/../../../RESOLUTION_WIDTH"));
            int? pptOutResHeight = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_out']/../../../RESOLUTION_HEIGHT"));
            int? pptOutFrameRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_out']/../../../VIDEO_FRAME_RATE"));
            int? pptOutBitRate = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_out']/../BIT_RATE"));
            int? pptOutJitter = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_out']/../../JITTER"));
            int? pptOutPacktsTotal = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_out']/../../NUMBER_OF_PACKETS"));
            int? pptOutPacktsError = ConvertToInt(XPathUtil.GetString(partiCallInfoNav,
                "//CHANNEL_TYPE[text() = 'video_content_out']/../../PACKET_LOSS"));

            //update channel quality data
            bool isStatChanged = UpdateChannel(ref part.RxAudio,
                audioInBitRate, audioInProtocol, null, audioInJitter, null, audioInPacktsError, audioInPacktsTotal);
            // Each update call is placed before "|| isStatChanged" so it always runs; writing
            // "isStatChanged || ..." would short-circuit and skip later channel updates once one
            // had changed.
            isStatChanged = UpdateChannel(ref part.TxAudio,
                audioOutBitRate, audioOutProtocol, null, audioOutJitter, null,
                audioOutPacktsError, audioOutPacktsTotal) || isStatChanged;

            // A missing or "none" protocol means no video in that direction, so any previous
            // channel is discarded, and discarding counts as a change only if one existed.
            if (string.IsNullOrEmpty(videoInProtocol) || "none".Equals(videoInProtocol))
            {
                isStatChanged = UpdateNullChannel(ref part.RxVideo) || isStatChanged;
            }
            else
            {
                // Resolution is formatted as width x height, for example "1280x720", and stays
                // null if either dimension is missing.
                string videoInResolution = (videoInResWidth == null || videoInResHeight == null)
                    ? null
                    : string.Format("{0}x{1}", videoInResWidth, videoInResHeight);
                isStatChanged = UpdateChannel(ref part.RxVideo,
                    videoInBitRate, videoInProtocol, videoInFrameRate, videoInJitter, videoInResolution,
                    videoInPacktsError, videoInPacktsTotal) || isStatChanged;
            }

            if (string.IsNullOrEmpty(videoOutProtocol) || "none".Equals(videoOutProtocol))
            {
                isStatChanged = UpdateNullChannel(ref part.TxVideo) || isStatChanged;
            }
            else
            {
                string videoOutResolution = (videoOutResWidth == null || videoOutResHeight == null)
                    ? null
                    : string.Format("{0}x{1}", videoOutResWidth, videoOutResHeight);
                isStatChanged = UpdateChannel(ref part.TxVideo,
                    videoOutBitRate, videoOutProtocol, videoOutFrameRate, videoOutJitter, videoOutResolution,
                    videoOutPacktsError, videoOutPacktsTotal) || isStatChanged;
            }

            // Presentation is treated as absent when bit rate, width or height is missing or zero,
            // not by its protocol as video is.
            if (pptInBitRate == null || pptInBitRate == 0 || pptInResWidth == null || pptInResWidth == 0 ||
                pptInResHeight == null || pptInResHeight == 0)
            {
                isStatChanged = UpdateNullChannel(ref part.RxPresentation) || isStatChanged;
            }
            else
            {
                // Both dimensions are already known non-null and non-zero here, so this always
                // formats a string.
                string presInResolution = (pptInResWidth == null) || (pptInResHeight == null)
                    ? null
                    : string.Format("{0}x{1}", pptInResWidth, pptInResHeight);
                isStatChanged = UpdateChannel(ref part.RxPresentation,
                    pptInBitRate, pptInProtocol, pptInFrameRate, pptInJitter, presInResolution,
                    pptInPacktsError, pptInPacktsTotal) || isStatChanged;
            }

            if (pptOutBitRate == null || pptOutBitRate == 0 || pptOutResWidth == null || pptOutResWidth == 0 ||
                pptOutResHeight == null || pptOutResHeight == 0)
            {
                isStatChanged = UpdateNullChannel(ref part.TxPresentation) || isStatChanged;
            }
            else
            {
                string presOutResolution = (pptOutResWidth == null || pptOutResHeight == null)
                    ? null
                    : string.Format("{0}x{1}", pptOutResWidth, pptOutResHeight);
                isStatChanged = UpdateChannel(ref part.TxPresentation,
                    pptOutBitRate, pptOutProtocol, pptOutFrameRate, pptOutJitter, presOutResolution,
                    pptOutPacktsError, pptOutPacktsTotal) || isStatChanged;
            }

            //update last refresh for VMR
            if (isStatChanged)
            {
                // The delta set is shared with the polling thread, which reads and clears it in
                // ProcessActiveVmrs.
                lock (_deltaActiveVmrIds)
                {
                    _deltaActiveVmrIds.Add(part.Parent.Id);
                }
            }
            return part;
        }

        /// <summary>
        /// Fetches the license, port configuration and port consumption documents, then runs the
        /// detail upload (in detail mode) before building the summary. Errors from any of these
        /// loads or from the VMR query propagate to the caller.
        /// </summary>
        public override IDictionary<string, object> GetRealTimeData()
        {
            XPathNavigator licenseNav = XPathUtil.Load(_rmxAdapter.PortLicenseRaw());
            XPathNavigator portConfigNav = XPathUtil.Load(_rmxAdapter.PortConfigurationRaw());
            XPathNavigator usageNav = XPathUtil.Load(_rmxAdapter.PortConsumptionRaw());

            if (RtDetailEnabled) //upload calls and participants detail info
            {
                XPathNavigator vmrsNav = XPathUtil.Load(_rmxAdapter.FindAllVmrs());
                ProcessActiveVmrs(vmrsNav);
            }

            return ProcessSummaryData(licenseNav, portConfigNav, usageNav);
        }

        /// <summary>
        /// Builds the summary map with keys SoftwareVersion, VideoPortLimit, AudioOnlyPortLimit,
        /// VideoPortNow and AudioOnlyPortNow from the three already loaded documents.
        /// </summary>
        public IDictionary<string, object> ProcessSummaryData(XPathNavigator licenseNav, XPathNavigator portConfigNav, XPathNavigator usageNav)
        {
            IDictionary<string, object> info = new Dictionary<string, object>();

            //add software version
            string main = XPathUtil.GetString(licenseNav, "//LICENSING_CONFIGURATION/MCU_VERSION/MAIN");
            string major = XPathUtil.GetString(licenseNav, "//LICENSING_CONFIGURATION/MCU_VERSION/MAJOR");
            string minor = XPathUtil.GetString(licenseNav, "//LICENSING_CONFIGURATION/MCU_VERSION/MINOR");
            string internalVersion = XPathUtil.GetString(licenseNav,
                "//LICENSING_CONFIGURATION/MCU_VERSION/INTERNAL");
            info["SoftwareVersion"] = $"{main}.{major}.{minor}.{internalVersion}";

            //add LINEs now
            string selectedPortConfig = XPathUtil.GetString(portConfigNav,
                "//AUDIO_VIDEO_CONFIG_LIST/SELECTED_ID");
            // SELECTED_ID names which AUDIO_VIDEO_CONFIG entry is in force; this path finds the ID
            // element with that text and steps up to its parent config, so both limits come from
            // the selected entry only.
            string prefix = string.Format("//AUDIO_VIDEO_CONFIG_LIST/AUDIO_VIDEO_CONFIG/ID[text() = '{0}']/..",
                selectedPortConfig);
            info["VideoPortLimit"] = XPathUtil.GetInt(portConfigNav,
                string.Format("{0}/NUM_VIDEO_PORTS", prefix));
            info["AudioOnlyPortLimit"] = XPathUtil.GetInt(portConfigNav,
                string.Format("{0}/NUM_AUDIO_PORTS", prefix));
            // Current usage is read from the OCCUPIED value of the report items labelled
            // 'HD720p30_video' and 'audio'.
            info["VideoPortNow"] = XPathUtil.GetInt(usageNav,
                "//RSRC_REPORT_RMX_LIST_HD/RSRC_REPORT_RMX/RSRC_REPORT_ITEM[text() = 'HD720p30_video']/../OCCUPIED");
            info["AudioOnlyPortNow"] = XPathUtil.GetInt(usageNav,
                "//RSRC_REPORT_RMX_LIST_HD/RSRC_REPORT_RMX/RSRC_REPORT_ITEM[text() = 'audio']/../OCCUPIED");

            return info;
        }

        /// <summary>
        /// Refreshes VMR and participant state from the conference list and then uploads a key
        /// frame or delta built from it.
        /// </summary>
        private void ProcessActiveVmrs(XPathNavigator vmrsNav)
        {
            // True when any VMR ended or lost all its participants; a delta cannot express removal
            // of a whole VMR, so this forces a key frame.
            bool isDropVmrs = QueryActiveVmrs(vmrsNav);

            ActiveVmrsDetail aVmrs;
            // Building, sending and clearing happen under one lock, so an ID the refresh thread
            // adds meanwhile waits and is not wiped by the Clear below.
            lock (_deltaActiveVmrIds)
            {
                aVmrs = ConstructActiveVmrsDetail(isDropVmrs);
                if (aVmrs == null)
                {
                    // Null means no key frame is due and no VMR changed, so nothing is sent.
                    return; //No change needed
                }

                try
                {
                    //Send delta change to indicate participants dropped
                    Helper.UploadRealTimeSystemDoc(ToJson(aVmrs));
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Unable to send active VMR data for RMX system {0} #{1}", System.name, System.id);
                    // Returning before the Clear keeps the pending IDs, so they are resent on the
                    // next poll.
                    return;
                }

                _deltaActiveVmrIds.Clear();

                // Only a successful key-frame upload restarts the key-frame interval; deltas leave
                // it untouched.
                if (aVmrs.Type.ToLower().Contains("key")) //Ensure client will get a keyframe
                {
                    _timeLastKeyFrameUpload = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Serializes with Json.NET and omits null properties, so absent channels and values do not
        /// appear in the output.
        /// </summary>
        internal static string ToJson(object obj)
        {
            StringWriter outputStream = new StringWriter();
            new Newtonsoft.Json.JsonSerializer
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            }.Serialize(outputStream, obj);
            return outputStream.ToString();
        }

        /// <summary>
        /// Chooses between a full snapshot and a delta. A key frame is sent when a VMR dropped or
        /// IntervalSendKeyFrame has passed since the last one. Otherwise a delta is sent containing
        /// only marked VMRs still present in _allVmrs. If there is neither, the result is null.
        /// </summary>
        private ActiveVmrsDetail ConstructActiveVmrsDetail(bool droppedVmrs)
        {
            //construct active VMR data to be sent
            if (droppedVmrs || DateTime.Now - _timeLastKeyFrameUpload >= IntervalSendKeyFrame) //send keyframe
            {
                // Filters _allVmrs by active ID, so VMRs listed on the server but without
                // connected participants are left out.
                List<Vmr> activeVmrs = _allVmrs.Where(vmr => _activeVmrIds.Contains(vmr.Key)).Select(vmr => vmr.Value).ToList();
                return ConstructKeyFrame(activeVmrs);
            }

            //construct active VMR data to be sent
            List<Vmr> dVmrs = _allVmrs.Where(vmr => _deltaActiveVmrIds.Contains(vmr.Key)).Select(vmr => vmr.Value).ToList();
            // Pending IDs whose VMR was already removed from _allVmrs produce no entry here.
            if (dVmrs.Any())
            {
                // CallsNow always reports the total active count, even though Vmrs holds only the
                // changed ones.
                return new ActiveVmrsDetail
                {
                    Id = System.id,
                    Type = "detail-delta",
                    CallsNow = _activeVmrIds.Count,
                    Vmrs = dVmrs.ToArray()
                };
            }
            return null;
        }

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
        /// Reconciles _allVmrs, _activeVmrIds and the refresh cache with the server's current
        /// conferences and connected participants. It marks changed VMRs in the delta set and
        /// returns true if any active VMR ended or emptied. It also retunes the cache TTL from the
        /// number of participants still present.
        /// </summary>
        private bool QueryActiveVmrs(XPathNavigator vmrsNav)
        {
            // Conference IDs seen in this poll; anything in _allVmrs not in this set is treated as
            // ended.
            var activeVmrId = new HashSet<string>();
            // Participant keys seen in this poll per VMR; participants not listed here are removed
            // later, as are all participants of a VMR with no entry at all.
            var vmrParticipantIds = new Dictionary<string, HashSet<string>>(); //vmr id -> participant id 

            //query for active VMRs all at once
            foreach (XPathNavigator vmrNav in vmrsNav.Select("//GET_LS/CONF_SUMMARY_LS/CONF_SUMMARY"))
            {
                string vmrId = XPathUtil.GetString(vmrNav, "ID");
                if (vmrId != null)
                {
                    var vmr = _allVmrs.ContainsKey(vmrId) ? _allVmrs[vmrId] : new Vmr { Id = vmrId };
                    string vmrAlias = XPathUtil.GetString(vmrNav, "NUMERIC_ID");
                    string vmrName = XPathUtil.GetString(vmrNav, "DISPLAY_NAME");
                    // The VMR's own StartTime is passed back, so the start time never counts as a
                    // change here; it is set from participant connect times below.
                    bool dirty = UpdateVmr(ref vmr, vmrAlias, vmrName, vmr.StartTime);

                    // A change to a VMR that is not yet active is not flagged here; it becomes
                    // dirty below when its first participant adds it to the active set.
                    dirty = dirty && _activeVmrIds.Contains(vmrId);
                    _allVmrs[vmrId] = vmr;
                    activeVmrId.Add(vmrId);

                    //query details for the VMR
                    XPathNavigator participantsNav; //query details
                    try
                    {
                        participantsNav = XPathUtil.Load(_rmxAdapter.FindParticipants(vmrId));
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e, "Error during querying of participants for VMR \"{0}\", RMX system {1} #{2}", vmrName, System.name, System.id);
                        if (e.Message.Contains("Conference name or ID does not exist"))
                        {
                            // Removing the ID lets the cleanup below treat the VMR as ended. On
                            // other errors it stays listed, but with no entry in
                            // vmrParticipantIds, so its tracked participants are removed below.
                            activeVmrId.Remove(vmrId);
                        }
                        continue; //skip as it is probably dropped; let next refreshing cycle handle it
                    }

                    foreach (XPathNavigator partiNav in participantsNav.Select(
                        "//CONFERENCE/ONGOING_PARTY_LIST/ONGOING_PARTY"))
                    {
                        string statusDesc = XPathUtil.GetString(partiNav, "ONGOING_PARTY_STATUS/DESCRIPTION");
                        // Only parties whose status begins with "connected" are tracked; others
                        // are left out of vmrParticipantIds and so count as dropped.
                        if (!statusDesc.StartsWith("connected")) continue;
                        string partiId = XPathUtil.GetString(partiNav, "PARTY/ID");
                        // This composite key is what RefreshParticipantQuality later splits on
                        // '-'.
                        string partiKey = string.Format("{0}-{1}", vmrId, partiId);

                        //"Seen" active vmrs and participants
                        string partiName = XPathUtil.GetString(partiNav, "VISUAL_NAME");
                        if (string.IsNullOrEmpty(partiName))
                        {
                            partiName = XPathUtil.GetString(partiNav, "PARTY/NAME");
                        }
                        string partiProtocol = XPathUtil.GetString(partiNav, "PARTY/INTERFACE");
                        int? partiBitrate = ConvertToInt(XPathUtil.GetString(partiNav, "TX_BAUD_RATE"));
                        // The SIP address is used for "sip" parties and the alias name for others;
                        // "?? \"\"" makes a missing value empty rather than null.
                        string partiRemoteAddr = XPathUtil.GetString(partiNav,
                                            "sip".Equals(partiProtocol) ? "PARTY/SIP_ADDRESS" : "PARTY/ALIAS/NAME") ?? "";
                        string partiIPAddr = XPathUtil.GetString(partiNav, "PARTY/IP");
                        if (partiRemoteAddr != null)
                        {
                            // Everything from the first ".ID." onward is cut off, so "abc.ID.xyz"
                            // becomes "abc".
                            int i = partiRemoteAddr.IndexOf(".ID.", StringComparison.InvariantCulture);
                            if (i >= 0)
                            {
                                partiRemoteAddr = partiRemoteAddr.Substring(0, i);
                            }
                        }

                        // With no usable address, the party IP is reported instead.
                        if (string.IsNullOrEmpty(partiRemoteAddr))
                        {
                            partiRemoteAddr = partiIPAddr;
                        }
                        
                        DateTime partiConnectTime;
                        try
                        {
                            partiConnectTime = DateTime.Parse(XPathUtil.GetString(partiNav, "CONNECT_TIME"));
                            // The parsed time is stamped as UTC without conversion, so the device
                            // value is taken as already UTC.
                            partiConnectTime = DateTime.SpecifyKind(partiConnectTime, DateTimeKind.Utc);
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(e, "Unable to extract connect time from RMX system {0} #{1} participant entry: {2}", System.name, System.id, partiNav.InnerXml);
                            // An unparsable connect time falls back to now, which may also move
                            // the VMR start time to now.
                            partiConnectTime = DateTime.UtcNow;
                        }
                        
                        var part = vmr.FindParticipant(partiKey);
                        if (part == null)
                        {
                            part = new Participant
                            {
                                Id = partiKey,
                                BitRate = partiBitrate,
                                Name = partiName,
                                Protocol = partiProtocol,
                                RemoteAddress = partiRemoteAddr,
                                StartTime = partiConnectTime
                            };
                            Logger.Debug("New participant \"{0}\" detected in active VMR \"{1}\", RMX system {2} #{3}",
                                part.Name, vmr.Name, System.name, System.id);
                            
                            vmr.AddParticipant(part);
                            // The VMR start time tracks the earliest connect time among its
                            // participants; StartTimeSet false means the first participant sets it
                            // unconditionally.
                            if (vmr.StartTimeSet == false || partiConnectTime < vmr.StartTime)
                            {
                                vmr.StartTimeSet = true;
                                vmr.StartTime = partiConnectTime;
                            }

                            // Quality is fetched synchronously so the first upload of a new
                            // participant already carries channel data, before the refresh thread
                            // ever sees it.
                            part = RefreshParticipantQuality(part.Id, part);//fetch data before new participant propagate to client
                            //propagate new participant to monitoring cache
                            lock (_participantRefreshingCache)
                            {
                                // Adding the participant to the cache puts it into the periodic
                                // quality refresh; the lock guards against the refresh thread.
                                _participantRefreshingCache.Set(part.Id, part); 
                            }
                            dirty = true;
                        }
                        else if (UpdateParticipant(ref part,
                            partiBitrate, partiName, partiProtocol, partiRemoteAddr, partiConnectTime))
                        {
                            // An existing participant marks the VMR dirty only if a reported field
                            // actually differs.
                            dirty = true;
                        }

                        // Add returns true only the first time a VMR becomes active, which also
                        // makes that VMR dirty.
                        dirty = _activeVmrIds.Add(vmrId) || dirty;

                        if (!vmrParticipantIds.ContainsKey(vmrId))
                        {
                            vmrParticipantIds[vmrId] = new HashSet<string>();
                        }
                        vmrParticipantIds[vmrId].Add(partiKey);
                    }

                    //signal delta and new participant got added to "key frame add list"
                    if (dirty)
                    {
                        // The lock is needed because the refresh thread may be adding to the same
                        // set.
                        lock (_deltaActiveVmrIds)
                        {
                            _deltaActiveVmrIds.Add(vmrId);
                        }
                    }
                }
            }

            //clean-up
            //check any VMRs just disappeared
            foreach (var vmr in _allVmrs.Values.ToList())
            {
                // Iterating over a copy lets ended VMRs be removed from _allVmrs inside the loop.
                if (!activeVmrId.Contains(vmr.Id))
                {
                    Logger.Debug("VMR \"{0}\" remove detected from RMX system {1} #{2}", vmr.Name, System.name, System.id);
                    foreach (var part in vmr.Participants.ToList())
                    {
                        Logger.Debug("Participant \"{0}\" remove detected from ended VMR \"{1}\", RMX system {2} #{3}", part.Name, vmr.Name, System.name, System.id);
                        lock (_participantRefreshingCache)
                        {
                            // Evicting each participant of an ended VMR stops the refresh thread
                            // from polling parties that no longer exist.
                            _participantRefreshingCache.Clear(part.Id);//stop polling
                        }
                    }
                    _allVmrs.Remove(vmr.Id);
                }
            }

            //check any participants drop from active VMRs
            int partiSeen = 0;
            // Becomes true when any active VMR is removed or emptied; the caller then sends a key
            // frame.
            bool drop = false;
            foreach (string vmrId in _activeVmrIds.ToList())
            {
                if (!_allVmrs.ContainsKey(vmrId))
                {
                    // Covers an active ID whose VMR was just removed above as ended.
                    _activeVmrIds.Remove(vmrId); //just in case
                    drop = true;
                    continue;
                }

                var vmr = _allVmrs[vmrId];
                foreach (var part in vmr.Participants.ToList())
                {
                    string partiId = part.Id;
                    // A participant survives only if this poll saw it connected in the same VMR.
                    if (!vmrParticipantIds.ContainsKey(vmrId) || !vmrParticipantIds[vmrId].Contains(partiId))
                    {
                        Logger.Debug("Participant \"{0}\" remove detected from VMR \"{1}\", RMX system {2} #{3}", part.Name, vmr.Name, System.name, System.id);
                        vmr.RemoveParticipant(partiId);
                        lock (_participantRefreshingCache)
                        {
                            _participantRefreshingCache.Clear(partiId); //stop polling
                        }

                        // A VMR that still has participants gets a delta; one that became empty is
                        // handled by the drop flag and the key frame instead.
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
                        // Counts only participants confirmed in this poll, which is the load
                        // figure used to tune the TTL.
                        partiSeen++;
                    }
                }

                //vmr lost all participants
                if (vmr.NumOfParticipants == 0)
                {
                    _activeVmrIds.Remove(vmrId);
                    // Resetting StartTimeSet means the next first participant sets a fresh start
                    // time for the VMR.
                    vmr.StartTimeSet = false;
                    drop = true;
                }
            }

            //adjust polling workload on observed number of active participants to keep total polling rate consistent
            AdjustRefreshFrequency(partiSeen);
            
            // The TTL tuning above runs on every poll, whether or not anything dropped.
            return drop;
        }

        /// <summary>
        /// Copies the given values into the VMR and reports whether any of them differed. Every
        /// UpdateField call runs before its "|| changed", so all fields are always written.
        /// </summary>
        private bool UpdateVmr(ref Vmr vmr, string alias, string name, DateTime startTime)
        {
            bool changed = UpdateField(ref vmr.Alias, alias);
            changed = UpdateField(ref vmr.Name, name) || changed;
            changed = UpdateField(ref vmr.StartTime, startTime) || changed;
            return changed;
        }

        /// <summary>
        /// Same pattern as UpdateVmr for the participant fields refreshed on every poll.
        /// </summary>
        private bool UpdateParticipant(ref Participant part,
            int? bitrate, string name, string protocol, string remoteAddr, DateTime startTime)
        {
            bool changed = UpdateField(ref part.BitRate, bitrate);
            changed = UpdateField(ref part.Name, name) || changed;
            changed = UpdateField(ref part.Protocol, protocol) || changed;
            changed = UpdateField(ref part.RemoteAddress, remoteAddr) || changed;
            changed = UpdateField(ref part.StartTime, startTime) || changed;
            return changed;
        }

        private bool UpdateField<T>(ref T field, T value)
        {
            // object.Equals compares boxed value types by value and treats two nulls as equal, so
            // a null-to-null update is not a change.
            bool changed = !Equals(field, value);
            field = value;
            return changed;
        }

        /// <summary>
        /// Creates the channel when absent, which always counts as a change. Otherwise it
        /// overwrites every field and the packet-loss figures and returns the channel's own
        /// IsStatChanged. Null arguments overwrite earlier values rather than keeping them.
        /// </summary>
        private bool UpdateChannel(ref Channel channel,
            int? bitRate, string codec, double? framerate, int? jitter, string resolution, double? packetsError,
            double? packetsTotal)
        {
            if (channel == null)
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
        /// Discards a channel; the result is true only if one existed, so repeated calls on an
        /// absent channel report no change.
        /// </summary>
        private bool UpdateNullChannel(ref Channel channel)
        {
            bool changed = (channel != null);
            channel = null;
            return changed;
        }

        /// <summary>
        /// Returns null for null, blank or non-integer text, so for example "12.5" or "abc" both
        /// give null rather than throwing.
        /// </summary>
        public int? ConvertToInt(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return null;

            int result;
            return Int32.TryParse(value, out result) ? (int?)result : null;
        }

        /// <summary>
        /// Same contract as ConvertToInt but for double values, so "12.5" gives 12.5.
        /// </summary>
        public double? ConvertToDouble(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return null;

            double result;
            return Double.TryParse(value, out result) ? (double?)result : null;
        }

    }
}
