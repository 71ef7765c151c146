/*
 * Runs the Exchange rooms-sync, calendar-log and test-connection collectors against an EWS process
 * whose answers come from the folder named by EWS_DATA_DIR. The constructor sets that variable and
 * copies rooms.xml into the back-end data before any collector exists. Tests change the answers by
 * pointing the variable at an edited copy, and change the system by rewriting systems.xml before
 * creating a new collector. Dispose resets the variable so later tests don't inherit it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.Utils;
using Xunit;

namespace Sellano.Tests.Devices
{
    /// <summary>
    /// The Exchange jobs of "Exchange 1" (stubs/BackendServer/data-exchange, with its rooms.xml for
    /// RDS getRooms) against the EWS stand-in answering from stubs/Ews/data/mail.example.test.xml.
    /// </summary>
    [Collection("Backend")]
    public class ExchangeTests : IDisposable
    {
        private static readonly string Family = Path.Combine(BackendFixture.RepoRoot, "stubs", "BackendServer", "data-exchange");
        private static readonly string EwsData = Path.Combine(BackendFixture.RepoRoot, "stubs", "Ews", "data");
        private readonly BackendFixture _backend;
        private readonly DeviceFamily _exchange;

        public ExchangeTests(BackendFixture backend)
        {
            _backend = backend;
            // Set before the family is built, since the EWS answers are read from this folder.
            Environment.SetEnvironmentVariable("EWS_DATA_DIR", EwsData);
            _exchange = new DeviceFamily(backend, "exchange", start: false);
            backend.WriteData("rooms.xml", File.ReadAllText(Path.Combine(Family, "rooms.xml")));
        }

        [Fact]
        public void RoomsSyncSendsTheExpandedListsOnlyWhenTheyChange()
        {
            // Syncs already present, so only this test's are counted.
            var before = _backend.Output("synced-rooms");
            var collector = _exchange.Collector<ExchgRoomsSyncCollector>("EXCHG");
            collector.Poll();
            collector.Poll(); // same snapshot: nothing sent

            // Two polls of unchanged data must produce exactly one sync.
            var synced = _backend.Output("synced-rooms").Except(before).Select(File.ReadAllText).ToArray();
            Assert.Single(synced);
            // hq-rooms (Room A, nested hq-floor2 with Room B) and branch-rooms (Room C, Room A again)
            Assert.Equal(new[] { "room-a", "room-b", "room-c" }, Regex.Matches(synced[0], @"<extId>([^@]+)@").Cast<Match>().Select(m => m.Groups[1].Value));

            var changed = Path.Combine(_backend.Root, "ews-changed");
            Directory.CreateDirectory(changed);
            // A copy of the answers with Room C's member entry removed.
            File.WriteAllText(Path.Combine(changed, "mail.example.test.xml"),
                File.ReadAllText(Path.Combine(EwsData, "mail.example.test.xml")).Replace("<member address=\"room-c@example.test\" name=\"Room C\"/>", ""));
            // Pointing at the copy changes the snapshot, so the next poll must sync again.
            Environment.SetEnvironmentVariable("EWS_DATA_DIR", changed);
            collector.Poll();
            // The newest sync no longer lists room-c, and this test has now caused two syncs in
            // all.
            Assert.DoesNotContain("room-c@", File.ReadAllText(_backend.Output("synced-rooms").Last()));
            Assert.Equal(2, _backend.Output("synced-rooms").Except(before).Count());
        }

        [Fact]
        public void CalendarLogUploadsDayByDayAndResumesFromTheTimeMark()
        {
            // one-day windows from 6 May 2024 00:00 UTC, one window per poll (batchSize 1)
            var days = (DateTime.UtcNow.Date - new DateTime(2024, 5, 6)).Days;
            var systems = File.ReadAllText(Path.Combine(Family, "systems.xml"));
            // The Replace must match the default text exactly, or the defaults stay in effect.
            _backend.WriteData("systems.xml", systems.Replace("backQueryDays=4000;van.exchg.queryInterval.days=5000", "backQueryDays=" + days + ";van.exchg.queryInterval.days=1;van.exchg.batchSize=1"));
            // This Poll must return false after its one-day batch.
            Assert.False(_exchange.Collector<ExchgCalendarLogCollector>("EXCHG").Poll());

            var day1 = _exchange.Uploaded("documents", 1).Single();
            // The time mark is the end of the first window, one day after its start.
            Assert.Contains("timeMark=2024-05-07T00:00:00.0000000Z;", day1);
            // subjects re-read from the organizer's copy found by its Meeting/0x0023 property
            Assert.Contains("<RoomId>room-a@example.test</RoomId><Name>Design review</Name>", day1);
            Assert.Contains("<RoomId>room-b@example.test</RoomId><Name>Budget sync</Name>", day1);
            Assert.DoesNotContain("Quarterly planning", day1);

            // a new collector (as after a restart) resumes from the last document's timeMark
            _backend.WriteData("systems.xml", systems);
            Assert.True(_exchange.Collector<ExchgCalendarLogCollector>("EXCHG").Poll());
            var day2 = _exchange.Uploaded("documents", 2)[1];
            // The second document starts where the first ended.
            Assert.Contains("<QueryResult start=\"2024-05-07T00:00:00.0000000Z\"", day2);
            Assert.Equal(2, Regex.Matches(day2, "<Name>Quarterly planning</Name>").Count);
            Assert.DoesNotContain("Design review", day2);
            Assert.DoesNotContain("Customer call", day2); // Room C has no endpoint in rooms.xml
        }

        [Theory]
        [InlineData("svc-pw", true)]
        [InlineData("wrong", false)] // refused with (401) Unauthorized
        public void TestConnectionToSystem(string password, bool ok)
        {
            var system = _exchange.System("EXCHG");
            system.password = password;

            var result = CollectorFactory.TestConnectionToSystem(system);

            Assert.Equal(ok, result.Status);
            if (!ok)
            {
                // A wrong password is reported as ApiCallError here, not as Unauthorized.
                Assert.Equal(TestConnectionStatus.ErrorCode.ApiCallError, result.ErrorMessages.Single().Code);
            }
        }

        public void Dispose()
        {
            _exchange.Dispose();
            // Cleared so later tests don't read a stale folder.
            Environment.SetEnvironmentVariable("EWS_DATA_DIR", null);
        }
    }
}
