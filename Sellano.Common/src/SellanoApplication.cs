using System;
using NLog;
using NLog.Config;

namespace Sellano.Common
{
    /// <summary>
    /// Start and end hooks of a process using this library.
    /// </summary>
    public static class SellanoApplication
    {
        private const string ServerTargetName = "server";

        private static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Adds the ServerLoggingTarget, for every logger at every level, to NLog's current
        /// configuration (the one the program has set up by now, or the one NLog loads from its
        /// config file; a new one when there is none), and applies it to the existing loggers.
        /// </summary>
        public static void OnAppStart()
        {
            LoggingConfiguration config = LogManager.Configuration;
            bool isNew = config == null;
            if (isNew)
            {
                config = new LoggingConfiguration();
            }
            if (config.FindTargetByName(ServerTargetName) == null)
            {
                var target = new ServerLoggingTarget();
                config.AddTarget(ServerTargetName, target);
                config.LoggingRules.Add(new LoggingRule("*", LogLevel.Trace, target));
            }
            if (isNew)
            {
                LogManager.Configuration = config;
            }
            else
            {
                LogManager.ReconfigExistingLoggers();
            }
        }

        /// <summary>
        /// Delivers the log records still queued for the server (waiting at most 10 seconds) and
        /// stops the delivery thread.
        /// </summary>
        public static void OnAppTerminate()
        {
            AsyncLogger.Instance.Flush(FlushTimeout);
            AsyncLogger.Instance.Stop();
        }
    }
}
