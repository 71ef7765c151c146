using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// Acano / CMS (cms1 of stubs/BackendServer/data-acano, pages of 2) against the device stand-in
    /// with stubs/DeviceServer/data/acano, which POSTs two CDR files to the collector's receiver
    /// once it starts.
    /// </summary>
    [Collection("Backend")]
    public class AcanoTests : IDisposable
    {
        private const string Token = "5f0c2a7e-acano-cms1-token";
        private readonly DeviceFamily _acano;

        public AcanoTests(BackendFixture backend)
        {
            _acano = new DeviceFamily(backend, "acano", start: false);
        }

        [Fact]
        public void DataUploadsPagedUsersCoSpacesUserCoSpacesAndStatus()
        {
            _acano.Start();
            // One poll uploads the four documents checked below.
            _acano.Collector<AcanoDataCollector>("ACANO").Poll();

            var docs = _acano.Uploaded("documents", 4);
            Assert.Contains(docs, d => d.Contains("<name>cms1:users</name>") && d.Contains("<name>Alice</name>") && d.Contains("<name>Carol</name>"));
            Assert.Contains(docs, d => d.Contains("<name>cms1:coSpaces</name>") && d.Contains("Carol's space"));
            Assert.Contains(docs, d => d.Contains("<name>cms1:userCoSpace</name>") && d.Contains("userId=\"u3\""));
            Assert.Contains(docs, d => d.Contains("<name>cms1:status</name>") && d.Contains("<softwareVersion>2.9.3</softwareVersion>"));
            // A request at offset 2 with limit 2 shows the collector went on to the second page.
            Assert.Contains(_acano.Requests(), r => r.Contains("GET /api/v1/users?offset=2&limit=2 -> 200"));
        }

        [Fact]
        public void CdrLogUploadsItsTokenThenThePushedCdrsAndForwardsThem()
        {
            using (var collector = _acano.Collector<AcanoCdrLogCollector>("ACANO"))
            {
                // The poll registers the token with the receiver before Start, because the device
                // pushes its CDRs as soon as it starts.
                collector.Poll();
                _acano.Start(); // pushes cdr1.xml and cdr2.xml to /adr/acano/<token>

                var docs = _acano.Uploaded("documents", 3);
                Assert.Contains(docs, d => d.Contains("<name>AcanoCdrReceiverToken</name>") && d.Contains("<metadata>" + Token + "</metadata>"));
                Assert.Contains(docs, d => d.Contains("<name>AcanoCdrLog</name>") && d.Contains("type=\"callStart\""));
                Assert.Contains(docs, d => d.Contains("<name>AcanoCdrLog</name>") && d.Contains("type=\"callEnd\""));
                // Each of the two pushed CDR files is forwarded once.
                Assert.Equal(2, _acano.Requests().Count(r => r.Contains("POST /cdr-forward -> 200")));
            }
        }

        [Fact]
        public void RealTimeUploadsCallsWithParticipantsAndVmrChanges()
        {
            _acano.Start();
            var system = _acano.System("ACANO");
            // its own key frame interval: the global one is set only by CollectorManager or an earlier test
            system.connInfo += "rt.detail.refresh.interval=1;van.rdr.keyFrame.intervalSec=600;";
            using (var rt = RealTimeCollectorFactory.CreateCollectorsForSystem(system).Single())
            {
                rt.Poll();
                // Waits for two system frames, the detail key frame and the summary.
                var frames = _acano.Uploaded("realtime", 2, "*-system.json");
                Assert.Contains(frames, f => f.Contains("detail-key") && f.Contains("\"name\":\"Team meeting\"") && f.Contains("\"Alias\":\"88001\"") &&
                    f.Contains("\"id\":\"cl1\"") && f.Contains("\"id\":\"cl2\""));
                Assert.Contains(frames, f => f.Contains("\"CallLegsNow\":2") && f.Contains("\"CallsNow\":1") && f.Contains("\"ParticipantsNow\":2"));

                // the refresh reads cl1 again with a lower video rate: the next poll sends the VMR as a delta
                var until = DateTime.Now.AddSeconds(20);
                // Polls every 500 ms for at most 20 seconds. A timeout is not an error here, so
                // the assertion after the loop is what fails.
                while (!_acano.Uploaded("realtime", 0, "*-system.json").Any(f => f.Contains("detail-delta") && f.Contains("\"BitRate\":900000")) && DateTime.Now < until)
                {
                    Thread.Sleep(500);
                    rt.Poll();
                }
            }
            Assert.Contains(_acano.Uploaded("realtime", 0, "*-system.json"), f => f.Contains("detail-delta") && f.Contains("\"BitRate\":900000"));
        }

        [Fact]
        public void ReceiversShareTheListenerPortAndRefuseAnUnknownToken()
        {
            // One Handler type serves both receivers, and each instance keeps only the last
            // payload it got.
            var ctps = new Handler();
            var skype = new Handler();
            using (var collector = _acano.Collector<AcanoCdrLogCollector>("ACANO"))
            {
                collector.Poll();
                CtpsHttpReceiver.Instance.Subscribe("7", ctps);
                SkypeHttpReceiver.Instance.Subscribe("fe1.example.test", skype);
                try
                {
                    // A token that no collector registered is refused with 400.
                    Assert.Equal(400, Post("/adr/acano/unknown-token", "<records/>"));
                    Assert.Equal(200, Post("/adr/acano/" + Token, "<records session=\"s1\"/>"));
                    Assert.Equal(200, Post("/adr/skype/", "<LyncDiagnostics><ConnectionInfo><FrontEnds>fe1.example.test</FrontEnds></ConnectionInfo></LyncDiagnostics>"));
                    // The ctps route is keyed by the id in the path, and the skype route by the
                    // front end named in the body.
                    Assert.Equal(200, Post("/adr/ctps/7", "<methodCall><methodName>participant.diagnostics</methodName></methodCall>"));
                }
                finally
                {
                    // Both receivers are process-wide singletons, so the subscriptions are removed
                    // even when an assertion fails.
                    CtpsHttpReceiver.Instance.Unsubscribe("7");
                    SkypeHttpReceiver.Instance.Unsubscribe("fe1.example.test");
                }
            }
            Assert.Contains("participant.diagnostics", ctps.Payload);
            Assert.Contains("fe1.example.test", skype.Payload);
            Assert.Contains(_acano.Uploaded("documents", 2), d => d.Contains("<name>AcanoCdrLog</name>") && d.Contains("session=\"s1\""));
        }

        private class Handler : ICtpsPayloadHandler, ISkypePayloadHandler
        {
            public string Payload;

            public void OnReceiving(string payload)
            {
                Payload = payload;
            }
        }

        private int Post(string path, string body)
        {
            // Posts to the listener port that the collectors share.
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + _acano.ListenerPort + path);
            request.Method = "POST";
            // Each post uses a fresh connection, so nothing carries over between posts.
            request.KeepAlive = false;
            var bytes = Encoding.UTF8.GetBytes(body);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                return (int)((HttpWebResponse)e.Response).StatusCode;
            }
        }

        public void Dispose()
        {
            _acano.Dispose();
        }
    }
}
