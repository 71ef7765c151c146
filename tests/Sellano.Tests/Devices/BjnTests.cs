using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// BlueJeans REST (OAuth token, JSON) against stubs/DeviceServer/data/bjn. The collectors call
    /// the fixed hosts https://api.bluejeans.com and https://indigo-api.bluejeans.com; the run
    /// points them at the stand-in with /etc/hosts and a trusted certificate, these tests (in their
    /// own process only) with WebRequest.RegisterPrefix, which sends those URLs to the stand-in
    /// over plain http. TLS is therefore exercised by the run, not here.
    /// </summary>
    [Collection("Backend")]
    public class BjnTests
    {
        private sealed class ToStandIn : IWebRequestCreate
        {
            /// <summary>
            /// One value for the whole process. Tests in the Backend collection run one at a time,
            /// so each Start can overwrite it.
            /// </summary>
            internal static string Target;

            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(Target + uri.PathAndQuery);
            }
        }

        /// <summary>
        /// A static constructor runs once, so each prefix is registered only once however many
        /// tests run.
        /// </summary>
        static BjnTests()
        {
            WebRequest.RegisterPrefix("https://api.bluejeans.com", new ToStandIn());
            WebRequest.RegisterPrefix("https://indigo-api.bluejeans.com", new ToStandIn());
        }

        private readonly BackendFixture _backend;

        public BjnTests(BackendFixture backend)
        {
            _backend = backend;
        }

        private DeviceFamily Start()
        {
            var device = new DeviceFamily(_backend, "bjn");
            // Set only after the family exists, because the port is known only then.
            ToStandIn.Target = "http://127.0.0.1:" + device.Port;
            return device;
        }

        [Fact]
        public void CdrLogUploadsMeetingDetailsWithTimeMark()
        {
            using (var device = Start())
            {
                var collector = device.Collector<BjnCdrLogCollector>("BJN");
                collector.Poll();

                var meetings = device.Uploaded("documents", 1).Single();
                Assert.Contains("<name>BlueJeans 1:Meetings</name>", meetings);
                // The time mark equals the leave time of the meeting asserted below.
                Assert.Contains("timeMark=2024-05-06T09:45:00Z", meetings);
                Assert.Contains("<meetingUUID>mtg-bbb</meetingUUID>", meetings);
                Assert.Contains("<meetingLeaveTime>2024-05-06T09:45:00Z</meetingLeaveTime>", meetings);
                // The collector fetched its OAuth token with a POST before calling the API.
                Assert.Contains(device.Requests(), r => r.Contains("POST /oauth2/token?Code -> 200"));
            }
        }

        [Fact]
        public void StatusUploadsUserDetailsAndTestConnectionGetsToken()
        {
            using (var device = Start())
            {
                var system = device.System("BJN");
                // The connection test succeeds only if the token request goes through.
                Assert.True(CollectorFactory.TestConnectionToSystem(system).Status);
                var collector = CollectorFactory.CreateCollectorsForSystem(system).OfType<BjnStatusDataCollector>().Single();
                collector.Poll();

                var users = device.Uploaded("documents", 1).Single();
                Assert.Contains("<name>BlueJeans 1:Users</name>", users);
                Assert.Contains("<total_records>2</total_records>", users);
                Assert.Contains("<lastLogin>2024-05-06T09:00:00Z</lastLogin>", users);
                Assert.Contains("<geoInfo><country>GB</country><city>London</city></geoInfo>", users);
            }
        }

        [Fact]
        public async Task StatusStopsPagingOnceAllUsersAreListed()
        {
            using (var device = Start())
            {
                var system = device.System("BJN");
                // A page size equal to the enterprise's user count.
                _backend.WriteData("config.xml", "<config><configValue><key>van.bjn.apiLimit</key><value>2</value></configValue></config>");
                // A new service wrapper logs in again so the changed config takes effect.
                _backend.NewServiceWrapper(config: false).Login();
                var collector = CollectorFactory.CreateCollectorsForSystem(system).OfType<BjnStatusDataCollector>().Single();

                // Polling runs on the thread pool so a paging loop that never ends shows up as the
                // 60-second delay winning the WhenAny.
                var poll = Task.Run(() => collector.Poll());
                Assert.Same(poll, await Task.WhenAny(poll, Task.Delay(TimeSpan.FromSeconds(60))));

                Assert.Contains("<total_records>2</total_records>", device.Uploaded("documents", 1).Single());
                // Exactly one page request proves paging stopped after the full first page.
                Assert.Single(device.Requests(), r => r.Contains("/users?pageNumber="));
            }
        }

        [Fact]
        public void RealTimeEnabledByBackendUploadsLiveSummary()
        {
            using (var device = Start())
            {
                using (var collector = RealTimeCollectorFactory.CreateCollectorsForSystem(device.System("BJN")).Single())
                {
                    collector.Poll();

                    // One poll yields two system frames: the summary with the live totals, and the
                    // detail key frame.
                    var frames = device.Uploaded("realtime", 2, "*-system.json");
                    Assert.Contains(frames, f => f.Contains("\"TotalParticipants\":2,\"TotalMeetings\":1,\"AudioParticipants\":1,\"VideoParticipants\":1"));
                    Assert.Contains(frames, f => f.Contains("detail-key"));
                }
            }
        }
    }
}
