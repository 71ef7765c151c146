using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Sellano.vAnalytics.VAS;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// Zoom v1 (form POSTs answered with XML) against stubs/DeviceServer/data/zoom: the first
    /// past-meetings call there answers 429 with the API overuse error.
    /// </summary>
    [Collection("Backend")]
    public class ZoomTests
    {
        /// <summary>
        /// The single fixture of the "Backend" collection, so these tests run one at a time against
        /// one back-end process.
        /// </summary>
        private readonly BackendFixture _backend;

        public ZoomTests(BackendFixture backend)
        {
            _backend = backend;
        }

        [Fact]
        public void CdrLogRetriesAfterOveruseAndReadsEveryPage()
        {
            using (var device = new DeviceFamily(_backend, "zoom"))
            {
                var collector = device.Collector<ZoomCdrLogCollector>("ZOOM");
                collector.Poll();

                // Three documents are expected; meetings, webinars and port usage are each looked
                // for in one of them.
                var docs = device.Uploaded("documents", 3);
                var meetings = docs.Single(d => d.Contains("Zoom 1:meetings"));
                // both pages, with their details and the participants' QoS
                Assert.Contains("<uuid>pastAAA1</uuid>", meetings);
                Assert.Contains("<uuid>pastBBB2</uuid>", meetings);
                Assert.Contains("<user_name>Board Room</user_name>", meetings);
                Assert.Contains("<frame_rate>30 fps</frame_rate>", meetings);
                Assert.Contains(docs, d => d.Contains("Zoom 1:webinars") && d.Contains("<uuid>webDDD4</uuid>"));
                Assert.Contains(docs, d => d.Contains("Zoom 1:crcPortUsage") && d.Contains("<max_usage>2</max_usage>"));
                // The 429 answer must show up in the request log, so the pages checked above were
                // read after the overuse answer.
                Assert.Contains(device.Requests(), r => r.Contains("/v1/metrics/meetings -> 429"));
            }
        }

        [Fact]
        public void CdrLogAsksAgainForTheDayThatIsNotOver()
        {
            // The stand-in's data with its port usage dated today.
            var source = Path.Combine(BackendFixture.RepoRoot, "stubs", "DeviceServer", "data", "zoom");
            // The copy lives under the fixture's temporary root, which Dispose deletes, so the
            // edit below never touches the repository's data.
            var data = Path.Combine(_backend.Root, "zoom-today");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Cutting the source prefix keeps each file's relative path, so source\POST\v1\x
                // becomes data\POST\v1\x and the folder is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(data + file.Substring(source.Length)));
                File.Copy(file, data + file.Substring(source.Length), true);
            }
            var crc = Path.Combine(data, "POST", "v1", "metrics", "crc", "index.xml");
            // Only the fixed port-usage date changes, to today's UTC date at midnight; every other
            // answer stays as recorded.
            File.WriteAllText(crc, File.ReadAllText(crc).Replace("2024-05-06T00:00:00Z", DateTime.UtcNow.ToString("yyyy-MM-dd") + "T00:00:00Z"));
            using (var device = new DeviceFamily(_backend, "zoom", deviceData: data))
            {
                // A system id of its own, so the other Zoom tests' documents are not its last ones, nor its documents theirs.
                var system = new ViSystem(device.System("ZOOM")) { id = 1901 };
                // Built through the factory from the system with id 1901 rather than through
                // device.Collector, so that id is the one polled.
                CollectorFactory.CreateCollectorsForSystem(system).OfType<ZoomCdrLogCollector>().Single().Poll();

                var usage = device.Uploaded("documents", 3).Single(d => d.Contains("Zoom 1:crcPortUsage"));
                // The CrcPortUsage value is in milliseconds; multiplying by 10,000 ticks per
                // millisecond puts it on the same scale as DateTime.UtcNow.Ticks.
                var cursor = long.Parse(Regex.Match(usage, "CrcPortUsage=(\\d+)").Groups[1].Value) * TimeSpan.TicksPerMillisecond;
                Assert.True(cursor <= DateTime.UtcNow.Ticks, "the cursor moved past today");
            }
        }

        [Fact]
        public void StatusUploadsRoomsUsersAndGroups()
        {
            using (var device = new DeviceFamily(_backend, "zoom"))
            {
                var collector = device.Collector<ZoomStatusCollector>("ZOOM");
                collector.Poll();

                var docs = device.Uploaded("documents", 3);
                Assert.Contains(docs, d => d.Contains("Zoom 1:zoomRooms") && d.Contains("<status>In Meeting</status>"));
                Assert.Contains(docs, d => d.Contains("Zoom 1:users") && d.Contains("<pmi>5550001002</pmi>"));
                Assert.Contains(docs, d => d.Contains("Zoom 1:groups") && d.Contains("<email>bob@example.test</email>"));
            }
        }

        [Fact]
        public void RealTimeUploadsLiveMeetingAndZoomRoomReport()
        {
            using (var device = new DeviceFamily(_backend, "zoom"))
            {
                var system = device.System("ZOOM");
                device.TrackPresence();
                using (var collector = RealTimeCollectorFactory.CreateCollectorsForSystem(system).Single())
                {
                    collector.Poll();

                    // Only frames whose names end in -system.json are counted, and the test waits
                    // for two of them.
                    var frames = device.Uploaded("realtime", 2, "*-system.json");
                    Assert.Contains(frames, f => f.Contains("\"CrcPortNow\":1") && f.Contains("\"CrcPortLimit\":10"));
                    Assert.Contains(frames, f => f.Contains("detail-key") && f.Contains("liveCCC3"));
                    var vmon = device.Uploaded("realtime", 1, "*-vmon.json").Single();
                    // The vmon frame must report the Zoom Room with id 11 as in a call.
                    Assert.Contains("\"id\":11,\"status\":\"InCall\"", vmon);
                }

                // A second Zoom system polled right after the first still reports its Zoom Rooms.
                using (var second = RealTimeCollectorFactory.CreateCollectorsForSystem(new ViSystem(system) { id = 1903 }).Single())
                {
                    second.Poll();
                    // Two vmon frames in all are expected, the first system's and the second's, so
                    // the second poll adds its own.
                    Assert.Equal(2, device.Uploaded("realtime", 2, "*-vmon.json").Length);
                }
            }
        }
    }
}
