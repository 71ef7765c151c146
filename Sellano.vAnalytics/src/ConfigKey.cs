/*
 * Holds the exact string keys under which settings are looked up, as public const fields of one
 * internal class, so every reader names a setting through a shared symbol rather than repeating
 * the literal. Because the fields are const, the compiler copies each value into every place in
 * this assembly that uses it. Changing a value therefore changes the key every reader asks for,
 * and settings stored under the old text stop matching. Most keys share a dotted "van." prefix
 * grouped by source, but a few use other prefixes and must be spelled exactly as shown.
 */
namespace Sellano.vAnalytics
{
    /// <summary>
    /// Constants for keys used when reading configuration settings
    /// </summary>
    internal class ConfigKey
    {
        /// <summary>
        /// Unlike most keys here it has no "van." prefix, so the stored setting name must be
        /// exactly "windows.tz.id".
        /// </summary>
        public const string TimeZoneId = "windows.tz.id";
        /// <summary>
        /// The three URL keys differ only in their middle segment and all end in ".url", so a
        /// one-segment slip makes a lookup read a different endpoint setting.
        /// </summary>
        public const string ReceiverUrl = "van.adr.url";
        public const string ReportServerUrl = "van.rpt.url";
        public const string RealTimeReceiverUrl = "van.rdr.url";
        public const string RealTimePollingEnabled = "van.rdr.enabled";
        /// <summary>
        /// Units are carried in the key text: this interval is in milliseconds, while the key-frame
        /// interval on the next line is in seconds.
        /// </summary>
        public const string RealTimePollingIntervalMs = "van.rdr.intervalMs";
        public const string RealTimeKeyFrameIntervalSecs = "van.rdr.keyFrame.intervalSec";
        /// <summary>
        /// This key and the next one share no segment with the real-time "van.rdr." keys above, so
        /// each polling switch is read and set on its own.
        /// </summary>
        public const string PollingEnabled = "van.polling.enabled";
        public const string ParallelPolling = "van.parallel.polling";
        public const string CustomDataPath = "van.customData.path";
        /// <summary>
        /// Both cycle keys end in ".pollingCycle" but sit under different middle segments, so the
        /// two cycles are configured independently.
        /// </summary>
        public const string CustomDataPollingCycle = "van.customData.pollingCycle";
        public const string AppsDataPollingCycle = "van.appsData.pollingCycle";
        public const string AllowableSystemTypes = "van.allowable.system.types";
        public const string ProxyBypassList = "van.proxy.bypass.list";
        public const string CustomCollectorAssembly = "van.custom.collector.assembly";
        public const string ExtraConfigAttributes = "van.extra.config";
        // HTTP Post Listener
        public const string HttpListenerPort = "van.http.listener.port";
        /// <summary>
        /// The listener port and the address are two separate keys, so one can be set without the
        /// other.
        /// </summary>
        public const string HttpListenerIpAddress = "van.http.listener.address";
        // External FTP Import
        public const string ExtFtpEnabled = "van.ext.ftp.enabled";
        /// <summary>
        /// Host, user, password, secure flag and both paths each have a separate key under the
        /// "van.ext.ftp." prefix.
        /// </summary>
        public const string ExtFtpHost = "van.ext.ftp.host";
        public const string ExtFtpUserName = "van.ext.ftp.user";
        public const string ExtFtpPassword = "van.ext.ftp.pass";
        public const string ExtFtpSecure = "van.ext.ftp.secure";
        public const string ExtFtpPath = "van.ext.ftp.path";
        public const string ExtFtpFileAccessPath = "van.ext.ftp.fileAccessPath";
        // Webex
        public const string WebexNumApiRetries = "van.webex.apiRetries";
        /// <summary>
        /// The extra "user" segment keeps this key apart from QueryPageSize below, so the two page
        /// sizes are set separately.
        /// </summary>
        public const string UserQueryPageSize = "van.webex.user.query.pageSize";
        // Webex API
        public const string QueryPageSize = "van.webex.query.pageSize";
        public const string QueryBatchSize = "van.webex.query.batchSize";
        public const string TimemarkMargin = "van.webex.timemark.margin";
        /// <summary>
        /// Each history key below ends in ".query" and names one session or attendee kind, giving a
        /// separate setting per history type.
        /// </summary>
        public const string RecordHistory = "van.webex.recordHistory.query";
        public const string QueryDateRange = "van.webex.query.dateRange";
        public const string MeetingUsageHistory = "van.webex.meetingHistory.query";
        public const string MeetingAttendeeHistory = "van.webex.attendeeHistory.query";
        public const string EventSessionHistory = "van.webex.eventSessionHistory.query";
        public const string EventAttendeeHistory = "van.webex.eventAttendeeHistory.query";
        public const string SupportSessionHistory = "van.webex.supportSessionHistory.query";
        public const string SupportAttendeeHistory = "van.webex.supportAttendeeHistory.query";
        public const string TrainingSessionHistory = "van.webex.trainingSessionHistory.query";
        public const string TrainingAttendeeHistory = "van.webex.trainingAttendeeHistory.query";
        // Real-time Data Capture
        public const string SystemRtScheduleSqlQuery = "rt.scheduling.query";
        /// <summary>
        /// The real-time capture keys use a bare "rt." prefix without "van.".
        /// </summary>
        public const string SystemRtEnabled = "rt.enabled";
        public const string SystemRtDetailEnabled = "rt.detail.enabled";
        /// <summary>
        /// The refresh interval key carries no unit in its text, unlike the next two, which name
        /// milliseconds and seconds.
        /// </summary>
        public const string SystemRtDetailRefreshInterval = "rt.detail.refresh.interval";
        public const string SystemRtPollIntervalMs = "rt.intervalMs";
        public const string SystemRtMaxDelaySeconds = "rt.maxDelay.seconds";
        // Poll-delta backward limit. In some (Cucm) cases we need to 
        // force the polling to start at some point in time, as opposed
        // to getting the last poll time record from receiver.
        public const string SystemDeltaPollBackwardLimitInDays = "van.poll.delta.backwardLimitInDays";
        // Same as above but set exact start date UTC as opposed to going
        // backwards from current.
        public const string SystemDeltaPollForceStartDateUtc = "van.poll.delta.forceStartDateUtc";
        // force the system to a specific id
        public const string SystemDeltaPollForceId = "van.poll.delta.forceId";
        // Acano specific
        public const string AcanoQueryPagesize = "van.acano.query.pageSize";
        // Dispatch Manager NG
        public const string DmaQueryDateRange = "van.dma.query.dateRange";
        // RPRM Coach Mode Dashboard API access
        public const string RprmDashboardApiEnabled = "van.rprm.dashboard.api.enabled";
        // Polycom PTC Device Integration
        public const string PolycomRedKeyEnabled = "van.polycom.redKey.enabled";
        // Exchange specific
        public const string ExchgPastQueryDays = "van.exchg.backQueryDays";
        /// <summary>
        /// Several of the following keys name their unit in the text (".minutes", ".days"), so a
        /// value must be given in that unit.
        /// </summary>
        public const string ExchgWebServiceUrl = "van.exchg.ewsUrl";
        public const string ExchgVersion = "van.exchg.version";
        public const string ExchgPollBatchSize = "van.exchg.batchSize";
        public const string ExchgQueryPageSize = "van.exchg.queryPageSize";
        public const string ExchgFailurePercentThreshold = "van.exchg.failurePercentThreshold";
        public const string ExchgQueryNumThreads = "van.exchg.queryNumThreads";
        public const string ExchgLogInterval = "van.exchg.logInterval.minutes";
        public const string ExchgThreadExpireInterval = "van.exchg.threadExpireInterval.minutes";
        public const string ExchgQueryInterval = "van.exchg.queryInterval.days";
        public const string ExchgRoomTableEncoding = "van.exchg.table.encoding";
        // sync polycom rooms specific
        public const string ExchgRoomsSyncSchedule = "ExchgRoomsSync.poll.schedule";
        /// <summary>
        /// Both room-sync keys use the "ExchgRoomsSync." prefix rather than "van.", and are stored
        /// under that exact spelling.
        /// </summary>
        public const string ExchgRoomListAddress = "ExchgRoomsSync.poll.roomListAddress";
        // TMS specific
        public const string TmsFutureQueryDays = "van.tms.meetings.futurequerydays";
        // Skype specific
        public const string SkypeFilterStaleCalls = "van.skype.filterstalecalls.minutes";
        // Zoom specific
        public const string ZoomApiOveruseDelayMs = "van.zoom.apiOveruseDelay.ms";
        /// <summary>
        /// The two delay keys end in ".ms", so their values are milliseconds, while the interval
        /// key two lines down is in minutes.
        /// </summary>
        public const string ZoomApiThrottlingDelayMs = "van.zoom.apiThrottlingDelay.ms";
        public const string ZoomApiPageSize = "van.zoom.apiPageSize";
        public const string ZoomApiLogInfoIntervalMinutes = "van.zoom.apiLogInfoInterval.minutes";
        public const string ZoomMaxMeetingsPerDocument = "van.zoom.maxMeetingsPerDocument";
        public const string ZoomMaxWebinarsPerDocument = "van.zoom.maxWebinarsPerDocument";
        /// <summary>
        /// The historical query span and its look-back correction are both counted in days, as
        /// their ".days" suffixes state.
        /// </summary>
        public const string ZoomHistoricalQueryDays = "van.zoom.historicalQuery.days";
        public const string ZoomHistoricalLookBackCorrectionDays = "van.zoom.historicalLookBackCorrection.days";
        // BlueJeans specific
        public const string BlueJeansApiLimit = "van.bjn.apiLimit";
        /// <summary>
        /// The past-query and poll-interval keys in this group are in days, and the time-mark
        /// margin key is separate from the similarly named key in the group above.
        /// </summary>
        public const string BlueJeansPastQueryDays = "van.bjn.pastQueryDays";
        public const string BlueJeansPollBatchSize = "van.bjn.batchSize";
        public const string BlueJeansAppName = "van.bjn.appName";
        public const string BlueJeansPollIntervalDays = "van.bjn.poll.intervalDays";
        public const string BlueJeansTimeMarkMargin = "van.bjn.timemark.margin";
        //CUCM specific
        public const string CucmAllDeviceListener = "allDevicesListener.enabled";
        public const string CucmListPhoneBatchSize = "van.cucm.listphone.batchSize";
        public const string CucmCtiControlledDevices = "van.cucm.ctiControlledDevices";
        /// <summary>
        /// The device, user and other table keys are three separate settings.
        /// </summary>
        public const string CucmDeviceDataTables = "van.cucm.deviceDataTables";
        public const string CucmUserDataTables = "van.cucm.userDataTables";
        public const string CucmOtherDataTables = "van.cucm.otherDataTables";
        public const string CucmEnterpriseWideConfigList = "van.cucm.enterprisewideConfigList";
        public const string CucmSupportedFlags = "van.cucm.supportedFlags";
        /// <summary>
        /// The key text abbreviates the control word differently from the constant name, so the
        /// stored setting must match the string value, not the field name.
        /// </summary>
        public const string CucmUpdateCtlDeviceList = "van.cucm.updateCtrlDeviceList";
        // Configuration Utility Specific
        public const string ConfigUtilityWindowsAuthOptionDisplay = "van.configUtility.db.windowsAuth.display";
    }
}
