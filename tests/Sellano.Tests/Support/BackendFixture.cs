using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Sellano.Common;
using Sellano.vAnalytics;
using Xunit;

namespace Sellano.Tests
{
    /// <summary>
    /// Runs the back-end stand-in (stubs/BackendServer) in its own process on 127.0.0.1, with a
    /// data folder made from its sample data, and points the collector's connection file
    /// (AppConstant.AppDataHome/vAnalytics-test.config) at it. LocalDocManager fixes its buffer
    /// folder on first use, so every test that runs the collector's code shares this one fixture
    /// through the "Backend" collection, and those tests never run in parallel.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        public const string User = "collector";
        public const string Password = "collector-pw";

        private readonly Process _process;

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port;
        public string Root { get; }
        public string DataDir { get; }
        public string OutputDir { get; }
        public string AppDataHome { get; }

        public BackendFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "sellano-tests-" + Guid.NewGuid().ToString("N"));
            DataDir = Path.Combine(Root, "data");
            OutputDir = Path.Combine(Root, "out");
            AppDataHome = Path.Combine(Root, "home");
            Directory.CreateDirectory(DataDir);
            Directory.CreateDirectory(OutputDir);
            Directory.CreateDirectory(AppDataHome);
            foreach (var file in Directory.GetFiles(Path.Combine(RepoRoot, "stubs", "BackendServer", "sample-data")))
            {
                File.Copy(file, Path.Combine(DataDir, Path.GetFileName(file)));
            }

            Port = TestHttpServer.FreePort();
            _process = StartStandIn("BackendServer",
                string.Format("{0} \"{1}\" \"{2}\"", Port, DataDir, OutputDir));
            WaitForPort(Port);

            File.WriteAllText(Path.Combine(AppDataHome, "vAnalytics-test.config"),
                "<R2Config><ServerUrl>" + Url + "</ServerUrl><ServerUsername>" + User + "</ServerUsername><ServerPassword>" + Password + "</ServerPassword></R2Config>");
            AppConstant.InstanceName = "test";
            AppConstant.AppDataHome = AppDataHome;
        }

        /// <summary>
        /// The repository's root, found from the test assembly's folder.
        /// </summary>
        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Sellano.sln")))
                {
                    dir = dir.Parent;
                }
                return dir?.FullName;
            }
        }

        /// <summary>
        /// Starts the stand-in stubs/&lt;name&gt; as built with the solution (under Mono where the
        /// tests run on Mono).
        /// </summary>
        public static Process StartStandIn(string name, string arguments)
        {
            string exe = Path.Combine(RepoRoot, "stubs", name, "bin", "Debug", "net48", name + ".exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static void WaitForPort(int port)
        {
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("Nothing listens on port " + port);
        }

        /// <summary>
        /// Writes a file of the stand-in's data folder (users.xml, config.xml, systems.xml ...).
        /// </summary>
        public void WriteData(string fileName, string xml)
        {
            File.WriteAllText(Path.Combine(DataDir, fileName), xml);
        }

        /// <summary>
        /// The files the stand-in wrote into an output sub-folder (documents, realtime ...), in order.
        /// </summary>
        public string[] Output(string subFolder, string pattern = "*")
        {
            var dir = Path.Combine(OutputDir, subFolder);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern).OrderBy(f => f).ToArray() : new string[0];
        }

        /// <summary>
        /// What reached the stand-in since before was taken: in "documents" each document's XML
        /// followed by its body, in "realtime" the frames whose file name matches the pattern.
        /// Waits up to 30 s until there are count of them, or until one matches.
        /// </summary>
        public string[] Uploaded(string[] before, string subFolder, int count, string pattern = "*", Func<string, bool> match = null)
        {
            Func<string[]> read = () => Output(subFolder, subFolder == "documents" ? "*.body" : pattern).Except(before)
                .Select(f => (f.EndsWith(".body") ? File.ReadAllText(Path.ChangeExtension(f, ".xml")) : "") + File.ReadAllText(f)).ToArray();
            var until = DateTime.Now.AddSeconds(30);
            var files = read();
            while ((files.Length < count || (match != null && !files.Any(match))) && DateTime.Now < until)
            {
                Thread.Sleep(200);
                files = read();
            }
            return files;
        }

        /// <summary>
        /// A fresh ServiceWrapper singleton in service or config mode: the previous one logs out
        /// and is dropped, as a new process would start.
        /// </summary>
        internal ServiceWrapper NewServiceWrapper(bool config)
        {
            var field = typeof(ServiceWrapper).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            var old = (ServiceWrapper)field.GetValue(null);
            field.SetValue(null, null);
            // Log records must not reach the old one after its logout: a call that finds its
            // session gone logs in again and supersedes the new session.
            AsyncLogger.Instance.Sink = null;
            AsyncLogger.Instance.Flush(TimeSpan.FromSeconds(10));
            try
            {
                old?.Dispose();
            }
            catch (Exception)
            {
                // an expired session cannot log out
            }
            return config ? ServiceWrapper.ConfigInstance : ServiceWrapper.Instance;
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
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("Backend", DisableParallelization = true)]
    public class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }
}
