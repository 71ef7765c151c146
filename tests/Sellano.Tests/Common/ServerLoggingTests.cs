using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using NLog.Config;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    // with the collector's tests, whose log records would reach this test's sink
    [Collection("Backend")]
    public class ServerLoggingTests
    {
        private class Sink : ILogSink
        {
            public readonly List<LogMessage> Messages = new List<LogMessage>();

            public void WriteLog(LogMessage[] messages)
            {
                lock (Messages) { Messages.AddRange(messages); }
            }
        }

        private static List<LogMessage> Collect(string level, string tracing, Action log)
        {
            // The order of the service: its own configuration first, then MainJob's OnAppStart.
            LogManager.Configuration = new LoggingConfiguration();
            SellanoApplication.OnAppStart();
            ServerLoggingTarget.SetLevel(level);
            ServerLoggingTarget.SetSelectiveTracing(tracing);
            var sink = new Sink();
            AsyncLogger.Instance.Sink = sink;
            log();
            Assert.True(AsyncLogger.Instance.Flush(TimeSpan.FromSeconds(10)));
            return sink.Messages;
        }

        [Fact]
        public void RecordsReachTheSinkWithTheirThreadContext()
        {
            var logger = LogManager.GetLogger("Tests.Pipeline");
            var messages = Collect("Info", null, () =>
            {
                ServerLoggingTarget.CurrentContext = 42L;
                logger.Info("polling {0}", "mcu1");
                logger.Debug("below the level");
                var other = new Thread(() => { ServerLoggingTarget.CurrentContext = 7L; logger.Error(new InvalidOperationException("boom"), "failed"); });
                other.Start();
                other.Join();
                ServerLoggingTarget.CurrentContext = null;
                logger.Warn("no system");
            });
            Assert.Equal(new[] { "Info|polling mcu1|42", "Error|failed: boom|7", "Warn|no system|" },
                messages.Select(m => m.Type + "|" + m.Message + "|" + m.Context));
        }

        [Fact]
        public void LevelAndSelectiveTracingChooseWhatIsSent()
        {
            var traced = LogManager.GetLogger("Tests.Traced.Collector");
            var nearName = LogManager.GetLogger("Tests.TracedX");
            var plain = LogManager.GetLogger("Tests.Plain");
            var messages = Collect("Warn", "Other, Tests.Traced", () =>
            {
                ServerLoggingTarget.SetLevel("no such level");
                traced.Trace("traced");
                nearName.Info("near name");
                plain.Info("plain info");
                plain.Error("plain error");
                ServerLoggingTarget.SetSelectiveTracing(null);
                traced.Debug("no longer traced");
            });
            Assert.Equal(new[] { "traced", "plain error" }, messages.Select(m => m.Message).Where(m => !m.StartsWith("Unknown")));
        }
    }
}
