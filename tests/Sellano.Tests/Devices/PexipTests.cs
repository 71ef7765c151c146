/*
 * Checks the Pexip CDR log, status and realtime collectors, each test with its own DeviceFamily
 * disposed by its using block. Each test polls once and looks for named documents or frames among
 * the uploads newer than that family's start; the realtime test also reads presence from
 * AliasPresenceManager after TrackPresence.
 */
using System.Linq;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Sellano.vAnalytics.RealTime.Presence;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// Pexip management API (JSON, paged by meta/next or limit/offset) against
    /// stubs/DeviceServer/data/pexip.
    /// </summary>
    [Collection("Backend")]
    public class PexipTests
    {
        private readonly BackendFixture _backend;

        public PexipTests(BackendFixture backend)
        {
            _backend = backend;
        }

        [Fact]
        public void CdrLogUploadsHistoryOfEveryPageWithForwardMark()
        {
            using (var device = new DeviceFamily(_backend, "pexip"))
            {
                var collector = device.Collector<PexipCdrLogCollector>("PEXIP");
                collector.Poll();

                // Two documents: conference history and participant history.
                var docs = device.Uploaded("documents", 2);
                var conferences = docs.Single(d => d.Contains("Pexip 1:ConferenceHistory"));
                // The conference document carries a forward time mark.
                Assert.Contains("forwardTimeMark=", conferences);
                // Both rooms must be in that single conference document.
                Assert.Contains("<name>VMR Sales</name>", conferences);
                Assert.Contains("<name>VMR Support</name>", conferences);
                Assert.Contains(docs, d => d.Contains("Pexip 1:ParticipantHistory") && d.Contains("<remote_alias>sip:room.b@example.test</remote_alias>"));
            }
        }

        [Fact]
        public void StatusUploadsConfigurationAndBackplaneStreams()
        {
            using (var device = new DeviceFamily(_backend, "pexip"))
            {
                var system = device.System("PEXIP");
                // The test connection runs first, on the same system object the collector uses.
                Assert.True(CollectorFactory.TestConnectionToSystem(system).Status);
                var collector = CollectorFactory.CreateCollectorsForSystem(system).OfType<PexipStatusCollector>().Single();
                collector.Poll();

                // Six documents: the five named below plus Backplanes.
                var docs = device.Uploaded("documents", 6);
                foreach (var name in new[] { "Conferences", "Licenses", "Version", "SystemLocations", "ConferencingNodes" })
                {
                    Assert.Contains(docs, d => d.Contains("<name>Pexip 1:status:" + name + "</name>"));
                }
                var backplanes = docs.Single(d => d.Contains("Pexip 1:status:Backplanes"));
                // The backplane id must be followed by its media stream data, starting with a
                // video object.
                Assert.Matches(@"<id>b-1</id>\s*<MediaStreamData>\s*<objects>\s*<type>video</type>", backplanes);
            }
        }

        [Fact]
        public void RealTimeUploadsLicensingLocationsParticipantsAndPresence()
        {
            using (var device = new DeviceFamily(_backend, "pexip"))
            {
                // Turned on before the collector is created, so the poll updates alias presence.
                device.TrackPresence();
                using (var collector = RealTimeCollectorFactory.CreateCollectorsForSystem(device.System("PEXIP")).Single())
                {
                    collector.Poll();

                    var frames = device.Uploaded("realtime", 2, "*-system.json");
                    // The three port figures must appear adjacent and in this order in the frame's
                    // JSON.
                    Assert.Contains(frames, f => f.Contains("\"VideoPortNow\":2,\"VideoPortLimit\":20,\"AudioPortHardwareLimit\":100"));
                    var detail = frames.Single(f => f.Contains("detail-key"));
                    Assert.Contains("\"RemoteAddress\":\"guest@example.test\"", detail);
                    Assert.Contains("\"Codec\":\"H264\"", detail);
                    // Room A is in the call, Room B only registered
                    Assert.Equal(PresenceStatus.InCall, AliasPresenceManager.Instance.Status("room.a@example.test"));
                    Assert.Equal(PresenceStatus.Available, AliasPresenceManager.Instance.Status("room.b@example.test"));
                }
            }
        }
    }
}
