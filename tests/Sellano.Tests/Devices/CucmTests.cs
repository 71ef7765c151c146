/*
 * Exercises the CUCM data, CDR log, test-connection and realtime collectors against a DeviceServer
 * process started per test on a free port. Login rewrites the family's systems.xml so both the
 * system's address and its id use that port, which keeps time marks, realtime frames and presence
 * of different tests apart. _before records the back-end's document and realtime files once the
 * device is up, and Documents waits until enough new document bodies exist, returning name,
 * metadata and body for each. Checks on outgoing calls read the request log the device writes,
 * named after the same port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Sellano.Common.Net;
using Sellano.CucmRemoteManagement;
using Sellano.vAnalytics;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Sellano.vAnalytics.RealTime.Presence;
using Sellano.vAnalytics.VAS;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// The CUCM jobs against the device stand-in with stubs/DeviceServer/data/cucm, the JTAPI stand-in with
    /// stubs/Jtapi/data and the back-end data of stubs/BackendServer/data-cucm. Each test has its own device
    /// stand-in, and its port is also the system's id, so that no test sees another's time marks or presence.
    /// </summary>
    [Collection("Backend")]
    public sealed class CucmTests : IDisposable
    {
        /// <summary>
        /// Source of the back-end data files copied by Login, and of the endpoints.xml rewritten in
        /// the realtime test.
        /// </summary>
        private static readonly string Family = Path.Combine(BackendFixture.RepoRoot, "stubs", "BackendServer", "data-cucm");
        /// <summary>
        /// Folder whose files the CDR test compares, as text, with the uploaded bodies.
        /// </summary>
        private static readonly string Files = Path.Combine(BackendFixture.RepoRoot, "stubs", "DeviceServer", "data", "cucm", "POST", "CDRonDemandService", "services", "CDRonDemand", "files");

        private readonly BackendFixture _backend;
        private readonly Process _device;
        private readonly int _port;
        private readonly string _log;
        /// <summary>
        /// A set, because the tests only ask whether a file name existed before.
        /// </summary>
        private readonly HashSet<string> _before;

        public CucmTests(BackendFixture backend)
        {
            _backend = backend;
            _port = TestHttpServer.FreePort();
            _log = Path.Combine(backend.Root, "cucm-" + _port + ".log");
            _device = BackendFixture.StartStandIn("DeviceServer",
                string.Format("\"{0}\" {1}=\"{2}\"", _log, _port, Path.Combine(BackendFixture.RepoRoot, "stubs", "DeviceServer", "data", "cucm")));
            BackendFixture.WaitForPort(_port);
            // Taken after the device is ready; anything written from now on counts as this test's
            // output.
            _before = new HashSet<string>(backend.Output("documents").Concat(backend.Output("realtime")));
        }

        public void Dispose()
        {
            _device.Kill();
        }

        /// <summary>
        /// Logs in with the family's back-end data (config values added) and returns its system, on this test's port.
        /// </summary>
        private ViSystem Login(string configValues = "")
        {
            // codes.xml and endpoints.xml are copied unchanged.
            foreach (var file in new[] { "codes.xml", "endpoints.xml" })
                _backend.WriteData(file, File.ReadAllText(Path.Combine(Family, file)));
            // Extra configValue elements go just before the closing tag, so the default empty
            // string leaves the config as it is.
            _backend.WriteData("config.xml", File.ReadAllText(Path.Combine(Family, "config.xml")).Replace("</config>", configValues + "</config>"));
            // The address and the <id> both get the port, so the system can be picked below by id
            // == _port.
            _backend.WriteData("systems.xml", File.ReadAllText(Path.Combine(Family, "systems.xml"))
                .Replace("127.0.0.1:8082", "127.0.0.1:" + _port).Replace("<id>12</id>", "<id>" + _port + "</id>"));
            var service = _backend.NewServiceWrapper(config: false);
            service.Login();
            // Single fails if the rewrite matched nothing or left two systems with this id.
            return service.GetAllSystems().Single(s => s.id == _port);
        }

        /// <summary>
        /// Checks the condition before each wait, so a condition already true costs nothing;
        /// otherwise it sleeps 300 ms between checks and fails through Assert.True once the
        /// deadline, 20 s by default, has passed.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// The documents of this test that reached the back-end (whose body is written last): name, metadata and body.
        /// </summary>
        private List<string[]> Documents(int count)
        {
            List<string[]> documents = null;
            // The lambda reassigns documents on every attempt, so the list returned is the one
            // that met the count; it may hold more than count.
            WaitFor(() => (documents = _backend.Output("documents", "*.body").Where(f => !_before.Contains(f)).Select(f =>
            {
                // Each .body file has a sibling .xml holding the name and metadata; the metadata
                // entry is null when that element is absent.
                var document = XDocument.Load(Path.ChangeExtension(f, ".xml"));
                return new[] { document.Descendants("name").First().Value, (string)document.Descendants("metadata").FirstOrDefault(), File.ReadAllText(f) };
            }).ToList()).Count >= count);
            return documents;
        }

        [Fact]
        public void DataCollectorUploadsVersionTablesAndDeviceIps()
        {
            var collectors = CollectorFactory.CreateCollectorsForSystem(Login());
            // Collectors are disposed in finally even when an assertion fails.
            try
            {
                Assert.True(collectors.OfType<CucmDataCollector>().Single().Poll());

                var documents = Documents(5);
                // The order is asserted too: version, the three table documents, then DeviceIPs.
                Assert.Equal(new[] { "version", "DeviceData", "UserData", "OtherData", "DeviceIPs" }.Select(n => "cucm1:" + n), documents.Select(d => d[0]));
                Assert.Contains("<version>10.5.2.10000(5)</version>", documents[0][2]);
                Assert.Contains("<Table name=\"device\">", documents[1][2]);
                Assert.Contains("<userid>asmith</userid>", documents[2][2]);
                Assert.Contains("<dnorpattern>1002</dnorpattern>", documents[3][2]);
                Assert.Contains("<IP>10.20.0.12</IP>", documents[4][2]);
                // The device's request log shows which SOAP calls the collector made.
                var requests = File.ReadAllText(_log);
                // both listPhone pages: the second page's phone is asked for its IP, the SEP phones go to the app user
                Assert.Contains("<soap:Item>CSFJDOE</soap:Item>", requests);
                Assert.Contains("<ns:updateAppUser><userid>vanapp</userid><associatedDevices><device>SEP00AA11BB22C1</device><device>SEP00AA11BB22C2</device></associatedDevices></ns:updateAppUser>", requests);
            }
            finally
            {
                collectors.ForEach(c => c.Dispose());
            }
        }

        [Fact]
        public void DataCollectorAsksAgainWithTheSuggestedRowCountWhenATableIsTooLarge()
        {
            var collectors = CollectorFactory.CreateCollectorsForSystem(Login("<configValue><key>van.cucm.otherDataTables</key><value>bigtable</value></configValue>"));
            try
            {
                Assert.True(collectors.OfType<CucmDataCollector>().Single().Poll());

                // With van.cucm.otherDataTables set to bigtable, that table and its row must be in
                // the OtherData document.
                var otherData = Documents(5).Single(d => d[0] == "cucm1:OtherData");
                Assert.Contains("<Table name=\"bigtable\">", otherData[2]);
                Assert.Contains("<name>big one</name>", otherData[2]);
            }
            finally
            {
                collectors.ForEach(c => c.Dispose());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CdrLogCollectorFetchesTheFilesListedForTheLastHour(bool externalFtp)
        {
            // The external FTP server: the embedded one, storing what it receives into the access path.
            string folder = Path.Combine(_backend.Root, "ext-ftp-" + _port);
            Directory.CreateDirectory(folder);
            // Writes each upload under its bare file name into folder; attached only when
            // externalFtp is true.
            FtpUploadHandler store = (endPoint, fileName, content) => File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(fileName)), content.ToArray());
            // With externalFtp the five ext.ftp values point the collector at the embedded FTP
            // server with folder as access path; otherwise the config is unchanged.
            var system = Login(externalFtp ? "<configValue><key>van.ext.ftp.enabled</key><value>true</value></configValue><configValue><key>van.ext.ftp.host</key><value>127.0.0.1</value></configValue>" +
                "<configValue><key>van.ext.ftp.user</key><value>ftp</value></configValue><configValue><key>van.ext.ftp.pass</key><value>ftp</value></configValue>" +
                "<configValue><key>van.ext.ftp.fileAccessPath</key><value>" + folder + "</value></configValue>" : "");
            var collector = CollectorFactory.CreateCollectorsForSystem(system).OfType<CucmCdrLogCollector>().Single();
            // Started before the stray upload and the poll, both of which need it running.
            EmbeddedFtpServer.Instance.Start();
            if (externalFtp)
                EmbeddedFtpServer.Instance.OnUpload += store;
            try
            {
                // a file the collector did not ask for is not uploaded
                var stray = (FtpWebRequest)WebRequest.Create("ftp://127.0.0.1/cdr_StandAloneCluster_01_202401020399_1");
                stray.Method = WebRequestMethods.Ftp.UploadFile;
                stray.Credentials = new NetworkCredential("ftp", "ftp");
                using (var stream = stray.GetRequestStream())
                    stream.WriteByte(49);
                stray.GetResponse().Close();

                Assert.True(collector.Poll());

                var documents = Documents(2);
                // Exactly two documents, CDR then CMR of the same minute, whose bodies must equal
                // the device's files.
                var names = new[] { "cdr_StandAloneCluster_01_202401020304_1", "cmr_StandAloneCluster_01_202401020304_1" };
                Assert.Equal(names.Select(n => "cucm1:" + n), documents.Select(d => d[0]));
                Assert.Equal(names.Select(n => File.ReadAllText(Path.Combine(Files, n))), documents.Select(d => d[2]));
                // the window: the hour up to the last whole minute, whose end is the time mark
                var window = Regex.Match(File.ReadAllText(_log), "<in0[^>]*>(\\d+)</in0><in1[^>]*>(\\d+)</in1>").Groups;
                DateTime start = CucmRemote.CucmDateFromString(window[1].Value), end = CucmRemote.CucmDateFromString(window[2].Value);
                // End minus start must be 59 minutes.
                Assert.Equal(TimeSpan.FromMinutes(59), end - start);
                // The end must lie between 1 and 2.5 minutes before now.
                Assert.InRange(DateTime.Now - end, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2.5));
                // Every document's metadata is exactly the window end as timeMark.
                Assert.All(documents, d => Assert.Equal("timeMark=" + window[2].Value + ";", d[1]));
                // In both cases none of the listed files ends up in folder.
                Assert.All(names, n => Assert.False(File.Exists(Path.Combine(folder, n))));
            }
            finally
            {
                // Removing a handler that was never added does nothing, so finally needs no
                // branch.
                EmbeddedFtpServer.Instance.OnUpload -= store;
                collector.Dispose();
            }
        }

        [Fact]
        public void TestConnectionChecksAxlAndCdrOnDemand()
        {
            var status = CollectorFactory.TestConnectionToSystem(Login());

            // The failure message joins the error messages, or is empty when ErrorMessages is
            // null.
            Assert.True(status.Status, string.Join(", ", status.ErrorMessages?.Select(e => e.Message) ?? new string[0]));
            var requests = File.ReadAllText(_log);
            // These two log entries show that both the AXL query and the CDR file-list request
            // were made.
            Assert.Contains("POST/axl/executeSQLQuery@sql=select * from processConfig where fkprocessnode = 'pn-1'.xml", requests);
            Assert.Contains("POST/CDRonDemandService/services/CDRonDemand/get_file_list#1.xml", requests);
        }

        /// <summary>
        /// The replay of stubs/Jtapi/data/127.0.0.1.txt: a call of the two room phones from 2 s to 8 s, then the provider
        /// goes out of service at 10 s; the next change of the endpoints connects anew, and the call comes again.
        /// </summary>
        [Fact]
        public void RealTimeCollectorReportsTheCallAndConnectsAgainAfterOutOfService()
        {
            // Points the JTAPI replay at the repository data; set before the collector is created.
            Environment.SetEnvironmentVariable("JTAPI_DATA_DIR", Path.Combine(BackendFixture.RepoRoot, "stubs", "Jtapi", "data"));
            var collector = RealTimeCollectorFactory.CreateCollectorsForSystem(Login()).OfType<CucmRealTimeCollector>().Single();
            // Each check polls first and then reads presence, so WaitFor also drives the
            // collector.
            Func<PresenceStatus> phone = () =>
            {
                collector.Poll();
                return AliasPresenceManager.Instance.Status("SEP00AA11BB22C1");
            };
            try
            {
                Thread.Sleep(1000);
                // The update makes the collector connect; the phone must then reach InCall and
                // return to Available.
                UpdateEndpoints();
                WaitFor(() => phone() == PresenceStatus.InCall);
                WaitFor(() => phone() == PresenceStatus.Available);
                // the poll after the end counts no call any more
                collector.Poll();

                // Frames of this test only: new files whose id is this port.
                var frames = _backend.Output("realtime", "*-system.json").Where(f => !_before.Contains(f)).Select(f => JObject.Parse(File.ReadAllText(f)))
                    .Where(f => (int)f["id"] == _port).ToList();
                // The first frame with a non-empty Calls list.
                var call = frames.First(f => f["Calls"] != null && f["Calls"].Any())["Calls"][0];
                Assert.Equal(new[] { "101", "1001", "1002" }, new[] { call["id"], call["SourceAlias"], call["DestinationAlias"] }.Select(v => (string)v));
                // The last summary frame counts no call.
                Assert.Equal(0, (int)frames.Last(f => f["data"] != null)["data"]["CallNow"]);

                // The call ends at 8 s and the provider goes out of service at 10 s, so three more
                // seconds pass that point before reconnecting.
                Thread.Sleep(3000);
                // Rewriting endpoints.xml and updating again must reconnect, after which the
                // replayed call comes back.
                _backend.WriteData("endpoints.xml", File.ReadAllText(Path.Combine(Family, "endpoints.xml")));
                UpdateEndpoints();
                WaitFor(() => phone() == PresenceStatus.InCall);
            }
            finally
            {
                collector.Dispose();
            }
        }

        /// <summary>
        /// The endpoints of the back-end, which raise OnEndpointsConfigChange. The manager keeps the ServiceWrapper
        /// of its first use, which the tests replace.
        /// </summary>
        private static void UpdateEndpoints()
        {
            // Must run before UpdateEndpoints, or the manager would read endpoints through the
            // wrapper of an earlier login.
            typeof(EndpointPresenceManager).GetField("_service", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EndpointPresenceManager.Instance, ServiceWrapper.Instance);
            EndpointPresenceManager.Instance.UpdateEndpoints();
        }
    }
}
