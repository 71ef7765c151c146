using System.Linq;
using Sellano.vAnalytics.Collector;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// WebEx XML API (serv:message POSTs to /WBXService/XMLService) against
    /// stubs/DeviceServer/data/webex.
    /// </summary>
    [Collection("Backend")]
    public class WebexTests
    {
        private readonly BackendFixture _backend;

        public WebexTests(BackendFixture backend)
        {
            _backend = backend;
        }

        [Fact]
        public void DataUploadsSiteMeetingTypesUsersInPagesAndVersion()
        {
            using (var device = new DeviceFamily(_backend, "webex"))
            {
                // The collector list is filtered by exact type with GetType, so a subclass of
                // WebexDataCollector would not be selected.
                var collector = CollectorFactory.CreateCollectorsForSystem(device.System("WEBEX")).Single(c => c.GetType() == typeof(WebexDataCollector));
                collector.Poll();

                // Four documents come from one poll: the site, the meeting types, the user summary
                // and the API version.
                var docs = device.Uploaded("documents", 4);
                Assert.Contains(docs, d => d.Contains("WebEx 1:GetSite") && d.Contains("<meetingTypeID>13</meetingTypeID>"));
                Assert.Contains(docs, d => d.Contains("WebEx 1:GetMeetingType") && d.Contains("<name>Training Session</name>"));
                // Exactly one ListSummaryUser document must exist, and it must hold both users
                // checked below.
                var users = docs.Single(d => d.Contains("WebEx 1:ListSummaryUser"));
                Assert.Contains("<webExId>alice</webExId>", users);
                Assert.Contains("<webExId>carol</webExId>", users);
                Assert.Contains(docs, d => d.Contains("WebEx 1:version") && d.Contains("WebEx XML API V11.0.0"));
            }
        }

        [Fact]
        public void CdrDataUploadsHistoryThenSnapshots()
        {
            using (var device = new DeviceFamily(_backend, "webex"))
            {
                var collector = device.Collector<WebexCdrDataCollector>("WEBEX");
                collector.Poll();

                // The CDR poll yields eighteen documents. History documents carry their time marks
                // in the text, and snapshot documents have names prefixed with snapshot.
                var docs = device.Uploaded("documents", 18);
                Assert.Equal(18, docs.Length);
                Assert.Contains(docs, d => d.Contains("<name>WebEx 1:MeetingHistory</name>") && d.Contains("MeetingTimeMark=") && d.Contains("<confName>Weekly sales</confName>"));
                Assert.Contains(docs, d => d.Contains("<name>snapshot:WebEx 1:AttendeeHistory</name>") && d.Contains("<email>bob@example.test</email>"));
                // "no record found" is an empty document, not a failure
                Assert.Contains(docs, d => d.Contains("<name>WebEx 1:RecordHistory</name>") && d.Contains("<RecordHistoryData />"));
            }
        }

        [Fact]
        public void TestConnectionFailsOnFailureAnswer()
        {
            using (var device = new DeviceFamily(_backend, "webex"))
            {
                var system = device.System("WEBEX");
                // The same system object first passes the connection test, then fails once only
                // its password has changed.
                Assert.True(CollectorFactory.TestConnectionToSystem(system).Status);
                system.password = "wrong";
                var status = CollectorFactory.TestConnectionToSystem(system);
                Assert.False(status.Status);
                Assert.Contains(device.Requests(), r => r.Contains("GetAPIVersion@password=wrong.xml"));
            }
        }
    }
}
