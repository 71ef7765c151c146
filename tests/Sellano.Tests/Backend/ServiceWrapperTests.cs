/*
 * Tests of ServiceWrapper against the back end that BackendFixture serves. The tests feed that
 * back end by writing its XML data files (users, config, systems) and check the results in the
 * files it writes under its output folder. Each test logs in and then covers one area: config
 * values, system lists and their changes, document, real-time and room uploads, and how a wrong
 * password, a lost session and a second active session are answered. The "Backend" collection runs
 * these tests one after another with the other classes that share the fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Sellano.Common;
using Sellano.vAnalytics;
using Sellano.vAnalytics.RDS;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;
using Xunit;

namespace Sellano.Tests.Backend
{
    /// <summary>
    /// ServiceWrapper's calls of the four back-end services, against the back-end stand-in.
    /// </summary>
    [Collection("Backend")]
    public class ServiceWrapperTests
    {
        /// <summary>
        /// The single user's password goes into {0}, so a test can store a value other than
        /// BackendFixture.Password and make the client's credentials stop matching.
        /// </summary>
        private const string Users = "<users><user name='collector' password='{0}' admin='true' loggingLevel='Info' sessionTimeout='0' /></users>";
        private readonly BackendFixture _backend;

        public ServiceWrapperTests(BackendFixture backend)
        {
            _backend = backend;
            // xUnit builds a new instance of this class for each test, so this line rewrites
            // users.xml before every test and undoes the other password that
            // WrongPasswordFailsTheLogin stores.
            _backend.WriteData("users.xml", string.Format(Users, BackendFixture.Password));
        }

        private ServiceWrapper LoggedIn()
        {
            var service = _backend.NewServiceWrapper(config: false);
            service.Login();
            return service;
        }

        /// <summary>
        /// The newest file of an output sub-folder once there are more than before and it has been
        /// written (20 s at most).
        /// </summary>
        private string Arrived(string folder, string pattern, int before)
        {
            // Tries 200 times with a 100 ms pause, which is about 20 s. It returns null on
            // timeout, so the caller's Assert.Equal fails on null instead of this helper throwing.
            for (int i = 0; i < 200; i++)
            {
                var files = _backend.Output(folder, pattern);
                // Files that already existed are not counted because of the count taken before the
                // upload. The length check waits until the newest file has content and not only
                // exists.
                if (files.Length > before && new FileInfo(files.Last()).Length > 0)
                {
                    return File.ReadAllText(files.Last());
                }
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void LoginGivesTheServersConfigValues()
        {
            // Three keys: a text value, a number and an empty value. The empty one shows that an
            // empty value falls back to the caller's default in the same way a missing key does.
            _backend.WriteData("config.xml", "<config><configValue><key>van.test.text</key><value>abc</value></configValue>"
                + "<configValue><key>van.test.number</key><value>42</value></configValue><configValue><key>van.test.empty</key><value></value></configValue></config>");
            var service = LoggedIn();
            Assert.True(service.IsSessionAdmin());
            Assert.Equal("abc", service.GetConfigValue("van.test.text"));
            // The stored text "42" comes back as an int, and the default 0 is not used.
            Assert.Equal(42, service.GetConfig("van.test.number", 0));
            Assert.Equal("default", service.GetConfigValue("van.test.empty", "default"));
            Assert.Equal(7, service.GetConfigValue("van.test.missing", 7));
        }

        [Fact]
        public void SystemsComeWithTimeMarksThatGiveOnlyChanges()
        {
            // System 1's status is filled in per write. System 2 has no status and no config
            // values.
            const string systems = "<systems><system><id>1</id><name>MCU 1</name><type>MCU</type><status>{0}</status>"
                + "<configValues><key>MCU-CDR.poll.schedule</key><value>skip</value></configValues></system>"
                + "<system><id>2</id><name>VCS 2</name><type>VCS</type></system></systems>";
            _backend.WriteData("systems.xml", string.Format(systems, "active"));
            var service = LoggedIn();

            var all = service.GetSystems();
            Assert.Equal(new long[] { 1, 2 }, all.Select(s => s.id));
            Assert.Equal("skip", all[0].configValues.Single(c => c.key == "MCU-CDR.poll.schedule").value);
            // Directly after the full list nothing has changed, so the change query returns no
            // systems at all (null) and not an empty array.
            Assert.Null(service.GetSystemsUpdated().ViSystem);

            // The short pause puts the rewrite of systems.xml after the time mark the previous
            // call left.
            Thread.Sleep(20);
            _backend.WriteData("systems.xml", string.Format(systems, "deleted"));
            var changes = service.GetSystemsUpdated();
            // After system 1 turns to "deleted", the change list holds only system 2, and system 1
            // comes back only through deletedSystemIds.
            Assert.Equal(new long[] { 2 }, changes.ViSystem.Select(s => s.id));
            Assert.Equal("1", changes.deletedSystemIds);
            // The change is also recorded on the server as a "system-refresh" entry in
            // messages.txt.
            Assert.Contains("system-refresh", File.ReadAllText(Path.Combine(_backend.OutputDir, "messages.txt")));
        }

        [Fact]
        public void QueuedDocumentIsUploadedByTheSendTask()
        {
            var service = LoggedIn();
            // The count of bodies before the upload lets Arrived skip documents that earlier tests
            // left in the folder.
            int before = _backend.Output("documents", "*.body").Length;
            service.UploadDocument(new Document { name = "MCU 1:status", docType = "McuStatus", systemId = 1, systemName = "MCU 1", systemType = "MCU", body = "<status calls='3'/>" });

            // UploadDocument only queues the document, so the test waits for the send task to
            // write the body.
            Assert.Equal("<status calls='3'/>", Arrived("documents", "*.body", before));
            // The metadata file that sits beside each body carries the document name.
            Assert.Contains("<name>MCU 1:status</name>", File.ReadAllText(_backend.Output("documents", "*.xml").Last()));
        }

        [Fact]
        public void RealTimeFrameAndRoomSyncReachTheServer()
        {
            var service = LoggedIn();
            service.UploadRealTimeSystemDoc("{\"activeCalls\":2}");
            // This file is read at once with no waiting, so the real-time upload is done by the
            // time UploadRealTimeSystemDoc returns.
            Assert.Equal("{\"activeCalls\":2}", File.ReadAllText(_backend.Output("realtime", "*-system.json").Last()));

            service.SyncRooms(new[] { new Room { extId = "room-1@test", name = "Room 1", endpoints = new[] { new Sellano.vAnalytics.RDS.Endpoint { name = "ep1", hostAddress = "ep1.test" } } } });
            string synced = File.ReadAllText(_backend.Output("synced-rooms").Last());
            Assert.Contains("<extId>room-1@test</extId>", synced);
            Assert.Contains("<hostAddress>ep1.test</hostAddress>", synced);
        }

        [Fact]
        public void WrongPasswordFailsTheLogin()
        {
            _backend.WriteData("users.xml", string.Format(Users, "other-pw"));
            // The server's refusal reaches the caller as a FatalException with the fixed message
            // "Login failed", and the server's own text is kept in the inner exception.
            var e = Assert.Throws<FatalException>(() => _backend.NewServiceWrapper(config: false).Login());
            Assert.Equal("Login failed", e.Message);
            Assert.Contains("Invalid user name or password", e.InnerException.Message);
        }

        [Fact]
        public void ExpiredSessionIsAnsweredByANewLogin()
        {
            var service = LoggedIn();
            // The server forgets the sessions, as after its restart.
            string first = service.Session.sessionId;
            // Logging out the current session makes the next call meet an unknown session, and
            // that call must log in again.
            service.Vas.logout(first);
            service.WriteLog(new[] { new LogMessage("Info", "after expiry", DateTime.Now, 1L) });
            string second = service.Session.sessionId;
            service.Vas.logout(second);
            service.GetSystemsUpdated();

            // Both calls after the two logouts logged in anew, so there are three different
            // session ids. The activities check below shows the log message was still sent after
            // the new login.
            Assert.Equal(3, new[] { first, second, service.Session.sessionId }.Distinct().Count());
            Assert.Contains("after expiry", File.ReadAllText(Path.Combine(_backend.OutputDir, "activities.txt")));
        }

        [Fact]
        public void AnotherActiveSessionIsFatal()
        {
            var service = LoggedIn();
            // Another collector logs in with the same user and application.
            var other = new VAnalyticsDataCollectorService { Url = service.Vas.Url };
            // A second client logs in with the same user and the same client app type. The
            // password is encrypted with SimpleCipher keyed on the user name.
            other.login(BackendFixture.User, CipherFactory.Create("SimpleCipher", BackendFixture.User).Encrypt(BackendFixture.Password),
                new ClientInfo { appType = AppConstant.ClientAppType });

            // Once another session is active, a call fails with a FatalException that mentions
            // "active session" and does not log in again.
            Assert.Contains("active session", Assert.Throws<FatalException>(() => service.GetSystemsUpdated()).Message);
            Assert.Contains("active session", Assert.Throws<FatalException>(() => service.WriteLog(new[] { new LogMessage("Info", "x", DateTime.Now, null) })).Message);
        }
    }
}
