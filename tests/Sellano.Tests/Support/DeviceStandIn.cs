using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Sellano.vAnalytics;
using Sellano.vAnalytics.RealTime.Presence;
using Sellano.vAnalytics.VAS;

namespace Sellano.Tests
{
    /// <summary>
    /// Runs the device stand-in (stubs/DeviceServer) on a free port with the data folder
    /// stubs/DeviceServer/data/&lt;family&gt;, and gives the back-end fixture that family's
    /// systems.xml and endpoints.xml (stubs/BackendServer/data-&lt;family&gt;) with every
    /// 127.0.0.1 host pointed at that port. Then logs a fresh service-mode ServiceWrapper in.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly BackendFixture _backend;
        private readonly string[] _before;

        public int Port { get; }
        public string LogFile { get; }

        internal ServiceWrapper Service { get; }

        public DeviceStandIn(BackendFixture backend, string family, string dataFolder = null)
        {
            _backend = backend;
            _before = backend.Output("documents").Concat(backend.Output("realtime")).ToArray();
            Port = TestHttpServer.FreePort();
            LogFile = Path.Combine(backend.Root, family + "-requests-" + Port + ".log");
            _process = BackendFixture.StartProgram(
                Path.Combine(BackendFixture.RepoRoot, "stubs", "DeviceServer", "bin", "Debug", "net48", "DeviceServer.exe"),
                string.Format("\"{0}\" {1}=\"{2}\"", LogFile, Port,
                    dataFolder ?? Path.Combine(BackendFixture.RepoRoot, "stubs", "DeviceServer", "data", family)));
            BackendFixture.WaitForPort(Port);

            var data = Path.Combine(BackendFixture.RepoRoot, "stubs", "BackendServer", "data-" + family);
            foreach (var name in new[] { "systems.xml", "endpoints.xml" })
            {
                var file = Path.Combine(data, name);
                backend.WriteData(name, File.Exists(file)
                    ? Regex.Replace(File.ReadAllText(file), @"127\.0\.0\.1:\d+", "127.0.0.1:" + Port)
                    : "<" + name.Replace(".xml", "") + " />");
            }
            Service = backend.NewServiceWrapper(config: false);
            Service.Login();
        }

        internal ViSystem System(string type)
        {
            return Service.GetSystems().First(s => s.type == type);
        }

        /// <summary>
        /// Points the presence manager (a singleton that keeps the ServiceWrapper it first saw) at
        /// this test's ServiceWrapper and loads the endpoints, as CollectorManager does on start.
        /// </summary>
        public void LoadEndpoints()
        {
            typeof(EndpointPresenceManager).GetField("_service", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(EndpointPresenceManager.Instance, Service);
            EndpointPresenceManager.Instance.UpdateEndpoints();
        }

        /// <summary>
        /// The requests the stand-in logged so far (one line each: time, device, method, URL, status, answer file).
        /// </summary>
        public string[] Requests()
        {
            return File.Exists(LogFile)
                ? File.ReadAllLines(LogFile).Where(l => l.Contains(" -> ") && l.StartsWith("20")).ToArray()
                : new string[0];
        }

        /// <summary>
        /// What reached the back-end stand-in since this stand-in started: in "documents" each
        /// document's XML followed by its body, in "realtime" the frames whose file name matches
        /// the pattern. Waits until there are at least count of them (or the time is up).
        /// </summary>
        public string[] Uploaded(string subFolder, int count, string pattern = "*", int seconds = 30)
        {
            Func<string[]> files = () => _backend.Output(subFolder, subFolder == "documents" ? "*.body" : pattern).Except(_before).ToArray();
            var until = DateTime.Now.AddSeconds(seconds);
            while (files().Length < count && DateTime.Now < until)
            {
                Thread.Sleep(200);
            }
            return files().Select(f => (f.EndsWith(".body") ? File.ReadAllText(Path.ChangeExtension(f, ".xml")) : "") + File.ReadAllText(f)).ToArray();
        }

        public void Dispose()
        {
            try
            {
                _process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
