/*
 * Checks the Skype real-time path that does not need SQL Server. A collector is subscribed
 * directly to SkypeHttpReceiver for one front end, and SDN payloads are POSTed to the shared HTTP
 * listener. The test then waits for the real-time frame in the back end's output and for the
 * payload forwarded to a local server named in connInfo. Payloads from an unsubscribed front end
 * are refused with 400.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Sellano.vAnalytics.VAS;
using Xunit;

namespace Sellano.Tests.Database
{
    /// <summary>
    /// The part of Skype for Business real time that runs without SQL Server: SDN payloads POSTed
    /// to SkypeHttpReceiver at /adr/skype/ for a front end that SkypeRealTimeCollector subscribed
    /// (as it does with the Fqdn of each row of [Component]).
    /// </summary>
    [Collection("Backend")]
    public class SkypeReceiverTests
    {
        /// <summary>
        /// FrontEnds must match the subscribed name, and CallId is what the wait loop searches
        /// frames for.
        /// </summary>
        private const string Payload = @"<LyncDiagnostics>
  <ConnectionInfo><CallId>call-1</CallId><ConversationId>conv-1</ConversationId><TimeStamp>2024-05-01T10:00:00Z</TimeStamp><FrontEnds>fe1.example.test</FrontEnds></ConnectionInfo>
  <Start Type='audio'><From><URI>sip:alice@example.test</URI></From><To><URI>sip:bob@example.test</URI></To><Properties /></Start>
</LyncDiagnostics>";

        private readonly BackendFixture _backend;

        public SkypeReceiverTests(BackendFixture backend)
        {
            _backend = backend;
        }

        [Fact]
        public void PayloadOfASubscribedFrontEndBecomesAnActiveCallFrameAndIsForwarded()
        {
            int port = TestHttpServer.FreePort();
            // A free port is put into the config so the listener can be reached at a known
            // address.
            _backend.WriteData("config.xml", "<config><configValue><key>van.http.listener.port</key><value>" + port + "</value></configValue></config>");
            _backend.NewServiceWrapper(config: false).Login();
            // Output files that already exist are recorded so only frames written by this test are
            // searched.
            var before = _backend.Output("realtime");
            using (var forward = new TestHttpServer(r => new TestHttpServer.Response { Body = "OK" }))
            using (var client = new WebClient())
            {
                // forwardUrl sends each received payload on to the local server, which records its
                // body.
                var system = new ViSystem { id = 133, name = "Skype 1", type = "SKYPE", host = "127.0.0.1", username = "u", password = "p", connInfo = "forwardUrl=" + forward.Url + "/sdn;" };
                var collector = RealTimeCollectorFactory.CreateCollectorsForSystem(system).OfType<SkypeRealTimeCollector>().Single();
                SkypeHttpReceiver.Instance.Subscribe("fe1.example.test", collector);
                try
                {
                    // Posting before the listener accepts connections would fail, so the test
                    // waits for the port first.
                    BackendFixture.WaitForPort(port);
                    var url = "http://127.0.0.1:" + port + "/adr/skype/";
                    Assert.Equal("OK", client.UploadString(url, ""));
                    // fe9 has no subscriber, so the receiver answers 400. WebClient throws with
                    // the response attached, and the status is read from it.
                    var unknown = Assert.Throws<WebException>(() => client.UploadString(url, Payload.Replace("fe1.", "fe9.")));
                    Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)unknown.Response).StatusCode);
                    Assert.Equal("OK", client.UploadString(url, Payload));

                    string frame = null;
                    // Polls up to 100 times at 100 ms, about ten seconds, until a frame for call-1
                    // exists and the forward server has a request.
                    for (int i = 0; i < 100 && (frame == null || forward.Requests.Count == 0); i++)
                    {
                        Thread.Sleep(100);
                        frame = _backend.Output("realtime").Except(before).Select(File.ReadAllText).FirstOrDefault(f => f.Contains("call-1"));
                    }
                    Assert.Contains("detail-key", frame);
                    Assert.Contains("alice@example.test", frame);
                    Assert.Equal(Payload, forward.Requests.Single().Body);
                }
                finally
                {
                    // The receiver is a process-wide singleton, so the subscription is removed
                    // even on failure, and later tests subscribing the same front end start clean.
                    SkypeHttpReceiver.Instance.Unsubscribe("fe1.example.test");
                    collector.Dispose();
                }
            }
        }
    }
}
