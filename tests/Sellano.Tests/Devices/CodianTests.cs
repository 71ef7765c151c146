/*
 * Runs the Codian-family collectors against a DeviceServer process that serves one data folder per
 * device, each on its own free port, with the back-end's systems and config rewritten to point at
 * those ports. The constructor first snapshots the back-end's existing document and realtime files
 * in _before, so every test inspects only what it uploaded. It then logs in through a fresh
 * ServiceWrapper, starts the device process and waits until all four ports answer. Tests look up
 * their system by type through that wrapper, poll collectors, and check uploaded documents,
 * realtime frames and the device's request log read by Requests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Sellano.vAnalytics;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// The Codian family (MCU, CTPS, CTPC, ISDN) against the device stand-in with
    /// stubs/DeviceServer/data/codian/&lt;device&gt;, one port each, and the systems of
    /// stubs/BackendServer/data-codian pointed at those ports.
    /// </summary>
    [Collection("Backend")]
    public class CodianTests : IDisposable
    {
        /// <summary>
        /// Order matters: entry i pairs with ports[i] and with the systems.xml port whose last
        /// digit is i+1, so mcu takes the first port and isdn the fourth.
        /// </summary>
        private static readonly string[] Devices = { "mcu", "ctps", "ctpc", "isdn" };
        private readonly BackendFixture _backend;
        private readonly Process _device;
        private readonly string _log;
        /// <summary>
        /// File names present before this test, passed to every Uploaded call so output of earlier
        /// tests is ignored.
        /// </summary>
        private readonly string[] _before;
        private readonly ServiceWrapper _service;

        public CodianTests(BackendFixture backend)
        {
            _backend = backend;
            _before = backend.Output("documents").Concat(backend.Output("realtime")).ToArray();
            // One free port per device, in Devices order.
            var ports = Devices.Select(d => TestHttpServer.FreePort()).ToArray();

            // data-codian lists the devices on 8081..8084 and the CTPS diagnostics receiver on 22289
            var systems = Path.Combine(BackendFixture.RepoRoot, "stubs", "BackendServer", "data-codian");
            // Each listed device port ending in digit d is replaced by ports[d-1]; for example the
            // entry ending in 3 becomes the ctpc port.
            backend.WriteData("systems.xml", Regex.Replace(File.ReadAllText(Path.Combine(systems, "systems.xml")),
                @"127\.0\.0\.1:808(\d)", m => "127.0.0.1:" + ports[int.Parse(m.Groups[1].Value) - 1]));
            // The diagnostics receiver port gets a free port of its own as well.
            backend.WriteData("config.xml", File.ReadAllText(Path.Combine(systems, "config.xml")).Replace("22289", TestHttpServer.FreePort().ToString()));
            // Created after both files are written, so the systems it returns carry the rewritten
            // ports.
            _service = backend.NewServiceWrapper(config: false);
            _service.Login();

            // The log is named after the first port so concurrent runs write distinct files;
            // Requests reads it.
            _log = Path.Combine(backend.Root, "codian-" + ports[0] + ".log");
            var data = Path.Combine(BackendFixture.RepoRoot, "stubs", "DeviceServer", "data", "codian");
            _device = BackendFixture.StartStandIn("DeviceServer",
                "\"" + _log + "\" " + string.Join(" ", Devices.Select((d, i) => ports[i] + "=\"" + Path.Combine(data, d) + "\"")));
            // Polling must not start before every device port accepts connections.
            Array.ForEach(ports, BackendFixture.WaitForPort);
        }

        [Fact]
        public void McuUploadsStatusCdrPagesAndRealTimeFrames()
        {
            var mcu = System("MCU");
            // One poll of every MCU collector; the five documents expected are three status
            // documents and two CDR pages, 0-6 then 6-10, each page's metadata naming the index
            // the next page starts at.
            CollectorFactory.CreateCollectorsForSystem(mcu).ForEach(c => c.Poll());
            // The realtime collector is disposed right after one poll; of its frames, one must
            // carry the port counts and one the participant detail.
            using (var rt = RealTimeCollectorFactory.CreateCollectorsForSystem(mcu).Single())
            {
                rt.Poll();
            }

            var docs = _backend.Uploaded(_before, "documents", 5);
            Assert.Contains(docs, d => d.Contains("MCU 1:status:DeviceQuery") && d.Contains("SN4510A001"));
            Assert.Contains(docs, d => d.Contains("MCU 1:status:SystemInfo"));
            Assert.Contains(docs, d => d.Contains("MCU 1:status:configuration") && d.Contains("<conferenceDefaults"));
            Assert.Contains(docs, d => d.Contains("MCU 1:0-6") && d.Contains("nextIndex=6;") && d.Contains("utcOffset="));
            Assert.Contains(docs, d => d.Contains("MCU 1:6-10") && d.Contains("nextIndex=10;"));
            var frames = _backend.Uploaded(_before, "realtime", 2, "*-system.json");
            Assert.Contains(frames, f => f.Contains("\"VideoPortLimit\":20") && f.Contains("\"VideoPortNow\":2") && f.Contains("\"AudioOnlyPortNow\":1"));
            Assert.Contains(frames, f => f.Contains("detail-key") && f.Contains("\"Alias\":\"881002\"") && f.Contains("carol.example.test"));
        }

        [Fact]
        public void CtpsUploadsStatusAndFramesWithDiagnosticsPushedBack()
        {
            var tps = System("CTPS");
            // every poll a key frame (with all participants), whatever an earlier test left as the global interval
            tps.connInfo += ";van.rdr.keyFrame.intervalSec=0";
            CollectorFactory.CreateCollectorsForSystem(tps).ForEach(c => c.Poll());
            var docs = _backend.Uploaded(_before, "documents", 4);
            Assert.Contains(docs, d => d.Contains("TPS 1:status:SystemInfo") && d.Contains("standalone"));
            Assert.Contains(docs, d => d.Contains("TPS 1:5-8") && d.Contains("nextIndex=8;"));

            using (var rt = RealTimeCollectorFactory.CreateCollectorsForSystem(tps).Single())
            {
                rt.Poll();
                // The first frame has participant p-2002-1 but no RxVideo yet, because the
                // channels arrive only after the device pushes the diagnostics.
                Assert.Contains(_backend.Uploaded(_before, "realtime", 2, "*-system.json"), f => f.Contains("detail-key") && f.Contains("p-2002-1") && !f.Contains("RxVideo"));
                // the device pushes each participant's diagnostics to /adr/ctps/2; a later poll sends the
                // channels of all three
                var until = DateTime.Now.AddSeconds(30);
                // Polls every half second for up to 30 s until some frame holds three H.264
                // RxVideo entries, one per participant; the loop also ends on timeout without
                // failing.
                while (!_backend.Uploaded(_before, "realtime", 0).Any(f => Regex.Matches(f, "\"RxVideo\":{\"Codec\":\"H.264\"").Count == 3) && DateTime.Now < until)
                {
                    Thread.Sleep(500);
                    rt.Poll();
                }
            }
            // Checked after the loop however it ended: the request log must show the diagnostics
            // push for p-2002-1 answered with 200.
            Assert.Contains(Requests(), r => r.Contains("PUSH http://127.0.0.1:") && r.Contains("/adr/ctps/2 diagnostics/p-2002-1.xml -> 200"));
            // Six 1920x1080 resolutions in one frame, that is two for each of the three
            // participants.
            Assert.Contains(_backend.Uploaded(_before, "realtime", 0), f => Regex.Matches(f, "\"Resolution\":\"1920x1080\"").Count == 6);
        }

        [Fact]
        public void CtpcStatusPollsNothingAndRealTimeCountsPorts()
        {
            var conductor = System("CTPC");
            // Only the CtpcStatusCollector is polled, and its Poll must still return true.
            Assert.True(CollectorFactory.CreateCollectorsForSystem(conductor).OfType<CtpcStatusCollector>().Single().Poll());
            using (var rt = RealTimeCollectorFactory.CreateCollectorsForSystem(conductor).Single())
            {
                rt.Poll();
            }

            // two video participants plus one content port for their conference, one audio-only
            Assert.Contains(_backend.Uploaded(_before, "realtime", 1, "*-system.json"), f => f.Contains("\"Model\":\"TelePresence Conductor\"") &&
                f.Contains("\"VideoPortLimit\":40") && f.Contains("\"VideoPortNow\":3") && f.Contains("\"AudioOnlyPortNow\":1"));
        }

        [Fact]
        public void IsdnCdrLogPagesThenResumesFromTheLastDocument()
        {
            var collector = CollectorFactory.CreateCollectorsForSystem(System("ISDN")).Single();
            // The first poll pages the CDR log into 0-5 and 5-9; nextIndex=5 in the first document
            // is where the second page begins.
            collector.Poll();
            var docs = _backend.Uploaded(_before, "documents", 2);
            Assert.Equal(2, docs.Length);
            Assert.Contains("ISDN GW 1:0-5", docs[0]);
            Assert.Contains("nextIndex=5;", docs[0]);
            Assert.Contains("ISDN GW 1:5-9", docs[1]);

            // The second poll must resume at 9, the end of the last uploaded page, rather than at
            // 0.
            collector.Poll();

            // The enumerate requests in log order ask for exactly 0, 5 and 9, so no page is
            // fetched twice.
            Assert.Equal(new[] { "index=0", "index=5", "index=9" },
                Requests().Where(r => r.Contains("cdrlog.enumerate")).Select(r => Regex.Match(r, @"index=\d+").Value));
        }

        [Theory]
        [InlineData("MCU", "admin-pw", true)]
        [InlineData("CTPS", "admin-pw", true)]
        [InlineData("ISDN", "admin-pw", true)]
        [InlineData("ISDN", "wrong", false)] // the device answers an XML-RPC fault "authorization failed"
        public void TestConnectionToSystem(string type, string password, bool ok)
        {
            var system = System(type);
            // Only the password changes; a wrong one must come back as a single Unauthorized
            // error.
            system.password = password;

            var result = CollectorFactory.TestConnectionToSystem(system);

            Assert.Equal(ok, result.Status);
            if (!ok)
            {
                Assert.Equal(TestConnectionStatus.ErrorCode.Unauthorized, result.ErrorMessages.Single().Code);
            }
        }

        private ViSystem System(string type)
        {
            // Single throws unless exactly one system has this type.
            return _service.GetSystems().Single(s => s.type == type);
        }

        private string[] Requests()
        {
            // Keeps only log lines that record an answered request (containing " -> ") and start
            // with "20".
            return File.ReadAllLines(_log).Where(l => l.Contains(" -> ") && l.StartsWith("20")).ToArray();
        }

        public void Dispose()
        {
            // Ends the DeviceServer process of this test; the shared back-end fixture stays up for
            // the collection.
            _device.Kill();
        }
    }
}
