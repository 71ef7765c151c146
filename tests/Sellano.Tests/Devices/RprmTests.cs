using System;
using Sellano.vAnalytics.Collector;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// Polycom RPRM (rprm1 of stubs/BackendServer/data-rprm, dashboard API on) against the device
    /// stand-in with stubs/DeviceServer/data/rprm.
    /// </summary>
    [Collection("Backend")]
    public class RprmTests : IDisposable
    {
        private readonly DeviceFamily _rprm;

        public RprmTests(BackendFixture backend)
        {
            _rprm = new DeviceFamily(backend, "rprm");
        }

        [Fact]
        public void DataUploadsDashboardDevicesAfterLoginAndRestDevices()
        {
            // One poll yields two documents: the dashboard device list, which is fetched after the
            // login, and the REST device list.
            _rprm.Collector<RprmDataCollector>("RPRM").Poll();

            var docs = _rprm.Uploaded("documents", 2);
            Assert.Contains(docs, d => d.Contains("<name>rprm1:RprmDevices</name>") && d.Contains("<deviceId>d2</deviceId>"));
            Assert.Contains(docs, d => d.Contains("<name>rprm1:devices</name>") && d.Contains("<device-name>Room 1 HDX</device-name>"));
            // the SOAP call carries the token that the login answered
            Assert.Contains(_rprm.Requests(), r => r.Contains("POST /PlcmRmWeb/JUserManager -> 200"));
            Assert.Contains(_rprm.Requests(), r => r.Contains("<userToken>rprm-session-7f3a</userToken>"));
        }

        [Fact]
        public void TestConnectionReadsTheDevices()
        {
            Assert.True(CollectorFactory.TestConnectionToSystem(_rprm.System("RPRM")).Status);
        }

        public void Dispose()
        {
            _rprm.Dispose();
        }
    }
}
