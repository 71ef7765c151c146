using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Sellano.vAnalytics;
using Sellano.vAnalytics.Service;
using Sellano.vAnalytics.VRS;
using Topshelf;
using Xunit;

namespace Sellano.Tests.Service
{
    [Collection("Backend")]
    public class CollectorServiceTests
    {
        private readonly BackendFixture _backend;

        public CollectorServiceTests(BackendFixture backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// The service class as the Topshelf host runs it: started with its command line, stopped
        /// as on Ctrl+C; the host is told to stop when the service's main job has ended.
        /// </summary>
        public sealed class ServiceRunner : MarshalByRefObject, HostControl
        {
            /// <summary>
            /// Manual reset, so once the service has called the host's Stop the signal stays set
            /// for any later wait.
            /// </summary>
            private readonly ManualResetEvent _ended = new ManualResetEvent(false);
            private vAnalyticsDataCollectorService _service;

            /// <summary>
            /// The instance and its app data home are passed as command-line arguments, as a host
            /// would pass them.
            /// </summary>
            public void Start(string instance, string home)
            {
                _service = new vAnalyticsDataCollectorService();
                _service.Start(this, new[] { "-instance:" + instance, "appdatahome:" + home });
            }

            public bool Stop(int timeoutMs)
            {
                // Asks the service to stop, then waits until the service tells the host to stop.
                // False means that signal did not arrive within timeoutMs.
                _service.Stop(this);
                return _ended.WaitOne(timeoutMs);
            }

            /// <summary>
            /// Explicit interface member: the service reaches it only through HostControl, and all
            /// it does is raise the signal that Stop waits on.
            /// </summary>
            void HostControl.Stop()
            {
                _ended.Set();
            }
        }

        /// <summary>
        /// One start of the collector: queues documents as collectors do and logs in; false when
        /// the login fails.
        /// </summary>
        public sealed class UploadRun : MarshalByRefObject
        {
            /// <summary>
            /// The static instance name and home are set before anything touches
            /// ServiceWrapper.Instance.
            /// </summary>
            public bool Run(string instance, string home, params string[] documentNames)
            {
                AppConstant.InstanceName = instance;
                AppConstant.AppDataHome = home;
                foreach (string name in documentNames)
                {
                    // Every name becomes a Test document for system 5 whose body is the text
                    // buffered, which Uploaded later matches exactly.
                    ServiceWrapper.Instance.UploadDocument(new Document { name = name, docType = "Test", systemId = 5, body = "buffered" });
                }
                try
                {
                    // The login comes after the documents are queued. A FatalException from it
                    // counts as a failed login.
                    ServiceWrapper.Instance.Login();
                    return true;
                }
                catch (FatalException)
                {
                    return false;
                }
            }
        }

        [Fact]
        public void ServiceLogsInUploadsWhatItCollectsAndStops()
        {
            string instance = NewInstance(_backend.Url);
            // CustomDataCollector's own folder naming ("\Upload" after the configured path).
            string upload = Path.Combine(_backend.Root, instance, "custom") + @"\Upload";
            // A file in the upload folder, which the custom data collector must send and then
            // remove.
            Directory.CreateDirectory(upload);
            File.WriteAllText(Path.Combine(upload, instance + ".txt"), "custom data");
            string downloads = Path.Combine(_backend.DataDir, "downloads");
            Directory.CreateDirectory(downloads);
            // A file in the backend's downloads folder, which must appear in the instance's
            // Download folder after the run.
            File.WriteAllText(Path.Combine(downloads, instance + ".dl"), "from the server");
            // RDR is turned off, and custom data is polled on the given cycle from this instance's
            // custom folder.
            _backend.WriteData("config.xml", Config("van.rdr.enabled", "false", "van.customData.pollingCycle", "0000I0001",
                "van.customData.path", Path.Combine(_backend.Root, instance, "custom")));

            // ServiceRunner derives from MarshalByRefObject, so calls on it go by proxy to
            // wherever ProcessDomain created it.
            var service = ProcessDomain.Create<ServiceRunner>();
            service.Start(instance, Home(instance));
            try
            {
                // The schedule's first run is on the next full minute.
                Assert.NotNull(Uploaded(instance + ".txt", "custom data", 90));
                // The upload folder is empty once its file has been sent.
                Assert.Empty(Directory.GetFiles(upload));
                Assert.Equal("from the server", File.ReadAllText(Path.Combine(_backend.Root, instance, "custom", "Download", instance + ".dl")));
            }
            finally
            {
                // Cleanup order: the downloads folder is removed first, then the service must stop
                // within 30 seconds, then the shared config.xml is put back for later tests.
                Directory.Delete(downloads, true);
                Assert.True(service.Stop(30000));
                RestoreData("config.xml");
            }
            // The log is read after the stop, once the main job has ended and logged that it
            // ended.
            Assert.Contains("Main job loop terminated", Read(LogFile(instance)));
            // a record logged before the login reached the server too
            Assert.Contains("Config File: " + Path.Combine(Home(instance), "vAnalytics-" + instance + ".config"), Read(Path.Combine(_backend.OutputDir, "activities.txt")));
        }

        [Fact]
        public void ValidateAllOnTheCommandPipeIsAnsweredAndValidatesTheSystems()
        {
            string instance = NewInstance(_backend.Url);
            _backend.WriteData("config.xml", Config("van.rdr.enabled", "false"));
            _backend.WriteData("systems.xml", "<systems><system><id>3</id><name>" + instance + "</name><type>MCU</type><host>127.0.0.1:" + TestHttpServer.FreePort() +
                "</host><username>admin</username><password /><pollEnabled>true</pollEnabled><connInfo>Protocol=HTTP;</connInfo></system></systems>");

            var service = ProcessDomain.Create<ServiceRunner>();
            service.Start(instance, Home(instance));
            try
            {
                // The test waits for the login first, so that the pipe command reaches a running
                // service.
                Assert.NotNull(WaitFor(() => Read(LogFile(instance)).Contains("Logged into") ? "" : null, 60));
                // The pipe answers by echoing the received command inside a fixed sentence.
                Assert.Equal("Ok I got it. It was ValidateAll", Send(instance, "ValidateAll"));
                // The system's host is a free local port on which this test starts no server, so
                // validation fails, and the failure is reported in the backend's activities.
                Assert.NotNull(WaitFor(() => Read(Path.Combine(_backend.OutputDir, "activities.txt")).Contains("Failed to validate system " + instance) ? "" : null, 60));
                // the pipe takes the next client
                Assert.Equal("Ok I got it. It was hello", Send(instance, "hello"));
            }
            finally
            {
                // The result of Stop is not asserted here; both data files are restored either
                // way.
                service.Stop(30000);
                RestoreData("config.xml");
                RestoreData("systems.xml");
            }
        }

        [Fact]
        public void DocumentsThatCannotBeSentStayBufferedAndGoOutAfterARestart()
        {
            // The server URL points at a free port where no server in this test listens, so the
            // login fails and Run returns false.
            string instance = NewInstance("http://127.0.0.1:" + TestHttpServer.FreePort());
            // the first goes into the index, the second into the transaction log
            Assert.False(ProcessDomain.Create<UploadRun>().Run(instance, Home(instance), instance + "-1", instance + "-2"));

            // Reusing the instance name rewrites only its connection file, which now points at the
            // backend.
            NewInstance(_backend.Url, instance);
            // The second run queues nothing, so the two documents that arrive can only be the ones
            // queued by the first run.
            Assert.True(ProcessDomain.Create<UploadRun>().Run(instance, Home(instance)));
            Assert.NotNull(Uploaded(instance + "-1", "buffered", 30));
            Assert.NotNull(Uploaded(instance + "-2", "buffered", 30));
        }

        /// <summary>
        /// An instance of the service with a home of its own under the fixture's root, whose
        /// connection file names the server URL.
        /// </summary>
        private string NewInstance(string serverUrl, string instance = null)
        {
            // A new name is svc followed by the first eight hex digits of a GUID. Passing a name
            // reuses it and overwrites its connection file.
            instance = instance ?? "svc" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(Home(instance));
            // The connection file holds the server URL and the fixture's backend user and
            // password.
            File.WriteAllText(Path.Combine(Home(instance), "vAnalytics-" + instance + ".config"),
                "<R2Config><ServerUrl>" + serverUrl + "</ServerUrl><ServerUsername>" + BackendFixture.User + "</ServerUsername><ServerPassword>" + BackendFixture.Password + "</ServerPassword></R2Config>");
            return instance;
        }

        private string Home(string instance)
        {
            return Path.Combine(_backend.Root, instance, "home");
        }

        private string LogFile(string instance)
        {
            return Path.Combine(_backend.Root, instance, "Logs", instance + ".log");
        }

        private void RestoreData(string file)
        {
            // Copies the file's sample-data version from the repository back into the backend's
            // data folder.
            _backend.WriteData(file, File.ReadAllText(Path.Combine(BackendFixture.RepoRoot, "stubs", "BackendServer", "sample-data", file)));
        }

        private static string Config(params string[] keysAndValues)
        {
            var config = new StringBuilder("<config>");
            // The arguments alternate between key and value, so two arguments k and v give one
            // configValue with key k and value v. An odd count throws when it reaches the missing
            // value.
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                config.AppendFormat("<configValue><key>{0}</key><value>{1}</value></configValue>", keysAndValues[i], keysAndValues[i + 1]);
            }
            return config.Append("</config>").ToString();
        }

        private static string Send(string instance, string command)
        {
            // The pipe name is the service name and the instance joined by a dollar sign.
            using (var pipe = new NamedPipeClientStream(".", "vAnalyticsDataCollectorService$" + instance, PipeDirection.InOut))
            {
                // Connect waits up to 10 seconds for the service's pipe to accept.
                pipe.Connect(10000);
                byte[] bytes = Encoding.UTF8.GetBytes(command);
                pipe.Write(bytes, 0, bytes.Length);
                var answer = new byte[4096];
                // Only one Read is made, so the answer is whatever that single read returns, at
                // most 4096 bytes.
                return Encoding.UTF8.GetString(answer, 0, pipe.Read(answer, 0, answer.Length));
            }
        }

        /// <summary>
        /// The text of a file that may still be written to ("" while it does not exist).
        /// </summary>
        private static string Read(string file)
        {
            if (!File.Exists(file))
            {
                return "";
            }
            // Sharing read, write and delete lets the file be read while the service still writes
            // to it or deletes it.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The stand-in's record (.xml) of the document of that name whose body (.body) has arrived.
        /// </summary>
        private string Uploaded(string name, string body, int seconds)
        {
            // Checks every .xml record in the documents output and returns the first whose name
            // element matches and whose .body file next to it equals the body exactly. The result
            // stays null until such a record exists.
            return WaitFor(() => _backend.Output("documents", "*.xml").FirstOrDefault(f => Read(f).Contains("<name>" + name + "</name>") && Read(Path.ChangeExtension(f, ".body")) == body), seconds);
        }

        private static T WaitFor<T>(Func<T> probe, int seconds) where T : class
        {
            // The probe runs at least once, then is retried every 200 ms until it returns
            // something non-null or the deadline passes. For example, 90 seconds allows about 450
            // tries.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            T found;
            while ((found = probe()) == null && DateTime.UtcNow < end)
            {
                Thread.Sleep(200);
            }
            // Null means the deadline passed without a result; the callers' NotNull asserts turn
            // that into a test failure.
            return found;
        }
    }
}
