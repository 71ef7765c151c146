using System.Linq;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// RMX XML transactions (POST /XTransactionSubmit.asp) against stubs/DeviceServer/data/rmx.
    /// </summary>
    [Collection("Backend")]
    public class RmxTests
    {
        private readonly BackendFixture _backend;

        public RmxTests(BackendFixture backend)
        {
            _backend = backend;
        }

        [Fact]
        public void CdrLogUploadsFinishedCdrsThenEmptyMark()
        {
            using (var device = new DeviceFamily(_backend, "rmx"))
            {
                var collector = device.Collector<RmxCdrLogCollector>("RMX");
                // The first poll logs in and uploads a single CdrLog document that holds only
                // finished records, with the ongoing call left out.
                collector.Poll();
                var cdrs = device.Uploaded("documents", 1).Single();
                Assert.Contains("<name>RMX 1:CdrLog</name>", cdrs);
                Assert.Contains("CdrEndTime=2024-05-06T10:30:00Z", cdrs);
                Assert.Contains("<CDRS videoPortLimit=\"30\" audioPortLimit=\"60\">", cdrs);
                Assert.Contains("<PARTY_NAME>Room B</PARTY_NAME>", cdrs);
                Assert.DoesNotContain("Ongoing Call", cdrs);

                // nothing newer than the mark: an empty document keeps it
                collector.Poll();
                // The second poll finds nothing newer than its mark, so the only new upload is the
                // document named with the empty suffix.
                Assert.Contains("<name>RMX 1:CdrLog:empty</name>", device.Uploaded("documents", 2).Last());
                // Only one login request appears across both polls, so the second poll does not
                // log in again.
                Assert.Single(device.Requests(), r => r.Contains("TRANS_MCU.LOGIN.xml"));
            }
        }

        [Fact]
        public void RealTimeUploadsPortsAndConnectedParticipants()
        {
            using (var device = new DeviceFamily(_backend, "rmx"))
            {
                using (var collector = RealTimeCollectorFactory.CreateCollectorsForSystem(device.System("RMX")).Single())
                {
                    // One poll yields a system frame and a detail frame. The system frame has the
                    // software version, the port limits and the current video and audio-only port
                    // counts. The detail frame lists the parties.
                    collector.Poll();

                    var frames = device.Uploaded("realtime", 2, "*-system.json");
                    Assert.Contains(frames, f => f.Contains("\"SoftwareVersion\":\"8.7.4.112\",\"VideoPortLimit\":30,\"AudioOnlyPortLimit\":60,\"VideoPortNow\":2,\"AudioOnlyPortNow\":1"));
                    var detail = frames.Single(f => f.Contains("detail-key"));
                    Assert.Contains("\"RemoteAddress\":\"room.a@example.test\"", detail);
                    Assert.Contains("\"name\":\"Room B\"", detail);
                    // Only connected parties are listed, so the dialing-out party must be absent.
                    Assert.DoesNotContain("Dialing out", detail);
                }
            }
        }

        [Fact]
        public void LoginRefusedIsAnRmxError()
        {
            using (var device = new DeviceFamily(_backend, "rmx"))
            {
                var system = device.System("RMX");
                system.password = "wrong";
                var collector = CollectorFactory.CreateCollectorsForSystem(system).OfType<RmxCdrLogCollector>().Single();
                var error = Assert.Throws<RmxException>(() => collector.Poll());
                // The message joins the device's status code and its text with a colon and a
                // space.
                Assert.Equal("5: User name or password is incorrect", error.Message);
                // The same refusal makes the connection test report a failed status instead of
                // throwing.
                Assert.False(CollectorFactory.TestConnectionToSystem(system).Status);
            }
        }
    }
}
