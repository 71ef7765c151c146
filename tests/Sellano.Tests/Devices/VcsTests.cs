using System;
using System.Linq;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// VCS Control (system vcs1 of stubs/BackendServer/data-vcs) against the device stand-in with
    /// stubs/DeviceServer/data/vcs. Its clock is two hours ahead of UTC (SystemTime vs LocalTime).
    /// </summary>
    [Collection("Backend")]
    public class VcsTests : IDisposable
    {
        private readonly DeviceFamily _vcs;

        public VcsTests(BackendFixture backend)
        {
            _vcs = new DeviceFamily(backend, "vcs");
        }

        [Fact]
        public void StatusUploadsStatusAndConfiguration()
        {
            // Polling the status yields two documents: the status itself, and the configuration
            // under the status:configuration name.
            _vcs.Collector<VcsStatusCollector>("VCS").Poll();

            var docs = _vcs.Uploaded("documents", 2);
            Assert.Contains(docs, d => d.Contains("<name>vcs1:status</name>") && d.Contains("<ResourceUsage>"));
            Assert.Contains(docs, d => d.Contains("<name>vcs1:status:configuration</name>") && d.Contains("<Zones>"));
        }

        [Fact]
        public void HistoryUploadsEntriesInUtcThenResumesFromTheLastDocument()
        {
            _vcs.Collector<VcsHistoryCollector>("VCS").Poll();
            var docs = _vcs.Uploaded("documents", 3);
            // The call mark is written in UTC with a Z suffix, even though the Calls element
            // records the device's two-hour offset.
            Assert.Contains(docs, d => d.Contains("vcs1:history:Calls") && d.Contains("CallTimeMark=2024-05-02T09:45:00.0000000Z;") &&
                d.Contains("<Calls utcOffset=\"02:00:00\">") && d.Contains("6b2f0e20"));
            Assert.Contains(docs, d => d.Contains("vcs1:history:Searches") && d.Contains("SearchTimeMark=2024-05-02T06:59:58.0000000Z;"));

            // a new collector, as after a restart: the marks come from the last document, nothing is newer
            _vcs.Collector<VcsHistoryCollector>("VCS").Poll();
            var last = _vcs.Uploaded("documents", 4).Last();
            Assert.Contains("<name>vcs1:history:empty</name>", last);
            // The empty document still carries all three marks (call, registration, then search),
            // each ending with a semicolon. A later start can resume from them.
            Assert.Contains("CallTimeMark=2024-05-02T09:45:00.0000000Z;RegTimeMark=2024-05-02T06:00:00.0000000Z;SearchTimeMark=2024-05-02T06:59:58.0000000Z;", last);
        }

        [Fact]
        public void RealTimeUploadsCallsAndReportsAliasPresence()
        {
            // Presence tracking is turned on before the collector exists, ahead of the poll whose
            // endpoint frames are checked below.
            _vcs.TrackPresence();
            using (var rt = RealTimeCollectorFactory.CreateCollectorsForSystem(_vcs.System("VCS")).Single())
            {
                rt.Poll();
            }

            var frames = _vcs.Uploaded("realtime", 2, "*-system.json");
            Assert.Contains(frames, f => f.Contains("detail-key") && f.Contains("\"SourceAlias\":\"sip:room1@example.test\"") &&
                f.Contains("\"Bitrate\":1920000") && f.Contains("\"StartTime\":\"2024-05-02T12:05:10+02:00\""));
            // The system frame reports the Control type, an NTCallNow of 1 and the registration
            // limit.
            Assert.Contains(frames, f => f.Contains("\"VcsType\":\"Control\"") && f.Contains("\"NTCallNow\":1") && f.Contains("\"RegLimit\":2500"));
            // room1 and room2 are in the call, 4003 (endpoint 3) is registered over H.323
            Assert.NotEmpty(_vcs.Uploaded("realtime", 0, "*-endpoint.json", f => f.Contains("{\"id\":1,\"status\":\"InCall\"}")));
            Assert.NotEmpty(_vcs.Uploaded("realtime", 0, "*-endpoint.json", f => f.Contains("{\"id\":3,\"status\":\"Registered\"}")));
        }

        [Theory]
        [InlineData("VCS", true)]
        [InlineData("VCSX", false)] // the device reports Expressway False
        public void TestConnectionChecksTheDeviceType(string type, bool ok)
        {
            var system = _vcs.System("VCS");
            // The configured type is overwritten on the system object, so the connection test
            // compares it with the type the device reports.
            system.type = type;

            Assert.Equal(ok, CollectorFactory.TestConnectionToSystem(system).Status);
        }

        public void Dispose()
        {
            _vcs.Dispose();
        }
    }
}
