using System;
using Sellano.vAnalytics.Collector;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// The XML API of a TelePresence Content Server (tcs1 of stubs/BackendServer/data-tcs) against
    /// the device stand-in with stubs/DeviceServer/data/tcs; its SQL Server part is not run here.
    /// </summary>
    [Collection("Backend")]
    public class TcsTests : IDisposable
    {
        private readonly DeviceFamily _tcs;

        public TcsTests(BackendFixture backend)
        {
            _tcs = new DeviceFamily(backend, "tcs");
        }

        [Fact]
        public void CfgDataUploadsTheFourXmlFiles()
        {
            // A single poll uploads four documents, one for each XML file. Each is named after the
            // system and the file it holds, and each must contain that file's root element.
            _tcs.Collector<TcsCfgDataCollector>("TCS").Poll();

            var docs = _tcs.Uploaded("documents", 4);
            Assert.Contains(docs, d => d.Contains("<name>tcs1:status</name>") && d.Contains("<Recordings>"));
            Assert.Contains(docs, d => d.Contains("<name>tcs1:configuration</name>") && d.Contains("<Gatekeeper>"));
            Assert.Contains(docs, d => d.Contains("<name>tcs1:Clusterstatus</name>") && d.Contains("<ClusterStatus>"));
            Assert.Contains(docs, d => d.Contains("<name>tcs1:Clusterconfiguration</name>") && d.Contains("<ClusterConfiguration>"));
        }

        [Fact]
        public void ApiOnlyTestConnectionReadsStatusXml()
        {
            // With TestTypes.ApiOnly, the connection test reads status.xml. The request log shows
            // that this request was answered with 200.
            Assert.True(CollectorFactory.TestConnectionToSystem(_tcs.System("TCS"), CollectorFactory.TestTypes.ApiOnly).Status);
            Assert.Contains(_tcs.Requests(), r => r.Contains("GET /tcs/status.xml -> 200"));
        }

        public void Dispose()
        {
            _tcs.Dispose();
        }
    }
}
