using System;
using System.Linq;
using NLog;
using NLog.Targets;

namespace Sellano.Common
{
    /// <summary>
    /// NLog target that sends log records to the server: each record carries the CurrentContext
    /// of the thread that logged it (the id of the system being worked on) and goes through
    /// AsyncLogger to its Sink. SellanoApplication.OnAppStart registers it for every logger at
    /// every level; the target itself passes a record when its level is at least the one set by
    /// SetLevel (Info until the server sets one), or when its logger is selected by
    /// SetSelectiveTracing.
    /// </summary>
    [Target("ServerLogging")]
    public sealed class ServerLoggingTarget : TargetWithLayout
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [ThreadStatic]
        private static object _currentContext;

        private static volatile LogLevel _minLevel = LogLevel.Info;
        private static volatile string[] _tracedLoggers = new string[0];

        public ServerLoggingTarget()
        {
            Layout = "${message}${onexception:inner=\\: ${exception:format=message}}";
        }

        /// <summary>
        /// The logging context of this thread only (a boxed system id, or null); callers save
        /// and restore it around the work for one system.
        /// </summary>
        public static object CurrentContext
        {
            get { return _currentContext; }
            set { _currentContext = value; }
        }

        /// <summary>
        /// Sets the lowest level passed to the server from an NLog level name ("Trace" ... "Off",
        /// any case). A null or unknown name leaves the level as it is.
        /// </summary>
        public static void SetLevel(string level)
        {
            try
            {
                _minLevel = LogLevel.FromString(level);
            }
            catch (ArgumentException)
            {
                Logger.Warn("Unknown logging level '{0}'; the server logging level stays {1}", level, _minLevel);
            }
        }

        /// <summary>
        /// Selects loggers whose records all go to the server, from Trace up, whatever SetLevel
        /// says: a comma-separated list of logger names, each also selecting the loggers below
        /// it ("Sellano.vAnalytics.RealTime" selects "Sellano.vAnalytics.RealTime.PexipRealTimeCollector").
        /// Null or empty selects none.
        /// </summary>
        public static void SetSelectiveTracing(string spec)
        {
            _tracedLoggers = (spec ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        protected override void Write(LogEventInfo logEvent)
        {
            // What the sink logs while it delivers would otherwise come back to it.
            if (!IsPassed(logEvent) || AsyncLogger.Instance.IsDeliveryThread)
            {
                return;
            }
            AsyncLogger.Instance.Enqueue(new LogMessage(logEvent.Level.Name, RenderLogEvent(Layout, logEvent), logEvent.TimeStamp, _currentContext));
        }

        private static bool IsPassed(LogEventInfo logEvent)
        {
            if (logEvent.Level >= _minLevel)
            {
                return true;
            }
            string name = logEvent.LoggerName ?? string.Empty;
            return _tracedLoggers.Any(t => name == t || name.StartsWith(t + ".", StringComparison.Ordinal));
        }
    }
}
