using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Sellano.vAnalytics;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime.Presence;
using Sellano.vAnalytics.VAS;

namespace Sellano.Tests
{
    /// <summary>
    /// One device family against the stand-ins: gives the back-end fixture the family's
    /// systems.xml, endpoints.xml and config.xml (stubs/BackendServer/data-&lt;family&gt;), runs the
    /// device stand-in with stubs/DeviceServer/data/&lt;family&gt; on a free port, and logs a fresh
    /// service-mode ServiceWrapper in. In those files the device ports 181nn become the stand-in's
    /// port and the HTTP receivers' port 18180 (van.http.listener.port) another free port; a data
    /// folder with a START file (pushes when the stand-in starts) is copied with START rewritten.
    /// A family whose devices answer from another data folder names it in deviceData.
    /// </summary>
    public sealed class DeviceFamily : IDisposable
    {
        private static bool _presenceStarted;
        private readonly BackendFixture _backend;
        private readonly string[] _before;
        private readonly string _data;
        private Process _process;

        public int Port { get; } = TestHttpServer.FreePort();
        public int ListenerPort { get; } = TestHttpServer.FreePort();
        public string LogFile { get; }

        internal ServiceWrapper Service { get; }

        public DeviceFamily(BackendFixture backend, string family, bool start = true, string deviceData = null)
        {
            _backend = backend;
            _before = backend.Output("documents").Concat(backend.Output("realtime")).ToArray();
            LogFile = Path.Combine(backend.Root, family + "-" + Port + ".log");
            _data = Path.Combine(BackendFixture.RepoRoot, "stubs", "DeviceServer", "data", deviceData ?? family);
            if (File.Exists(Path.Combine(_data, "START")))
            {
                var copy = Path.Combine(backend.Root, family + "-" + Port);
                foreach (var file in Directory.GetFiles(_data, "*", SearchOption.AllDirectories))
                {
                    var target = copy + file.Substring(_data.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                File.WriteAllText(Path.Combine(copy, "START"), Rewrite(File.ReadAllText(Path.Combine(_data, "START"))));
                _data = copy;
            }
            var backendData = Path.Combine(BackendFixture.RepoRoot, "stubs", "BackendServer", "data-" + family);
            foreach (var name in new[] { "systems.xml", "endpoints.xml", "config.xml" })
            {
                var file = Path.Combine(backendData, name);
                backend.WriteData(name, File.Exists(file) ? Rewrite(File.ReadAllText(file)) : "<" + name.Replace(".xml", "") + " />");
            }
            Service = backend.NewServiceWrapper(config: false);
            Service.Login();
            if (start)
            {
                Start();
            }
        }

        private string Rewrite(string text)
        {
            return Regex.Replace(text, @"\b18180\b|127\.0\.0\.1:181\d\d\b", m => m.Value.EndsWith("18180") ? m.Value.Replace("18180", ListenerPort.ToString()) : "127.0.0.1:" + Port);
        }

        public void Start()
        {
            _process = BackendFixture.StartStandIn("DeviceServer",
                string.Format("\"{0}\" {1}=\"{2}\"", LogFile, Port, _data));
            BackendFixture.WaitForPort(Port);
        }

        internal ViSystem System(string type)
        {
            return Service.GetSystems().First(s => s.type == type);
        }

        internal T Collector<T>(string type) where T : DataCollector
        {
            return CollectorFactory.CreateCollectorsForSystem(System(type)).OfType<T>().Single();
        }

        /// <summary>
        /// Presence as the service runs it: the endpoints of endpoints.xml loaded, and the upload
        /// task of EndpointPresenceManager (a singleton that keeps the ServiceWrapper it first saw)
        /// sending frames through this test's ServiceWrapper until Dispose.
        /// </summary>
        public void TrackPresence()
        {
            typeof(EndpointPresenceManager).GetField("_service", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(EndpointPresenceManager.Instance, Service);
            CollectorManager.Instance.RealTimePollIntervalMs = 500;
            CollectorManager.Instance.IntervalSendKeyFrame = TimeSpan.FromMinutes(10);
            CollectorManager.Instance.RealTimePollEnabled = true;
            if (!_presenceStarted)
            {
                _presenceStarted = true;
                EndpointPresenceManager.Instance.Init();
            }
            EndpointPresenceManager.Instance.NotifyRealTimeEnabled();
            EndpointPresenceManager.Instance.UpdateEndpoints();
        }

        /// <summary>
        /// The lines of the stand-in's log: each request (time, device, method, URL, status, answer
        /// file, then headers and body) and each push.
        /// </summary>
        public string[] Requests()
        {
            return File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0];
        }

        /// <summary>
        /// What reached the back-end stand-in since this family started (BackendFixture.Uploaded).
        /// </summary>
        public string[] Uploaded(string subFolder, int count, string pattern = "*", Func<string, bool> match = null)
        {
            return _backend.Uploaded(_before, subFolder, count, pattern, match);
        }

        public void Dispose()
        {
            CollectorManager.Instance.RealTimePollEnabled = false;
            try
            {
                _process?.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
