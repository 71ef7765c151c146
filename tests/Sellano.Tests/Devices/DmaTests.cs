/*
 * Drives the DMA data, realtime and test-connection paths through a DeviceFamily helper, which
 * supplies the system, its collectors, uploads newer than the test's start and the device's
 * request log. Each test gets a fresh DeviceFamily from the constructor and disposes it in
 * Dispose.
 */
using System;
using System.Linq;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// Polycom DMA (dma1 of stubs/BackendServer/data-dma) against the device stand-in with
    /// stubs/DeviceServer/data/dma: REST lists and billing, and the console service of real time.
    /// </summary>
    [Collection("Backend")]
    public class DmaTests : IDisposable
    {
        private readonly DeviceFamily _dma;

        public DmaTests(BackendFixture backend)
        {
            // "dma" selects the family's back-end and device data.
            _dma = new DeviceFamily(backend, "dma");
        }

        [Fact]
        public void DataUploadsTheRestListsAndTheBillingArchive()
        {
            _dma.Collector<DmaDataCollector>("DMA").Poll();

            // Exactly nine documents, among them conference rooms, users and the billing archive.
            var docs = _dma.Uploaded("documents", 9);
            Assert.Equal(9, docs.Length);
            Assert.Contains(docs, d => d.Contains("<name>dma1:conference-rooms</name>") && d.Contains("<dial-in-number>1001</dial-in-number>"));
            Assert.Contains(docs, d => d.Contains("<name>dma1:users</name>") && d.Contains("<username>alice</username>"));
            // the gzip archive goes up as it came; the back-end unzips it
            Assert.Contains(docs, d => d.Contains("<name>dma1:billing</name>") && d.Contains("call-0991,2024-05-01T09:00:00Z"));
            // The billing request must carry a from-date.
            Assert.Contains(_dma.Requests(), r => r.Contains("GET /api/rest/billing?from-date="));
        }

        [Fact]
        public void RealTimeUploadsActiveCallsSummaryAndEndpointPresence()
        {
            // Called before the collector is created, so the endpoint files checked below get
            // written.
            _dma.TrackPresence();
            using (var rt = RealTimeCollectorFactory.CreateCollectorsForSystem(_dma.System("DMA")).Single())
            {
                rt.Poll();
                // Two polls: the counts below expect one active-calls request per poll and a
                // single CreateConnection across both.
                rt.Poll();
            }

            var frames = _dma.Uploaded("realtime", 2, "*-system.json");
            Assert.Contains(frames, f => f.Contains("detail-key") && f.Contains("\"id\":\"call-1001\"") &&
                f.Contains("\"SourceAlias\":\"hdx1@example.test\"") && f.Contains("\"Bitrate\":1920000"));
            Assert.Contains(frames, f => f.Contains("\"CallLimit\":200") && f.Contains("\"CallNow\":1") && f.Contains("\"RegNow\":3"));
            // hdx1 is in the call, hdx2 registered, hdx3 not
            foreach (var status in new[] { "{\"id\":11,\"status\":\"InCall\"}", "{\"id\":12,\"status\":\"Available\"}", "{\"id\":13,\"status\":\"NotAvailable\"}" })
            {
                // Each id and status pair must appear in at least one endpoint file.
                Assert.NotEmpty(_dma.Uploaded("realtime", 0, "*-endpoint.json", f => f.Contains(status)));
            }
            // one login, then one batch of active calls and devices per poll
            var requests = _dma.Requests();
            Assert.Single(requests, r => r.Contains("POST /console-service/CreateConnection -> 200"));
            Assert.Equal(2, requests.Count(r => r.Contains("ExchangeMessages/getFilteredActiveCalls.xml")));
        }

        [Fact]
        public void TestConnectionReadsTheServerTimeAndLogsInAndOut()
        {
            Assert.True(CollectorFactory.TestConnectionToSystem(_dma.System("DMA")).Status);
            // One test connection must close the console connection twice.
            Assert.Equal(2, _dma.Requests().Count(r => r.Contains("POST /console-service/CloseConnection")));
        }

        public void Dispose()
        {
            _dma.Dispose();
        }
    }
}
