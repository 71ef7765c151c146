/*
 * Collects real-time status from one conferencing device in two ways: polled summary figures, and
 * per-conference and per-participant detail that is uploaded as JSON frames. GetRealTimeData
 * fetches the system, device and health documents once per poll. If detail is enabled, it first
 * runs ProcessActiveVmrs, which refreshes the in-memory conferences and participants for the
 * current operation mode. It then uploads either a full key frame or a delta of changed
 * conferences, and after that builds the summary dictionary. Separately, the refreshing
 * participant collection calls back to ask the device for diagnostics; the device posts these to
 * the listener URI, and OnReceiving folds them into the participants' channel stats.
 * _activeParticipants and _deltaActiveVmrIds are shared by the poll and receive paths and are only
 * touched under their own locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;

using NLog;
using Sellano.Common;
using Sellano.CodianRemoteManagement;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;
using Newtonsoft.Json;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Poll-driven collector that also receives pushed diagnostic payloads through OnReceiving.
    /// Almost all detail state depends on _operationMode, which is null until the first detail
    /// poll. Until then, refresh callbacks and payloads are ignored.
    /// </summary>
    public sealed class CtpsRealTimeCollector : CodianRealTimeCollector, ICtpsPayloadHandler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Compared with the "operationMode" value the device reports. Any other value leaves
        /// detail collection idle and gives a summary with only the shared fields.
        /// </summary>
        private const string ModeStandalone = "standalone";
        private const string ModeFlexible = "flexible";

        /// <summary>
        /// Keyed by participant id and holding the same participant objects as _activeParticipants.
        /// Its refresh callback is RefreshParticipantQualityHandler, and its DelayTime is raised
        /// and lowered by RefreshParticipantQuality. It stays null when detail collection is off,
        /// which is why Dispose checks it.
        /// </summary>
        private RefreshingCollection<string, Participant> _participants;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first elapsed-time check measures roughly two
        /// thousand years. It is set only after a key frame uploads successfully.
        /// </summary>
        private DateTime _timeLastKeyFrameUpload;

        /// <summary>
        /// Read from config with a default of 10 and passed to the refreshing collection as its
        /// interval setting.
        /// </summary>
        private int _minRefreshTtl;

        /// <summary>
        /// Sent to the device with every diagnostics request so the device knows where to post its
        /// results; built once in InitForRtDetail.
        /// </summary>
        private string _receiverUri;

        /// <summary>
        /// Holds the last mode seen by QueryActiveVmrs. It is null before the first detail poll, so
        /// RefreshParticipantQualityHandler and OnReceiving match neither mode and do nothing.
        /// </summary>
        private string _operationMode;

        /// <summary>
        /// Ids of conferences whose reported data changed since the last successful upload. It also
        /// serves as the lock object for itself and for the whole build-and-upload step in
        /// ProcessActiveVmrs.
        /// </summary>
        private readonly HashSet<string> _deltaActiveVmrIds = new HashSet<string>();

        /// <summary>
        /// Participant id to participant object, filled by the poll and read by the payload parser.
        /// It is also the lock object that both paths take before touching participants.
        /// </summary>
        private readonly IDictionary<string, Participant> _activeParticipants = new Dictionary<string, Participant>();

        /// <summary>
        /// Flexible mode only: conferences with at least one tracked participant. An entry is
        /// removed as soon as its participant list empties.
        /// </summary>
        private readonly IDictionary<string, Vmr> _activeVmrs = new Dictionary<string, Vmr>();

        /// <summary>
        /// Standalone mode only: every active conference in the latest poll, whether or not it has
        /// connected participants. Entries persist between polls so participant lists and start
        /// times carry over.
        /// </summary>
        private readonly IDictionary<string, Vmr> _allVmrs = new Dictionary<string, Vmr>();

        /// <summary>
        /// Standalone mode only: the subset of _allVmrs ids with at least one tracked participant.
        /// Only these go into key frames and count towards CallsNow.
        /// </summary>
        private readonly HashSet<string> _activeVmrIds = new HashSet<string>();

        // Used for XMLRPC date time comparisons only
        private readonly TimeSpan _fiveSeconds = new TimeSpan(0, 0, 0, 5);

        /// <summary>
        /// Sets up in stages. Nothing happens when real-time collection is off, the remote is
        /// flagged when it is on, and the receiver subscription and participant refresh start only
        /// when detail collection is also on.
        /// </summary>
        internal CtpsRealTimeCollector( ViSystem system )
            : base( system )
        {
            if ( !RtEnabled )
            {
                return;
            }

            // Set whenever real-time collection is enabled, even when detail collection is off and
            // the constructor returns just below.
            Collector.Remote.IsCtps = true;

            if ( !RtDetailEnabled )
            {
                return;
            }

            // Called last, so the subscription and refreshing start only after the base collector
            // is fully constructed.
            InitForRtDetail( system );
        }

        /// <summary>
        /// Fetches the three documents once and hands the same navigators to both the detail and
        /// summary steps, so each poll issues those three requests only once. Detail processing
        /// runs first and may upload a frame before the summary dictionary is returned.
        /// </summary>
        public override IDictionary<string, object> GetRealTimeData()
        {
            var systemNav = XPathUtil.Load( Collector.Remote.SystemInfo() );
            var deviceNav = XPathUtil.Load( Collector.Remote.DeviceQuery() );
            var healthNav = XPathUtil.Load( Collector.Remote.DeviceHealthQuery() );

            if ( RtDetailEnabled )
            {
                // This step also calls ProcessOperationMode, so a mode change resets detail state
                // before anything is uploaded.
                ProcessActiveVmrs( systemNav, deviceNav );
            }

            return ProcessSummaryData( systemNav, deviceNav, healthNav );
        }

        /// <summary>
        /// Builds a flat dictionary whose key set depends on the reported mode. Standalone adds
        /// port limits and in-use counts, flexible adds resource limits and current usage from two
        /// extra requests, and an unknown or missing mode gets only the device and health fields.
        /// </summary>
        public IDictionary<string, object> ProcessSummaryData( XPathNavigator systemNav, XPathNavigator deviceNav, XPathNavigator healthNav )
        {
            var data = new Dictionary<string, object>();

            data["OperationMode"] = CodianRemote.GetApiResponseValue( systemNav, "operationMode", typeof(string) );
            data["SoftwareVersion"] = CodianRemote.GetApiResponseValue( systemNav, "tpdVersion", typeof(string) );

            // The mode is stored as object, so string.Equals(object) is used. A null or non-string
            // value matches neither branch.
            if ( ModeStandalone.Equals( data["OperationMode"] ) )
            {
                data["VideoPortLimit"] = CodianRemote.GetApiResponseValue( systemNav, "portsVideoTotal", typeof(int) );
                data["AudioOnlyPortLimit"] = CodianRemote.GetApiResponseValue( systemNav, "portsAudioTotal", typeof(int) );
                data["ContentPortLimit"] = CodianRemote.GetApiResponseValue( systemNav, "portsContentTotal", typeof(int) );

                var portsVideoFree = (int) CodianRemote.GetApiResponseValue( systemNav, "portsVideoFree", typeof(int) );
                var portsAudioFree = (int) CodianRemote.GetApiResponseValue( systemNav, "portsAudioFree", typeof(int) );
                var portsContentFree = (int) CodianRemote.GetApiResponseValue( systemNav, "portsContentFree", typeof(int) );

                // In-use counts are derived as total minus free. For example, portsVideoTotal 40
                // and portsVideoFree 12 give VideoPortNow 28, and the same is done for audio-only
                // and content ports.
                data["VideoPortNow"] = (int) data["VideoPortLimit"] - portsVideoFree;
                data["AudioOnlyPortNow"] = (int) data["AudioOnlyPortLimit"] - portsAudioFree;
                data["ContentPortNow"] = (int) data["ContentPortLimit"] - portsContentFree;
            }
            else if ( ModeFlexible.Equals( data["OperationMode"] ) )
            {
                // These two extra device requests are made only in flexible mode, once for the
                // resource limits and once for current usage.
                var resourceNav = XPathUtil.Load( Collector.Remote.FlexResourceQuery() );

                data["CallLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "maxCalls", typeof(int) );
                data["CallPerParticipantLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "maxCallsPerParticipant", typeof(int) );
                data["ParticipantLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "maxParticipants", typeof(int) );
                data["ParticipantPerConferenceLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "maxParticipantsPerConference", typeof(int) );
                data["ConferenceLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "maxConferences", typeof(int) );
                data["MediaTokensPerChannelLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "maxMediaTokensPerChannel", typeof(int) );
                data["MediaTokensMaxLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "mediaTokensLimit", typeof(int) );
                data["MediaTokensAvailableLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "mediaTokensAvailable", typeof(int) );
                data["MediaCreditsLimit"] = CodianRemote.GetApiResponseValue( resourceNav, "maxMediaCredits", typeof(int) );

                var statusNav = XPathUtil.Load( Collector.Remote.FlexResourceStatus() );

                data["CallNow"] = CodianRemote.GetApiResponseValue( statusNav, "numCalls", typeof(int) );
                data["ParticipantNow"] = CodianRemote.GetApiResponseValue( statusNav, "numParticipants", typeof(int) );
                data["ConferenceNow"] = CodianRemote.GetApiResponseValue( statusNav, "numConferences", typeof(int) );
                data["MediaTokensConfiguredNow"] = CodianRemote.GetApiResponseValue( statusNav, "configuredMediaTokens", typeof(int) );
                data["MediaTokensAllocatedNow"] = CodianRemote.GetApiResponseValue( statusNav, "allocatedMediaTokens", typeof(int) );
                data["MediaCreditsConfiguredNow"] = CodianRemote.GetApiResponseValue( statusNav, "configuredMediaCredits", typeof(int) );
                data["MediaCreditsAllocatedNow"] = CodianRemote.GetApiResponseValue( statusNav, "allocatedMediaCredits", typeof(int) );
            }

            // Fields shared by every mode, read from the device and health documents fetched in
            // GetRealTimeData.
            data["RestartTime"] = CodianRemote.GetApiResponseValue( deviceNav, "restartTime", typeof(DateTime) );
            data["Serial"] = CodianRemote.GetApiResponseValue( deviceNav, "serial", typeof(string) );
            data["ApiVersion"] = CodianRemote.GetApiResponseValue( deviceNav, "apiVersion", typeof(string) );

            data["CpuLoadPercent"] = CodianRemote.GetApiResponseValue( healthNav, "cpuLoad", typeof(int) );
            data["FanStatus"] = CodianRemote.GetApiResponseValue( healthNav, "fanStatus", typeof(string) );
            data["FanStatusWorst"] = CodianRemote.GetApiResponseValue( healthNav, "fanStatusWorst", typeof(string) );
            data["TemperatureStatus"] = CodianRemote.GetApiResponseValue( healthNav, "temperatureStatus", typeof(string) );
            data["TemperatureStatusWorst"] = CodianRemote.GetApiResponseValue( healthNav, "temperatureStatusWorst", typeof(string) );
            data["RtcBatteryStatus"] = CodianRemote.GetApiResponseValue( healthNav, "rtcBatteryStatus", typeof(string) );
            data["RtcBatteryStatusWorst"] = CodianRemote.GetApiResponseValue( healthNav, "rtcBatteryStatusWorst", typeof(string) );
            data["VoltagesStatus"] = CodianRemote.GetApiResponseValue( healthNav, "voltagesStatus", typeof(string) );
            data["VoltagesStatusWorst"] = CodianRemote.GetApiResponseValue( healthNav, "voltagesStatusWorst", typeof(string) );
            data["OperationalStatus"] = CodianRemote.GetApiResponseValue( healthNav, "operationalStatus", typeof(string) );

            return data;
        }

        /// <summary>
        /// Runs once from the constructor when detail collection is enabled. It configures the
        /// refreshing collection, works out the listener address the device should post to,
        /// subscribes to the HTTP receiver under this system's id, and only then starts refreshing.
        /// That order means every refresh callback sees a built _receiverUri.
        /// </summary>
        private void InitForRtDetail( ViSystem system )
        {
            _minRefreshTtl = system.GetConfig( "rt.detail.refresh.interval", 10 );
            _participants = new RefreshingCollection<string, Participant>( _minRefreshTtl, RefreshParticipantQualityHandler );
            _participants.TurnLogOn( System.id, System.name );
            // Read from config with a default of 600. The DelayTime that RefreshParticipantQuality
            // adjusts sits alongside this setting on the same collection.
            _participants.MaxDelayTime = system.GetConfig( "rt.maxDelay.seconds", 600 );
            var listenerPort = Helper.GetConfigValue<string>( "van.http.listener.port", "22280" );
            var listenerAddressDefault = NetworkUtil.GetDefaultIPAddress();
            // A configured address overrides the machine's default address; the debug log below
            // records which source was used.
            var listenerAddress = Helper.GetConfigValue<string>( "van.http.listener.address", listenerAddressDefault );

            Logger.Debug( "Listener IP address set to {0} {1} for TPS system {2} #{3}", listenerAddress, listenerAddressDefault != listenerAddress ? "[System extra config attr]" : "[Default]", system.name, system.id );

            // A mismatch is only logged. Setup continues, and the device will still be told to
            // post to this address.
            if ( !NetworkUtil.IsHostAddress( listenerAddress ) )
            {
                Logger.Error( "Listener IP address {0} is not one of the host IP addresses for TPS system {1} #{2}", listenerAddress, system.name, system.id );
            }

            // The URI combines the listener address, the port, the fixed path /adr/ctps/ and the
            // system id. The id segment matches the key used for the subscription just below.
            _receiverUri = string.Format( "http://{0}:{1}/adr/ctps/{2}", listenerAddress, listenerPort, System.id );

            // Concatenating with an empty string turns the id into the string key; Dispose
            // unsubscribes with the same expression.
            CtpsHttpReceiver.Instance.Subscribe( System.id + "", this );

            // Started last so that _receiverUri and the subscription exist before the first
            // refresh callback fires.
            _participants.StartRefreshing();
        }

        /// <summary>
        /// Unsubscribes whatever the constructor did. _participants is null when detail setup never
        /// ran, hence the null check before stopping the refresh. The base class is disposed last.
        /// </summary>
        public override void Dispose()
        {
            CtpsHttpReceiver.Instance.Unsubscribe( System.id + "" );
            if ( _participants != null )
            {
                _participants.StopRefreshing();
            }
            base.Dispose();
        }

        /// <summary>
        /// Picks the diagnostics call that matches the current mode. With a null or unknown mode no
        /// request is made, so refreshing before the first detail poll has no effect.
        /// </summary>
        private void RefreshParticipantQualityHandler( object participants, RefreshElementEventArgs<Participant> e )
        {
            if ( ModeStandalone.Equals( _operationMode ) )
            {
                RefreshParticipantQuality( e.Element, Collector.Remote.ParticipantDiagnostics );
            }
            else if ( ModeFlexible.Equals( _operationMode ) )
            {
                RefreshParticipantQuality( e.Element, Collector.Remote.FlexParticipantDiagnostics );
            }            
        }

        /// <summary>
        /// Asks the device to post this participant's diagnostics to _receiverUri; the statistics
        /// themselves arrive later through OnReceiving. It also applies a simple backoff on the
        /// collection's DelayTime. A success lowers it by 0.25, or to 0 once it is 0.5 or less, so
        /// 1.0 goes to 0.75, then 0.5, then 0. A "too many asynchronous requests" failure raises it
        /// by 0.5, so 0 goes to 0.5 and 0.75 goes to 1.25.
        /// </summary>
        private void RefreshParticipantQuality( Participant participant, Func<string, string, string> participantDiagInvoke )
        {
            var initDelayTime = 0.5;
            Logger.Trace( "Initiating call quality data refresh for participant \"{0}\" in VMR \"{1}\", TPS system {2} #{3}", participant.Name, participant.Parent.Name, System.name, System.id );

            // The request and the parse sit outside the try, so only exceptions from CheckResponse
            // and the delay update are caught and classified below.
            string xmlResult = participantDiagInvoke( participant.Id, _receiverUri );
            XPathNavigator xmlResultNav = XPathUtil.Load( xmlResult );

            try
            {
                // The catch below tells failures apart by the text of the exception message.
                CodianRemote.CheckResponse( xmlResultNav );

                if ( _participants.DelayTime > 0 )
                {
                    // Only reached while a delay is in effect. A successful request eases the
                    // delay back down in steps of half the 0.5 increment.
                    _participants.DelayTime = _participants.DelayTime <= initDelayTime ? 0 : _participants.DelayTime - ( initDelayTime / 2 );
                }
            }
            catch ( Exception e )
            {
                Logger.Warn( e, "Unable to initiate call quality data refresh for participant \"{0}\" in VMR \"{1}\", TPS system {2} #{3}", participant.Name, participant.Parent.Name, System.name, System.id );

                if ( e.Message.Contains( "too many asynchronous requests" ) )
                {
                    var delayTime = _participants.DelayTime > 0 ? _participants.DelayTime + initDelayTime : initDelayTime;
                    // Slowdown refresh per above msg
                    _participants.DelayTime = delayTime;
                }

                // Only the refresh collection drops the participant. _activeParticipants and its
                // VMR keep it until a poll no longer reports it.
                if ( e.Message.Contains( "no such participant" ) || e.Message.Contains( "no active participant call" ) )
                {
                    // Remove stale participant from refresh
                    Logger.Warn( "Removing stale participant data \"{0}\" in VMR \"{1}\", TPS system {2} #{3} from refreshing cache", participant.Name, participant.Parent.Name, System.name, System.id );
                    _participants.Remove( participant.Id );
                }
            }
        }

        /// <summary>
        /// Entry point for payloads pushed by the HTTP receiver. The participant id field is named
        /// differently in each mode, and a payload that arrives before a mode is known is ignored.
        /// </summary>
        public void OnReceiving( string payload )
        {
            if ( ModeStandalone.Equals( _operationMode ) )
            {
                ParseParticipantDiagnostics( payload, "participantGUID" );
            }
            else if ( ModeFlexible.Equals( _operationMode ) )
            {
                ParseParticipantDiagnostics( payload, "participantID" );
            }
        }

        /// <summary>
        /// Loads the posted document and restructures it before reading. It then walks the
        /// methodCall parameter values, reads every audio, video and content statistic for the
        /// participant, and updates that participant's channels. A value with an empty id, or an id
        /// not in _activeParticipants, ends the whole call. The first value that matches is
        /// processed, and the loop then stops, so one payload updates at most one participant.
        /// </summary>
        public void ParseParticipantDiagnostics( string diagXml, string partIdToken )
        {
            var doc = XPathUtil.Load( diagXml );
            // The call below wraps each struct name/value pair in a member element, and every
            // lookup afterwards runs against the rewritten document.
            doc = FixXmlRpcErrors( doc );

            foreach ( XPathNavigator part in doc.Select( "methodCall/params/param/value" ) )
            {
                var partId = (string) GetApiParticipantValue( part, partIdToken, typeof(string) );

                if ( string.IsNullOrEmpty( partId ) )
                {
                    return;
                }

                // The lock is held for the whole read and update, so a poll cannot remove this
                // participant between the membership check and the channel writes.
                lock ( _activeParticipants )
                {
                    if ( !_activeParticipants.ContainsKey( partId ) )
                    {
                        return;
                    }

                    var rxAudioCodec = (string) GetApiParticipantValue( part, "audioRx/array/codec", typeof(string) );
                    var rxAudioBitrate = (int?) GetApiParticipantValue( part, "audioRx/array/channelBitRate", typeof(int) );
                    var rxAudioJitter = (int?) GetApiParticipantValue( part, "audioRx/array/jitter", typeof(int) );
                    var rxAudioPacketsTotal = (int?) GetApiParticipantValue( part, "audioRx/array/packetsReceived", typeof(int) );
                    var rxAudioPacketsError = (int?) GetApiParticipantValue( part, "audioRx/array/packetErrors", typeof(int) );

                    var txAudioCodec = (string) GetApiParticipantValue( part, "audioTx/array/codec", typeof(string) );
                    var txAudioBitrate = (int?) GetApiParticipantValue( part, "audioTx/array/channelBitRate", typeof(int) );
                    var txAudioPacketsTotal = (int?) GetApiParticipantValue( part, "audioTx/array/packetsSent", typeof(int) );
                    var txAudioPacketsError = (int?) GetApiParticipantValue( part, "audioTx/array/packetsLost", typeof(int) );

                    var rxVideoCodec = (string) GetApiParticipantValue( part, "videoRx/array/codec", typeof(string) );
                    var rxVideoHeight = (int?) GetApiParticipantValue( part, "videoRx/array/height", typeof(int) );
                    var rxVideoWidth = (int?) GetApiParticipantValue( part, "videoRx/array/width", typeof(int) );
                    var rxVideoBitrate = (int?) GetApiParticipantValue( part, "videoRx/array/actualBitRate", typeof(int) );
                    var rxVideoJitter = (int?) GetApiParticipantValue( part, "videoRx/array/jitter", typeof(int) );
                    var rxVideoPacketsTotal = (int?) GetApiParticipantValue( part, "videoRx/array/packetsReceived", typeof(int) );
                    var rxVideoPacketsError = (int?) GetApiParticipantValue( part, "videoRx/array/packetErrors", typeof(int) );
                    var rxVideoFramerate = (int?) GetApiParticipantValue( part, "videoRx/array/frameRate", typeof(int) );

                    var txVideoCodec = (string) GetApiParticipantValue( part, "videoTx/array/codec", typeof(string) );
                    var txVideoHeight = (int?) GetApiParticipantValue( part, "videoTx/array/height", typeof(int) );
                    var txVideoWidth = (int?) GetApiParticipantValue( part, "videoTx/array/width", typeof(int) );
                    var txVideoBitrate = (int?) GetApiParticipantValue( part, "videoTx/array/actualBitRate", typeof(int) );
                    var txVideoPacketsTotal = (int?) GetApiParticipantValue( part, "videoTx/array/packetsSent", typeof(int) );
                    var txVideoFramerate = (int?) GetApiParticipantValue( part, "videoTx/array/frameRate", typeof(int) );
                    var txVideoPacketsError = (int?) GetApiParticipantValue( part, "videoTx/array/packetsLost", typeof(int) );

                    var rxPresCodec = (string) GetApiParticipantValue( part, "contentVideoRx/array/codec", typeof(string) );
                    var rxPresHeight = (int?) GetApiParticipantValue( part, "contentVideoRx/array/height", typeof(int) );
                    var rxPresWidth = (int?) GetApiParticipantValue( part, "contentVideoRx/array/width", typeof(int) );
                    var rxPresBitrate = (int?) GetApiParticipantValue( part, "contentVideoRx/array/actualBitRate", typeof(int) );
                    var rxPresJitter = (int?) GetApiParticipantValue( part, "contentVideoRx/array/jitter", typeof(int) );
                    var rxPresPacketsTotal = (int?) GetApiParticipantValue( part, "contentVideoRx/array/packetsReceived", typeof(int) );
                    var rxPresPacketsError = (int?) GetApiParticipantValue( part, "contentVideoRx/array/packetErrors", typeof(int) );
                    var rxPresFramerate = (int?) GetApiParticipantValue( part, "contentVideoRx/array/frameRate", typeof(int) );

                    var txPresCodec = (string) GetApiParticipantValue( part, "contentVideoTx/array/codec", typeof(string) );
                    var txPresHeight = (int?) GetApiParticipantValue( part, "contentVideoTx/array/height", typeof(int) );
                    var txPresWidth = (int?) GetApiParticipantValue( part, "contentVideoTx/array/width", typeof(int) );
                    var txPresBitrate = (int?) GetApiParticipantValue( part, "contentVideoTx/array/actualBitRate", typeof(int) );
                    var txPresJitter = (int?) GetApiParticipantValue( part, "contentVideoTx/array/jitter", typeof(int) );
                    var txPresPacketsTotal = (int?) GetApiParticipantValue( part, "contentVideoTx/array/packetsSent", typeof(int) );
                    var txPresPacketsError = (int?) GetApiParticipantValue( part, "contentVideoTx/array/packetsLost", typeof(int) );
                    var txPresFramerate = (int?) GetApiParticipantValue( part, "contentVideoTx/array/frameRate", typeof(int) );

                    // This object is the one that was passed to its VMR's AddParticipant and to
                    // _participants when it was first seen.
                    var participant = _activeParticipants[ partId ];
                    var hasChanges = false;

                    // Audio channels are always updated and never cleared. Receive passes jitter
                    // and transmit does not; neither has frame rate or resolution. The call comes
                    // before || so every channel update runs even once hasChanges is true.
                    hasChanges = UpdateChannel( ref participant.RxAudio, rxAudioBitrate, rxAudioCodec, null, rxAudioJitter, null, rxAudioPacketsError, rxAudioPacketsTotal ) || hasChanges;
                    hasChanges = UpdateChannel( ref participant.TxAudio, txAudioBitrate, txAudioCodec, null, null, null, txAudioPacketsError, txAudioPacketsTotal ) || hasChanges;

                    // A video stream with no codec, or the codec "none", clears the channel.
                    // UpdateNullChannel reports a change only if a channel existed before.
                    if ( string.IsNullOrEmpty( rxVideoCodec ) || "none".Equals( rxVideoCodec ) )
                    {
                        hasChanges = UpdateNullChannel( ref participant.RxVideo ) || hasChanges;
                    }
                    else
                    {
                        // Resolution is formatted as width x height, so 1280 and 720 become
                        // "1280x720". It is null if either dimension is missing.
                        var rxVideoResolution = rxVideoWidth == null || rxVideoHeight == null ? null : string.Format( "{0}x{1}", rxVideoWidth, rxVideoHeight );

                        hasChanges = UpdateChannel( ref participant.RxVideo, rxVideoBitrate, rxVideoCodec, rxVideoFramerate, rxVideoJitter, rxVideoResolution, rxVideoPacketsError, rxVideoPacketsTotal ) || hasChanges;
                    }

                    if ( string.IsNullOrEmpty( txVideoCodec ) || "none".Equals( txVideoCodec ) )
                    {
                        hasChanges = UpdateNullChannel( ref participant.TxVideo ) || hasChanges;
                    }
                    else
                    {
                        var txVideoResolution = txVideoWidth == null || txVideoHeight == null ? null : string.Format( "{0}x{1}", txVideoWidth, txVideoHeight );

                        hasChanges = UpdateChannel( ref participant.TxVideo, txVideoBitrate, txVideoCodec, txVideoFramerate, null, txVideoResolution, txVideoPacketsError, txVideoPacketsTotal ) || hasChanges;
                    }

                    // Content streams are cleared on an empty codec or on a packet count of zero
                    // or null. Here the packet count is tested instead of the "none" codec check
                    // used for video.
                    if ( string.IsNullOrEmpty( rxPresCodec ) || rxPresPacketsTotal == 0 || rxPresPacketsTotal == null )
                    {
                        hasChanges = UpdateNullChannel( ref participant.RxPresentation ) || hasChanges;
                    }
                    else
                    {
                        var rxPresResolution = rxPresWidth == null || rxPresHeight == null ? null : string.Format( "{0}x{1}", rxPresWidth, rxPresHeight );

                        hasChanges = UpdateChannel( ref participant.RxPresentation, rxPresBitrate, rxPresCodec, rxPresFramerate, rxPresJitter, rxPresResolution, rxPresPacketsError, rxPresPacketsTotal ) || hasChanges;
                    }

                    if ( string.IsNullOrEmpty( txPresCodec ) || txPresPacketsTotal == 0 || txPresPacketsTotal == null )
                    {
                        hasChanges = UpdateNullChannel( ref participant.TxPresentation ) || hasChanges;
                    }
                    else
                    {
                        var txPresResolution = txPresWidth == null || txPresHeight == null ? null : string.Format( "{0}x{1}", txPresWidth, txPresHeight );

                        hasChanges = UpdateChannel( ref participant.TxPresentation, txPresBitrate, txPresCodec, txPresFramerate, txPresJitter, txPresResolution, txPresPacketsError, txPresPacketsTotal ) || hasChanges;
                    }

                    // Any change marks the parent VMR for the next delta frame. This is the only
                    // place where _deltaActiveVmrIds is locked while _activeParticipants is
                    // already held.
                    if ( hasChanges )
                    {
                        lock ( _deltaActiveVmrIds )
                        {
                            _deltaActiveVmrIds.Add( participant.Parent.Id );
                        }
                    }

                    // Stops after the first participant that was found and processed.
                    break;
                }
            }
        }

        /// <summary>
        /// Wraps every struct name/value pair in a member element. Example:
        /// &lt;struct&gt;&lt;name&gt;a&lt;/name&gt;&lt;value&gt;1&lt;/value&gt;&lt;/struct&gt;
        /// becomes
        /// &lt;struct&gt;&lt;member&gt;&lt;name&gt;a&lt;/name&gt;&lt;value&gt;1&lt;/value&gt;&lt;/member&gt;&lt;/struct&gt;.
        /// An XPath editor cannot wrap two sibling nodes in a new parent, so self-closing marker
        /// elements are inserted before each name and after each value. The markers are then turned
        /// into an opening and a closing tag by text replacement, and the result is parsed again
        /// into a new navigator.
        /// </summary>
        public XPathNavigator FixXmlRpcErrors( XPathNavigator nav )
        {
            // A read-only navigator is returned unchanged, and lookups then run against the
            // original structure.
            if ( !nav.CanEdit )
            {
                return nav;
            }

            foreach ( XPathNavigator name in nav.Select( "//struct/name" ) )
            {
                // The begin marker goes before every name child of a struct and the end marker
                // after every value child. Each pair therefore becomes balanced once both
                // replacements are applied.
                name.InsertBefore( @"<member tag=""begin"" />" );
            }
            foreach ( XPathNavigator value in nav.Select( "//struct/value" ) )
            {
                value.InsertAfter( @"<member tag=""end"" />" );
            }
            {
                // The markers carry a tag attribute so the two replacements can tell opening
                // markers from closing ones in the raw text.
                var raw = nav.InnerXml;
                raw = raw.Replace( @"<member tag=""begin"" />", "<member>" );
                raw = raw.Replace( @"<member tag=""end"" />", "</member>" );
                return XPathUtil.Load( raw );
            }
        }

        /// <summary>
        /// Updates the detail state from this poll, then builds and uploads one frame. A true
        /// result from the query means conferences left the active set and forces a key frame. A
        /// null frame, meaning no changed conferences or an unknown mode, uploads nothing. A failed
        /// upload returns before the delta set is cleared, so the same changes are sent again next
        /// time.
        /// </summary>
        private void ProcessActiveVmrs( XPathNavigator systemNav, XPathNavigator deviceNav )
        {
            var droppedVmrs = QueryActiveVmrs( systemNav, deviceNav );
            ActiveVmrsDetail activeVmrs;

            // The lock is held across building, uploading and clearing. The payload path therefore
            // cannot add an id after the frame is serialized and have it erased by Clear without
            // ever being sent.
            lock ( _deltaActiveVmrIds )
            {
                activeVmrs = ConstructActiveVmrsDetail( droppedVmrs );

                if ( activeVmrs == null )
                {
                    return;
                }

                try
                {
                    Helper.UploadRealTimeSystemDoc( ToJson( activeVmrs ) );
                }
                catch ( Exception e )
                {
                    Logger.Error( e, "Unable to send active VMR data for TPS system {0} #{1}", System.name, System.id );
                    return;
                }

                _deltaActiveVmrIds.Clear();

                // Only key frames ("detail-key") restart the key-frame interval; delta frames
                // ("detail-delta") leave the timestamp alone.
                if ( activeVmrs.Type.ToLower().Contains( "key" ) )
                {
                    _timeLastKeyFrameUpload = DateTime.Now;
                }
            }
        }      

        /// <summary>
        /// Null members are omitted, so a channel cleared by UpdateNullChannel is absent from the
        /// JSON rather than written as null.
        /// </summary>
        internal static string ToJson( object obj )
        {
            StringWriter sw = new StringWriter();
            JsonSerializer ser = new JsonSerializer();
            ser.NullValueHandling = NullValueHandling.Ignore;
            ser.Serialize( sw, obj );
            return sw.ToString();
        }

        /// <summary>
        /// Returns null for an unknown or missing mode, which makes ProcessActiveVmrs skip the
        /// upload.
        /// </summary>
        private ActiveVmrsDetail ConstructActiveVmrsDetail( bool droppedVmrs )
        {
            if ( ModeStandalone.Equals( _operationMode ) )
            {
                return ConstructActiveVmrsDetailStandalone( droppedVmrs );
            }
            
            if ( ModeFlexible.Equals( _operationMode ) )
            {
                return ConstructActiveVmrsDetailFlexible( droppedVmrs );
            }
            
            return null;
        }

        /// <summary>
        /// Sends a key frame when conferences dropped or the key-frame interval has elapsed. The
        /// key frame holds only conferences in _allVmrs that also have tracked participants.
        /// Otherwise it sends a delta of changed conferences that are still in _allVmrs, or returns
        /// null when there are none. For example, with 5 active conferences of which 2 changed, the
        /// delta carries 2 VMRs with CallsNow 5.
        /// </summary>
        private ActiveVmrsDetail ConstructActiveVmrsDetailStandalone( bool droppedVmrs )
        {
            if ( droppedVmrs || DateTime.Now - _timeLastKeyFrameUpload >= IntervalSendKeyFrame )
            {
                var activeVmrs = _allVmrs.Where( vmr => _activeVmrIds.Contains( vmr.Key ) ).Select( vmr => vmr.Value ).ToList();
                
                return ConstructKeyFrame( activeVmrs );
            }

            // Delta ids whose conference has already left _allVmrs are skipped here. Their
            // departure is reported through the forced key frame instead.
            var activeDeltaVmrs = _allVmrs.Where( vmr => _deltaActiveVmrIds.Contains( vmr.Key ) ).Select( vmr => vmr.Value ).ToList();
            if ( !activeDeltaVmrs.Any() )
            {
                return null;
            }
            
            return ConstructDeltaFrame( activeDeltaVmrs, _activeVmrIds.Count );
        }

        /// <summary>
        /// Same key-or-delta decision as standalone mode. Here _activeVmrs already holds only
        /// conferences with participants, so the key frame takes all its values and CallsNow counts
        /// them.
        /// </summary>
        private ActiveVmrsDetail ConstructActiveVmrsDetailFlexible( bool droppedVmrs )
        {
            if ( droppedVmrs || DateTime.Now - _timeLastKeyFrameUpload >= IntervalSendKeyFrame )
            {
                return ConstructKeyFrame( _activeVmrs.Values.ToList() );
            }

            var activeDeltaVmrs = _activeVmrs.Where( vmr => _deltaActiveVmrIds.Contains( vmr.Key ) ).Select( vmr => vmr.Value ).ToList();
            if ( !activeDeltaVmrs.Any() )
            {
                return null;
            }

            return ConstructDeltaFrame( activeDeltaVmrs, _activeVmrs.Count );
        }

        /// <summary>
        /// In a key frame CallsNow always equals the number of VMRs included.
        /// </summary>
        private ActiveVmrsDetail ConstructKeyFrame( List<Vmr> activeVmrs )
        {
            return new ActiveVmrsDetail
            {
                Id = System.id,
                Type = "detail-key",
                CallsNow = activeVmrs.Count,
                Vmrs = activeVmrs.ToArray(),
            };
        }

        /// <summary>
        /// A delta carries only the changed VMRs, so the caller passes the full active count
        /// separately.
        /// </summary>
        private ActiveVmrsDetail ConstructDeltaFrame( List<Vmr> activeDeltaVmrs, int callsNow )
        {
            return new ActiveVmrsDetail
            {
                Id = System.id,
                Type = "detail-delta",
                CallsNow = callsNow,
                Vmrs = activeDeltaVmrs.ToArray(),
            };
        }

        /// <summary>
        /// Does nothing when the mode is unchanged. On a change, including the first poll when the
        /// stored mode is null, it clears the pending delta ids and the tracked participants, plus
        /// the conference map belonging to the new mode. The refreshing collection is not cleared
        /// here. An unrecognised mode is still stored, so detail processing stays idle until a
        /// known mode appears.
        /// </summary>
        private void ProcessOperationMode( string operationMode )
        {
            if ( string.Equals( _operationMode, operationMode ) )
            {
                return;
            }
            
            Logger.Debug( "New operation mode \"{0}\" detected for TPS system {1} #{2}", operationMode, System.name, System.id );

            lock ( this )
            {
                _operationMode = operationMode;
            }

            lock ( _deltaActiveVmrIds )
            {
                _deltaActiveVmrIds.Clear();
            }

            lock ( _activeParticipants )
            {
                _activeParticipants.Clear();
            }

            // Chosen by the new mode: standalone clears _allVmrs and _activeVmrIds, flexible
            // clears _activeVmrs.
            if ( ModeStandalone.Equals( _operationMode ) )
            {
                _allVmrs.Clear();
                _activeVmrIds.Clear();
            }
            else if ( ModeFlexible.Equals( _operationMode ) )
            {                
                _activeVmrs.Clear();
            }
            else
            {
                Logger.Error( "Unknown operation mode \"{0}\" detected for TPS system {1} #{2}", operationMode, System.name, System.id );
            }
        }

        /// <summary>
        /// Turns the device's local clock reading into UTC without knowing its time zone. The gap
        /// to the local UTC clock is rounded to the nearest 30 minutes and taken as the zone
        /// offset, so real clock drift is kept. Example: the device reads 14:31:10 while UtcNow is
        /// 12:30:55. The gap is 7215 s, 7215 / 1800 ≈ 4.008 rounds to 4, giving 7200 s, and the
        /// result is 12:31:10 UTC.
        /// </summary>
        private DateTime CurrentSystemTimeInUtc( XPathNavigator deviceNav )
        {
            // Assume in UTC, adjust to the TPS local timezone offset
            // Assume that the TPS local timezone offset is a multiple of 30 minutes
            var systemTime = DateTime.Parse((string)CodianRemote.GetApiResponseValue( deviceNav, "currentTime", typeof(DateTime) ) );
            var utcTime = DateTime.UtcNow;
            var offSet = systemTime - utcTime;
            // Rounding a midpoint away from zero means a gap of exactly 45 minutes (1.5
            // half-hours) counts as one hour.
            var halfHourSecs = (int)( Math.Round( offSet.TotalSeconds / 1800.0, MidpointRounding.AwayFromZero ) * 1800.0 );
            offSet = new TimeSpan( 0, 0, halfHourSecs );
            // The kind is set to Utc so later comparisons and serialization treat the value as
            // UTC.
            return  DateTime.SpecifyKind( systemTime - offSet, DateTimeKind.Utc );
        }

        /// <summary>
        /// Applies any mode change first, so the state reset happens before new data is merged. It
        /// reads the device time once for every participant in this poll, then dispatches on mode.
        /// It returns true only when conferences left the active set, and false for an unknown
        /// mode.
        /// </summary>
        private bool QueryActiveVmrs( XPathNavigator systemNav, XPathNavigator deviceNav )
        {
            var operationMode = (string) CodianRemote.GetApiResponseValue( systemNav, "operationMode", typeof(string) );
            ProcessOperationMode( operationMode );

            var currentSystemTime = CurrentSystemTimeInUtc( deviceNav );

            if ( ModeStandalone.Equals( _operationMode ) )
            {
                return QueryActiveVmrsStandalone( currentSystemTime );
            }
            
            if ( ModeFlexible.Equals( _operationMode ) )
            {
                return QueryActiveVmrsFlexible( currentSystemTime );
            }
            
            return false;
        }

        /// <summary>
        /// Merges one standalone poll into _allVmrs, _activeVmrIds and _activeParticipants. It
        /// walks every active conference with an id, then that conference's statuses, then the
        /// participants whose call state counts as connected. New participants are added everywhere
        /// and existing ones updated in place, and changed conferences are marked for the next
        /// delta. Afterwards, conferences and participants not seen in this poll are pruned. It
        /// returns true when any conference left _activeVmrIds.
        /// </summary>
        private bool QueryActiveVmrsStandalone( DateTime currentSystemTime )
        {
            var currentVmrIds = new HashSet<string>();
            var currentVmrParticipantIds = new Dictionary<string, HashSet<string>>();

            var activeConferences = GetActiveConferences();

            foreach ( var conferences in activeConferences )
            {
                foreach ( XPathNavigator conf in SelectConferences( conferences ) )
                {
                    var vmrId = (string) GetApiConferenceValue( conf, "conferenceGUID", typeof(string) );

                    if ( string.IsNullOrEmpty( vmrId ) )
                    {
                        continue;
                    }

                    var active = (bool?) GetApiConferenceValue( conf, "active", typeof(bool) );

                    if ( active == null || !active.Value )
                    {
                        // inactive conference
                        continue;
                    }

                    // The stored object is reused so its participant list and start time carry
                    // over from earlier polls.
                    var vmr = _allVmrs.ContainsKey( vmrId ) ? _allVmrs[ vmrId ] : new Vmr { Id = vmrId };

                    var vmrName = (string) GetApiConferenceValue( conf, "conferenceName", typeof(string) );
                    var vmrAlias = (string) GetApiConferenceValue( conf, "numericID", typeof(string) );                 

                    // The VMR's own start time is passed back in, so here only alias and name can
                    // register a change. Start time is driven by participants instead.
                    if ( UpdateVmr( ref vmr, vmrAlias, vmrName, vmr.StartTime ) && _activeVmrIds.Contains( vmrId ) )
                    {
                        // Update for delta if old vmr became active, hasChanges != detected due to new vmr will cause duplicate HSET operation.
                        lock ( _deltaActiveVmrIds )
                        {
                            _deltaActiveVmrIds.Add( vmrId );
                        }
                    }

                    // Recorded in currentVmrIds even when no participant qualifies, so a listed
                    // but empty conference is kept in _allVmrs.
                    _allVmrs[ vmrId ] = vmr;
                    currentVmrIds.Add( vmrId );

                    var conferenceStatuses = GetConferenceStatuses( vmrId );

                    foreach ( var status in conferenceStatuses )
                    {
                        var statusVmrId = (string) GetApiResponseValue( status, "conferenceGUID", typeof(string) );

                        // Statuses for other conferences are skipped, so only participants of this
                        // conference are merged into it.
                        if ( !vmrId.Equals( statusVmrId ) )
                        {
                            continue;
                        }

                        foreach ( XPathNavigator partNav in SelectParticipantList( status ) )
                        {
                            var callState = (int?) GetApiParticipantValue( partNav, "callState", typeof(int) );

                            // seen guest passwords not required screen - type 3
                            if ( callState == null || callState == 0 || callState == 3 || callState == 1 )
                            {
                                // not active participant calls
                                continue;
                            }

                            var partId = (string) GetApiParticipantValue( partNav, "participantGUID", typeof(string) );

                            if ( string.IsNullOrEmpty( partId ) )
                            {
                                continue;
                            }

                            var callProtocol = (string) GetApiParticipantValue( partNav, "callProtocol", typeof(string) );
                            var remoteAddr = (string) GetApiParticipantValue( partNav, "address", typeof(string) );
                            var name = remoteAddr;
                            // Bandwidth is scaled by 1000, so 768 becomes 768000. A missing value
                            // stays null because the multiplication is lifted over int?.
                            var bitrate = (int?) GetApiParticipantValue( partNav, "callBandwidth", typeof(int) ) * 1000;
                            var callDuration = (int?) GetApiParticipantValue( partNav, "callDuration", typeof(int) ); // in seconds
                            // The start is the device time minus the call duration: 125 s at
                            // 10:00:00 gives 09:57:55. A missing duration gives the current device
                            // time.
                            var callStartTime = currentSystemTime.AddSeconds( callDuration == null ? 0 : -1 * (int) callDuration );
                            var partHasChanges = false;

                            lock ( _activeParticipants )
                            {
                                if ( !_activeParticipants.ContainsKey( partId ) )
                                {
                                    // new participants      
                                    var part = new Participant
                                    {
                                        Id = partId,
                                        BitRate = bitrate,
                                        Name = name,
                                        Protocol = callProtocol,
                                        RemoteAddress = remoteAddr,
                                        StartTime = callStartTime
                                    };

                                    Logger.Debug( "New participant \"{0}\" detected in active VMR \"{1}\", TPS system {2} #{3}", part.Name, vmr.Name, System.name, System.id );

                                    // Add new participants to VMR
                                    vmr.AddParticipant( part );

                                    // Add new participants for active data tracking
                                    _activeParticipants.Add( partId, part );

                                    // Track new participants to participant refresh data
                                    _participants.Add( partId, part );

                                    // Fix null conference start time or update for soon participants                                   
                                    if ( !vmr.StartTimeSet || callStartTime < vmr.StartTime )
                                    {
                                        // The conference start becomes the earliest start among
                                        // its newly seen participants. StartTimeSet is reset when
                                        // the conference empties, so a later call starts the clock
                                        // again.
                                        vmr.StartTimeSet = true;
                                        vmr.StartTime = callStartTime;
                                    }

                                    partHasChanges = true;
                                }
                                else
                                {
                                    // participants memory reuse, over-written params                     
                                    var part = _activeParticipants[ partId ];

                                    // Start times are recomputed every poll from device time and
                                    // duration. The DateTime overload therefore allows 5 seconds
                                    // of difference before it counts as a change.
                                    if ( UpdateParticipant( ref part, bitrate, name, callProtocol, remoteAddr, callStartTime ) )
                                    {
                                        partHasChanges = true;
                                    }
                                }
                            }

                            // Add new active vmr
                            partHasChanges = _activeVmrIds.Add( vmrId ) || partHasChanges;

                            // Track active participant in vmr
                            if ( !currentVmrParticipantIds.ContainsKey( vmrId ) )
                            {
                                currentVmrParticipantIds[ vmrId ] = new HashSet<string>();
                            }

                            // Poll-local record of which participants each conference actually
                            // reported; the pruning loops below compare against it.
                            currentVmrParticipantIds[ vmrId ].Add( partId );

                            // partHasChanges also becomes true when the HashSet.Add above first
                            // puts the conference in _activeVmrIds, so a newly active conference
                            // enters the delta set.
                            if ( partHasChanges )
                            {
                                // Update for delta
                                lock ( _deltaActiveVmrIds )
                                {
                                    _deltaActiveVmrIds.Add( vmrId );
                                }
                            }
                        }
                    }
                }
            }

            // Remove inactive vmr from the reporting active vmr list
            foreach ( var vmr in _allVmrs.Values.ToList() )
            {
                // A conference missing from this poll's listing is dropped from _allVmrs, and its
                // participants leave _activeParticipants and stop being refreshed. Its id is pruned
                // from _activeVmrIds in the next loop, which reports the drop.
                if ( !currentVmrIds.Contains( vmr.Id ) )
                {
                    Logger.Debug( "VMR \"{0}\" remove detected from TPS system {1} #{2}", vmr.Name, System.name, System.id );

                    foreach ( var part in vmr.Participants.ToList() )
                    {
                        Logger.Debug( "Participant \"{0}\" remove detected from ended VMR \"{1}\", TPS system {2} #{3}", part.Name, vmr.Name, System.name, System.id );
                        lock ( _activeParticipants )
                        {
                            _activeParticipants.Remove( part.Id );
                            // The refresh collection drops the participant together with
                            // _activeParticipants, under the same lock, so no diagnostics request
                            // is issued for a participant that is no longer tracked.
                            _participants.Remove( part.Id );
                        }
                    }

                    _allVmrs.Remove( vmr.Id );
                }
            }

            // Remove inactive participants from the reporting element
            var hasChanges = false;

            // Second pruning pass. An id whose conference left _allVmrs is dropped, which forces a
            // key frame. A remaining conference loses participants not reported in this poll. If
            // some stay, it goes into the delta. If none stay, it leaves _activeVmrIds and also
            // forces a key frame. Example: a conference had A and B and only A was reported, so B
            // is removed and the conference is marked for delta.
            foreach ( var vmrId in _activeVmrIds.ToList() )
            {
                if ( !_allVmrs.ContainsKey( vmrId ) )
                {
                    _activeVmrIds.Remove( vmrId );
                    hasChanges = true;
                }
                else
                {
                    var vmr = _allVmrs[ vmrId ];

                    foreach ( var part in vmr.Participants.ToList() )
                    {
                        var partId = part.Id;

                        if ( !currentVmrParticipantIds.ContainsKey( vmrId ) || !currentVmrParticipantIds[ vmrId ].Contains( partId ) )
                        {
                            Logger.Debug( "Participant \"{0}\" remove detected from VMR \"{1}\", TPS system {2} #{3}", part.Name, vmr.Name, System.name, System.id );

                            lock ( _activeParticipants )
                            {
                                _activeParticipants.Remove( partId );
                                vmr.RemoveParticipant( partId );
                                _participants.Remove( partId );
                            }

                            if ( vmr.NumOfParticipants > 0 )
                            {
                                // Update for delta if active vmr's participant removed, if active vmr removed, just make full HMRESET
                                lock ( _deltaActiveVmrIds )
                                {
                                    _deltaActiveVmrIds.Add( vmrId );
                                }
                            }
                        }
                    }

                    // An empty conference stays in _allVmrs while the device still lists it, but
                    // it leaves the reported set. Resetting StartTimeSet lets the next arrival set
                    // a fresh start time.
                    if ( vmr.NumOfParticipants == 0 )
                    {
                        _activeVmrIds.Remove( vmrId );
                        vmr.StartTimeSet = false;
                        hasChanges = true;
                    }
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// Merges one flexible poll in three passes. First, listed active conferences with
        /// participants are added to or updated in _activeVmrs, with a status request each for the
        /// start time. Next, every connected participant is checked against its call status before
        /// being added or updated. Last, participants not confirmed are pruned, and conferences
        /// left empty are removed. It returns true when any conference was removed.
        /// </summary>
        private bool QueryActiveVmrsFlexible( DateTime currentSystemTime )
        {
            var activeConferences = GetFlexActiveConferences();

            foreach ( var conferences in activeConferences )
            {
                foreach ( XPathNavigator conf in SelectConferences( conferences ) )
                {
                    var vmrId = (string) GetApiConferenceValue( conf, "conferenceID", typeof(string) );

                    if ( string.IsNullOrEmpty( vmrId ) )
                    {
                        continue;
                    }

                    var numParticipants = (int?) GetApiConferenceValue( conf, "numParticipants", typeof(int) );

                    // Conferences reporting no participants never enter _activeVmrs, so
                    // participants that point at them are skipped below.
                    if ( numParticipants == null || numParticipants <= 0 )
                    {
                        continue;
                    }

                    var active = (bool?) GetApiConferenceValue( conf, "active", typeof(bool) );

                    if ( active == null || !active.Value )
                    {
                        // inactive conference
                        continue;
                    }

                    var vmr = _activeVmrs.ContainsKey( vmrId ) ? _activeVmrs[ vmrId ] : new Vmr { Id = vmrId };

                    var vmrName = (string) GetApiConferenceValue( conf, "conferenceName", typeof(string) );                    
                    var vmrAlias = vmrName;
                    
                    var status = XPathUtil.Load( Collector.Remote.FlexConferenceStatus( vmrId ) );
                    var startSeconds = (int?) GetApiResponseValue( status, "startTime", typeof(int) );
                    // The status startTime is added to the device's UTC time as a signed number of
                    // seconds. A missing value yields the current device time.
                    var startTime = currentSystemTime.AddSeconds( startSeconds == null ? 0 : startSeconds.Value );

                    // A freshly created VMR has no name and a default start time, so its first
                    // update always reports a change and the new conference enters the delta set.
                    if ( UpdateVmr( ref vmr, vmrAlias, vmrName, startTime ) )
                    {
                        lock ( _deltaActiveVmrIds )
                        {
                            _deltaActiveVmrIds.Add( vmrId );
                        }
                    }

                    _activeVmrs[ vmrId ] = vmr;
                }
            }

            var currentVmrParticipantIds = new Dictionary<string, HashSet<string>>();
            var activeParticipants = GetFlexActiveParticipants();

            foreach ( var participants in activeParticipants )
            {
                foreach ( XPathNavigator partNode in SelectParticipants( participants ) )
                {
                    var connectionState = (string) GetApiParticipantValue( partNode, "connectionState", typeof(string) );
                    
                    if ( "connected" != connectionState )
                    {
                        continue;
                    }

                    var vmrId = (string) GetApiParticipantValue( partNode, "conferenceID", typeof(string) );

                    if ( string.IsNullOrEmpty( vmrId ) )
                    {
                        continue;
                    }

                    // This also covers participants of conferences skipped above for having no
                    // participants or being inactive.
                    if ( !_activeVmrs.ContainsKey( vmrId ) )
                    {
                        Logger.Warn( "Participant found with invalid VMR ID for TPS system {0} #{1}", System.name, System.id );
                        continue;
                    }

                    var partId = (string) GetApiParticipantValue( partNode, "participantID", typeof(string) );

                    if ( string.IsNullOrEmpty( partId ) )
                    {
                        continue;
                    }

                    var name = (string) GetApiParticipantValue( partNode, "displayName", typeof(string) );
                    var callId = (string) GetApiParticipantValue( partNode, "calls/array/callID", typeof(string) );

                    // One call-status request is made per connected participant. Its participant,
                    // call and conference ids must all match what the participant listing said,
                    // otherwise the participant is not counted in this poll.
                    var callStatus = XPathUtil.Load( Collector.Remote.FlexCallStatus( callId ) );
                    var statusParticipantId = (string) GetApiResponseValue( callStatus, "participantID", typeof(string) );

                    if ( !partId.Equals( statusParticipantId ) )
                    {
                        continue;
                    }

                    var statusCallId = (string) GetApiResponseValue( callStatus, "callID", typeof(string) );

                    if ( !callId.Equals( statusCallId ) )
                    {
                        continue;
                    }

                    var statusVmrId = (string) GetApiResponseValue( callStatus, "conferenceID", typeof(string) );   
                    
                    if ( !vmrId.Equals( statusVmrId ) )
                    {
                        continue;
                    }

                    var callState = (string) GetApiResponseValue( callStatus, "callState", typeof(string) );
                    
                    if ( !"callStateConnected".Equals( callState ) )
                    {
                        // not active participant calls
                        continue;
                    }

                    var txBandwidth = (int?) GetApiResponseValue( callStatus, "txBandwidth", typeof(int) );
                    // Bandwidth is used as reported here, without the ×1000 scaling applied in
                    // standalone mode.
                    var bitrate = txBandwidth;
                    var remoteAddr = (string) GetApiResponseValue( callStatus, "address", typeof(string) );
                    var callProtocol = (string) GetApiResponseValue( callStatus, "protocol", typeof(string) );
                    var callDuration = (int?) GetApiResponseValue( callStatus, "duration", typeof(int) ); // in seconds
                    var callStartTime = currentSystemTime.AddSeconds( callDuration == null ? 0 : -1 * (int) callDuration );
                    var partHasChanges = false;

                    // Unlike standalone mode, a new participant here does not change the
                    // conference start time, which comes only from the conference status.
                    lock ( _activeParticipants )
                    {
                        if ( !_activeParticipants.ContainsKey( partId ) )
                        {
                            // new participants      
                            var part = new Participant
                            {
                                Id = partId,
                                BitRate = bitrate,
                                Name = name,
                                Protocol = callProtocol,
                                RemoteAddress = remoteAddr,
                                StartTime = callStartTime
                            };

                            Logger.Debug( "New participant \"{0}\" detected in active VMR \"{1}\", TPS system {2} #{3}", part.Name, _activeVmrs[vmrId].Name, System.name, System.id );

                            // Add new participants to VMR
                            _activeVmrs[ vmrId ].AddParticipant( part );

                            // Track new participants to participant refresh data
                            _participants.Add( partId, part );

                            // Add new participants for active data tracking
                            _activeParticipants.Add( partId, part );

                            partHasChanges = true;
                        }
                        else
                        {
                            // participants memory reuse, over-written params                     
                            var part = _activeParticipants[ partId ];

                            if ( UpdateParticipant( ref part, bitrate, name, callProtocol, remoteAddr, callStartTime ) )
                            {
                                partHasChanges = true;
                            }
                        }
                    }

                    if ( !currentVmrParticipantIds.ContainsKey( vmrId ) )
                    {
                        currentVmrParticipantIds[ vmrId ] = new HashSet<string>();                        
                    }

                    currentVmrParticipantIds[ vmrId ].Add( partId );

                    if ( partHasChanges )
                    {
                        // Update for delta
                        lock ( _deltaActiveVmrIds )
                        {
                            _deltaActiveVmrIds.Add( vmrId );
                        }
                    }
                }
            }

            // Set only when a conference is removed. Participant removals from conferences that
            // keep others go through the delta set instead.
            var hasChanges = false;

            foreach ( var vmrId in _activeVmrs.Keys.ToList() )
            {
                var vmr = _activeVmrs[ vmrId ];

                foreach ( var part in vmr.Participants.ToList() )
                {
                    var partId = part.Id;

                    // A participant counts only if this poll confirmed it for this conference, so
                    // failing any call-status check above leads to its removal.
                    if ( !currentVmrParticipantIds.ContainsKey( vmrId ) || !currentVmrParticipantIds[ vmrId ].Contains( partId ) )
                    {
                        Logger.Debug( "Participant \"{0}\" remove detected from VMR \"{1}\", TPS system {2} #{3}", part.Name, vmr.Name, System.name, System.id );

                        lock ( _activeParticipants )
                        {
                            _activeParticipants.Remove( partId );
                            vmr.RemoveParticipant( partId );
                            _participants.Remove( partId );
                        }

                        if ( vmr.NumOfParticipants > 0 )
                        {
                            // Update for delta if active vmr's participant removed, if active vmr removed, just make full HMRESET
                            lock ( _deltaActiveVmrIds )
                            {
                                _deltaActiveVmrIds.Add( vmrId );
                            }
                        }
                    }
                }

                // A conference whose tracked participants are all gone is removed at once, and the
                // returned true forces a key frame.
                if ( vmr.NumOfParticipants == 0 )
                {
                    _activeVmrs.Remove( vmrId );
                    hasChanges = true;
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// Each update call is placed before ||, so all three fields are always assigned even after
        /// a change has been found. Reversing the operands would short-circuit and skip the
        /// remaining updates. StartTime is a DateTime, so it goes through the 5-second overload.
        /// </summary>
        private bool UpdateVmr( ref Vmr vmr, string alias, string name, DateTime startTime )
        {
            var hasChanges = UpdateField( ref vmr.Alias, alias );
            hasChanges = UpdateField( ref vmr.Name, name ) || hasChanges;
            hasChanges = UpdateField( ref vmr.StartTime, startTime ) || hasChanges;
            return hasChanges;
        }

        /// <summary>
        /// Same pattern as UpdateVmr: every field is overwritten and the result is true if any of
        /// them differed. The start time uses the 5-second tolerance.
        /// </summary>
        private bool UpdateParticipant( ref Participant part, int? bitrate, string name, string protocol, string remoteAddr, DateTime startTime )
        {
            var hasChanges = UpdateField( ref part.BitRate, bitrate );
            hasChanges = UpdateField( ref part.Name, name ) || hasChanges;
            hasChanges = UpdateField( ref part.Protocol, protocol ) || hasChanges;
            hasChanges = UpdateField( ref part.RemoteAddress, remoteAddr ) || hasChanges;
            hasChanges = UpdateField( ref part.StartTime, startTime ) || hasChanges;
            return hasChanges;
        }

        /// <summary>
        /// The static object.Equals treats two nulls as equal and a null against a value as
        /// different, so a nullable bitrate going from null to null is not a change. The field is
        /// assigned whether or not it changed.
        /// </summary>
        private bool UpdateField<T>( ref T field, T value )
        {
            var hasChanges = !Equals( field, value );

            field = value;

            return hasChanges;
        }

        /// <summary>
        /// Uses the absolute difference and an inclusive bound: 10:00:00 against 10:00:05 is within
        /// five seconds, 10:00:06 is not.
        /// </summary>
        private bool DateTimeWithinInterval( DateTime d1, DateTime d2, TimeSpan interval )
        {
            var delta = ( d1 - d2 ).Duration();
            return delta <= interval;
        }

        /// <summary>
        /// Chosen over the generic overload for DateTime arguments. The stored value is replaced on
        /// every call, so each comparison is against the previous poll's value rather than the
        /// first one seen.
        /// </summary>
        private bool UpdateField( ref DateTime field, DateTime value )
        {
            // Just 5 seconds precision due to XMLRPC API issue                        
            var hasChanges = !DateTimeWithinInterval( field, value, _fiveSeconds );

            field = value;

            return hasChanges;
        }

        /// <summary>
        /// A missing channel is created from the values and always counts as a change. An existing
        /// channel has every field overwritten, and its packet-loss figures are updated from the
        /// error and total counts. The channel's own IsStatChanged then decides whether the
        /// participant is marked. Integer counts are widened to double? when passed in.
        /// </summary>
        private bool UpdateChannel( ref Channel channel, int? bitRate, string codec, double? framerate, int? jitter, string resolution, double? packetsError, double? packetsTotal )
        {
            if ( channel == null )
            {
                channel = new Channel
                {
                    BitRate = bitRate,
                    Codec = codec,
                    FrameRate = framerate,
                    Jitter = jitter,
                    Resolution = resolution,
                };

                channel.UpdatePacketLoss( packetsError, packetsTotal );

                // for new participant, let update kick in.
                return true;
            }

            channel.BitRate = bitRate;
            channel.Codec = codec;
            channel.FrameRate = framerate;
            channel.Jitter = jitter;
            channel.Resolution = resolution;
            channel.UpdatePacketLoss( packetsError, packetsTotal );

            return channel.IsStatChanged;
        }

        /// <summary>
        /// Reports a change only when a channel existed before. A stream that stays absent does not
        /// mark its conference on every payload.
        /// </summary>
        private bool UpdateNullChannel( ref Channel channel )
        {
            var hasChanges = channel != null;
            channel = null;
            return hasChanges;
        }
    }
}
