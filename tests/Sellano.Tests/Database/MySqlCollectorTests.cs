using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Sellano.Common;
using Sellano.Common.Database;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;
using Xunit;

namespace Sellano.Tests.Database
{
    /// <summary>
    /// The MySQL jobs against MariaDB (the databases voipmonitor, portal2 and sellano_test and the
    /// user sellano that .ci/run creates), with the systems, definitions and SQL of
    /// stubs/BackendServer/data-database, uploading to the back-end stand-in.
    /// </summary>
    [Collection("Backend")]
    public class MySqlCollectorTests
    {
        private readonly BackendFixture _backend;

        public MySqlCollectorTests(BackendFixture backend)
        {
            _backend = backend;
        }

        private static string Connection(string database)
        {
            // Every helper connects as the sellano user to the local server, choosing only the
            // database.
            return MySqlUtil.ConstructConnectionString("127.0.0.1", database, "sellano", "sellano", null);
        }

        private static void Load(string database)
        {
            // The script is found by database name, for example voipmonitor.sql under
            // data-database, and is run as one batch.
            MySqlUtil.ExecuteScalar(Connection(database),
                File.ReadAllText(Path.Combine(BackendFixture.RepoRoot, "stubs", "BackendServer", "data-database", database + ".sql")));
        }

        /// <summary>
        /// The instant a DATETIME of the database stands for, in the zone the database reports.
        /// </summary>
        private static DateTime Utc(string database, DateTime wallClock)
        {
            // @@global.time_zone is 'SYSTEM' when the server follows the host's zone, and then
            // @@system_time_zone names that zone.
            var zone = MySqlUtil.ExecuteScalar(Connection(database), "SELECT IF('SYSTEM' = @@global.time_zone, @@system_time_zone, @@global.time_zone)");
            // The name must be an id the runtime knows, or FindSystemTimeZoneById throws. In a
            // zone two hours ahead of UTC, a stored 09:00 gives 07:00Z.
            return TimeZoneInfo.ConvertTimeToUtc(wallClock, TimeZoneInfo.FindSystemTimeZoneById(zone.ToString()));
        }

        /// <summary>
        /// Of the first total documents uploaded since the family started, those of that name, each
        /// as its metadata and its body.
        /// </summary>
        private static Tuple<string, XDocument>[] Documents(DeviceFamily family, int total, string name)
        {
            // The name filter includes the surrounding tags, so "Wire 1:WireData" does not match
            // "Wire 1:WireData:sensors". The metadata is the text of the first metadata element.
            // The body search starts at index 5, which skips an XML declaration at the very start
            // of the upload and parses the embedded document.
            return family.Uploaded("documents", total).Where(d => d.Contains("<name>" + name + "</name>"))
                .Select(d => Tuple.Create(Regex.Match(d, "<metadata>(.*?)</metadata>").Groups[1].Value, XDocument.Parse(d.Substring(d.IndexOf("<?xml", 5, StringComparison.Ordinal)))))
                .ToArray();
        }

        private static string[] Values(XDocument body, string table, string column)
        {
            // Returns an empty array when no table has that name. A row without the column makes
            // Element return null and the lookup throws.
            return body.Descendants("table").Where(t => (string)t.Attribute("name") == table).Descendants("row").Select(r => r.Element(column).Value).ToArray();
        }

        [Fact]
        public void WireUploadsItsSetsInDocumentsOfAtMostTheRowLimitAndResumesFromTheLastDocument()
        {
            Load("voipmonitor");
            // seq_1_to_10000 is MariaDB's Sequence engine table, so this adds IDs 101 to 10100,
            // all with the same calldate.
            MySqlUtil.ExecuteScalar(Connection("voipmonitor"), "INSERT INTO cdr (ID, calldate, caller) SELECT 100 + seq, '2024-05-02 08:00:00', 'bulk' FROM seq_1_to_10000");
            MySqlUtil.ExecuteScalar(Connection("sellano_test"), "DROP TABLE IF EXISTS sensors; CREATE TABLE sensors (id_sensor INT, name VARCHAR(64)); INSERT INTO sensors VALUES (2, 'sensor-branch')");
            using (var family = new DeviceFamily(_backend, "database", start: false))
            {
                var system = family.System("WIRE");
                // connInfo names the second database, where the sensors table is read, and carries
                // the password encrypted with the SimpleCipher.
                system.connInfo = "DatabaseName2=sellano_test;Username2=sellano;Password2=" + CipherFactory.Create("SimpleCipher", "sellano").Encrypt("sellano");
                // The system yields exactly one collector, and its single poll uploads all three
                // documents.
                Assert.True(CollectorFactory.CreateCollectorsForSystem(system).Single().Poll());

                // The sensors of the second database; the calls in one document of 10000 rows and one of the rest.
                Assert.Equal(new[] { "sensor-branch" }, Values(Documents(family, 3, "Wire 1:WireData:sensors")[0].Item2, "sensors", "name"));
                var calls = Documents(family, 3, "Wire 1:WireData");
                // The script's IDs 1 to 3 plus 101 to 10097 fill the first document to its
                // 10000-row limit. IDs 10098 to 10100 go to the next document.
                Assert.Equal(10000, Values(calls[0].Item2, "cdr", "ID").Length);
                Assert.Empty(Values(calls[0].Item2, "register_state", "ID"));
                // The metadata holds the next ID to fetch, one past the last one sent (10097 + 1),
                // and register_state=0 because that table has not been read yet.
                Assert.Equal("cdr=10098;register_state=0;", calls[0].Item1);
                Assert.Equal(new[] { "10098", "10099", "10100" }, Values(calls[1].Item2, "cdr", "ID"));
                Assert.Equal(new[] { "1", "2" }, Values(calls[1].Item2, "register_state", "ID"));
                // A calldate is stored as database-zone wall-clock time and uploaded as the ISO
                // "o" form of its UTC instant.
                Assert.Equal(Utc("voipmonitor", new DateTime(2024, 5, 1, 9, 0, 0)).ToString("o"), Values(calls[0].Item2, "cdr", "calldate")[0]);
                var registered = calls[1].Item2.Descendants("created_at").First();
                // created_at values are uploaded marked as UTC and are not shifted.
                Assert.Equal("UTC", (string)registered.Attribute("timeZone"));
                Assert.Equal("2024-05-01T08:00:00.0000000Z", registered.Value);
                // Dividing ticks by 10000 gives milliseconds since 0001-01-01, the unit the
                // metadata uses for the last registration time.
                var lastRegistration = new DateTime(2024, 5, 1, 8, 1, 0, DateTimeKind.Utc).Ticks / 10000;
                Assert.Equal("cdr=10101;register_state=" + lastRegistration + ";", calls[1].Item1);

                // A new collector, as after a restart, goes on from the metadata of the last document.
                MySqlUtil.ExecuteScalar(Connection("voipmonitor"), "INSERT INTO cdr (ID, calldate, caller) VALUES (10101, '2024-05-03 08:00:00', 'new'); " +
                    "INSERT INTO register_state (ID, created_at) VALUES (3, '2024-05-01 09:00:00')");
                Assert.True(CollectorFactory.CreateCollectorsForSystem(system).Single().Poll());
                // Five uploads take in the second poll's documents too, and index 2 is the third
                // calls document.
                var resumed = Documents(family, 5, "Wire 1:WireData")[2].Item2;
                Assert.Equal(new[] { "10101" }, Values(resumed, "cdr", "ID"));
                Assert.Equal(new[] { "3" }, Values(resumed, "register_state", "ID"));
            }
        }

        [Fact]
        public void DateAndIdDeltaFetchesAModifiedRowOnceAndKeepsItsPlace()
        {
            Load("voipmonitor");
            using (var family = new DeviceFamily(_backend, "database", start: false))
            {
                // A system id of its own keeps its progress apart from the other Wire test's.
                var system = new ViSystem(family.System("WIRE")) { id = 1902 };
                system.configValues = new[] { new ConfigValue { key = "WireData.definition", value =
                    "<Definition><DeltaFetchSet name=\"calls\"><Table name=\"cdr\" type=\"ByDateAndId\" key=\"calldate;ID\"/></DeltaFetchSet></Definition>" } };
                // Each poll builds a new collector, as after a restart, and returns the cdr IDs of
                // the nth upload, which here is always a calls document.
                Func<int, string[]> poll = n =>
                {
                    Assert.True(CollectorFactory.CreateCollectorsForSystem(system).Single().Poll());
                    return Values(Documents(family, n, "Wire 1:WireData")[n - 1].Item2, "cdr", "ID");
                };
                // The first poll starts from no position, so it sends all three script rows.
                Assert.Equal(new[] { "1", "2", "3" }, poll(1));

                // A low id modified later than the highest id, then rows added with earlier dates.
                MySqlUtil.ExecuteScalar(Connection("voipmonitor"), "UPDATE cdr SET calldate = '2024-06-01 00:00:00' WHERE ID = 1");
                // After ID 1 is moved to June it is sent again, once.
                Assert.Equal(new[] { "1" }, poll(2));
                MySqlUtil.ExecuteScalar(Connection("voipmonitor"), "INSERT INTO cdr (ID, calldate, caller) VALUES (4, '2024-05-02 08:00:00', 'new')");
                // ID 4 is dated before the June row the last poll ended on, yet it is fetched, and
                // ID 1 is not repeated.
                Assert.Equal(new[] { "4" }, poll(3));
                MySqlUtil.ExecuteScalar(Connection("voipmonitor"), "INSERT INTO cdr (ID, calldate, caller) VALUES (5, '2024-05-03 08:00:00', 'new')");
                Assert.Equal(new[] { "5" }, poll(4));
            }
        }

        [Fact]
        public void VidyoPollsThePortalApiAndTheCdrDatabaseAndTestsEachPart()
        {
            Load("portal2");
            using (var family = new DeviceFamily(_backend, "database", deviceData: "vidyo"))
            {
                var system = family.System("VIDYO");
                // Every test type must pass on its own; the message names the type that failed.
                foreach (CollectorFactory.TestTypes testType in Enum.GetValues(typeof(CollectorFactory.TestTypes)))
                {
                    Assert.True(CollectorFactory.TestConnectionToSystem(system, testType).Status, testType.ToString());
                }
                // Only the database user changes, so the API-only test still passes while the
                // data-only test reports the CDR collector's error.
                var wrongDbUser = new ViSystem(system) { connInfo = system.connInfo.Replace("Username2=sellano", "Username2=nobody") };
                Assert.True(CollectorFactory.TestConnectionToSystem(wrongDbUser, CollectorFactory.TestTypes.ApiOnly).Status);
                Assert.Contains(VidyoCdrDataCollector.ErrorMsg, CollectorFactory.TestConnectionToSystem(wrongDbUser, CollectorFactory.TestTypes.DataOnly).ToString());
                // Without a test type, the connection test fails when the database part fails.
                Assert.False(CollectorFactory.TestConnectionToSystem(wrongDbUser).Status);

                var collectors = CollectorFactory.CreateCollectorsForSystem(system);
                Assert.Equal(new[] { "VidyoData", "VidyoCdrData" }, collectors.Select(c => c.DocumentType));
                collectors.ForEach(c => Assert.True(c.Poll()));

                // Six uploads are the five portal parts checked below plus the single calls
                // document.
                var docs = family.Uploaded("documents", 6);
                foreach (var part in new[] { "tenants", "licenses", "networkComponents", "routerPools", "locationTags" })
                {
                    Assert.Contains(docs, d => d.Contains("<name>Vidyo 1:" + part + "</name>"));
                }
                Assert.Contains(docs, d => d.Contains(">Sales</tenantName>"));
                // The assert "replay" fails (no table Recordings), so its set is skipped; the calls
                // come by their expression, whose alias column is dropped, with their times in UTC.
                Assert.DoesNotContain(docs, d => d.Contains("VidyoCdrData:recordings"));
                var calls = Documents(family, 6, "Vidyo 1:VidyoCdrData").Single();
                Assert.Equal(new[] { "1", "2", "3" }, Values(calls.Item2, "ConferenceCall2", "CallID"));
                Assert.Empty(calls.Item2.Descendants("LastEventTime"));
                Assert.Equal(Utc("portal2", new DateTime(2024, 5, 1, 10, 0, 0)).ToString("o"), Values(calls.Item2, "ConferenceCall2", "JoinTime")[0]);
                // The metadata holds the 11:00 database time, converted to UTC, in milliseconds.
                Assert.Equal("ConferenceCall2=" + Utc("portal2", new DateTime(2024, 5, 1, 11, 0, 0)).Ticks / 10000 + ";", calls.Item1);

                // With a DatabaseName of its own the asserts run on that database, where Recordings exists.
                MySqlUtil.ExecuteScalar(Connection("sellano_test"), "DROP TABLE IF EXISTS Recordings; CREATE TABLE Recordings (RecordingID INT); INSERT INTO Recordings VALUES (7)");
                // connInfo is used as a semicolon-terminated list, so the extra key is appended
                // after the last entry.
                var ownDatabase = new ViSystem(system) { connInfo = system.connInfo + "DatabaseName=sellano_test;" };
                Assert.True(CollectorFactory.CreateCollectorsForSystem(ownDatabase).Last().Poll());
                // The seventh upload is the recordings set that the own-database run now includes.
                Assert.Equal(new[] { "7" }, Values(Documents(family, 7, "Vidyo 1:VidyoCdrData:recordings").Single().Item2, "Recordings", "RecordingID"));
            }
        }
    }
}
