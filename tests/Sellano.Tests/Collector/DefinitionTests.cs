/*
 * Tests database collectors that are driven by a definition XML, and the date format each system
 * type uses in delta clauses. The first test creates four MariaDB tables and builds a WIRE system
 * whose config value carries the definition. It polls, adds one row per table, polls again, and
 * then reads the uploaded document bodies back to see which rows each poll sent. The second test
 * reads the collector's non-public DateTimeFormat through reflection and renders a DeltaCustom
 * clause with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Sellano.Common;
using Sellano.Common.Database;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;
using Xunit;

namespace Sellano.Tests.Collector
{
    /// <summary>
    /// DatabaseDataCollector reads the fetch sets of its "&lt;DocumentType&gt;.definition" XML and
    /// polls them: through WireDataCollector against MariaDB (the database .ci/run creates, unless
    /// SELLANO_TEST_MYSQL_* say otherwise), uploading to the back-end stand-in.
    /// </summary>
    [Collection("Backend")]
    public class DefinitionTests
    {
        /// <summary>
        /// The assert "never" (select 0) is the condition of the "skipped" set, and the test
        /// expects that set never to be uploaded. The three delta tables track progress by id, by a
        /// date column and by an expression with an alias.
        /// </summary>
        private const string Definition = @"<Definition>
  <Assert key='never' query='select 0'/>
  <FullFetchSet name='config' uploadDocName='cfg'><Table name='def_rooms'/></FullFetchSet>
  <FullFetchSet name='skipped' condition='never' uploadDocName='skipped'><Table name='def_rooms'/></FullFetchSet>
  <DeltaFetchSet name='cdr'>
    <Table name='def_calls' type='ById' key='id'/>
    <Table name='def_events' type='ByDate' key='at'/>
    <Table name='def_qos' type='ByExpr' key='addtime(day, tm)' alias='d'/>
  </DeltaFetchSet>
</Definition>";

        private readonly BackendFixture _backend;

        public DefinitionTests(BackendFixture backend)
        {
            _backend = backend;
            // Each test first logs in at the back end with a new ServiceWrapper.
            backend.NewServiceWrapper(config: false).Login();
        }

        private static string Env(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        /// <summary>
        /// The values of one column of one table, per uploaded document of that name, in upload order.
        /// </summary>
        private List<string> Uploaded(string docName, string table, string column, int count)
        {
            for (int i = 0; i < 100; i++)
            {
                // Takes each metadata file that has a body beside it and a name element equal to
                // docName, and loads that body. The order follows the file listing.
                var bodies = _backend.Output("documents", "*.xml")
                    .Where(f => File.Exists(Path.ChangeExtension(f, ".body")) && XDocument.Load(f).Descendants("name").Any(n => n.Value == docName))
                    .Select(f => XDocument.Load(Path.ChangeExtension(f, ".body"))).ToList();
                // A count of 0 returns at once, so a document name that is never uploaded gives an
                // empty list.
                if (bodies.Count >= count)
                {
                    // Gives one string per body: the column values of the named table's rows
                    // joined by commas, for example "r1,r2".
                    return bodies.Select(b => string.Join(",", b.Descendants("table").Where(t => (string)t.Attribute("name") == table)
                        .Descendants("row").Select(r => r.Element(column).Value))).ToList();
                }
                Thread.Sleep(100);
            }
            // After 100 tries at 100 ms each, about 10 s, it throws with the document name.
            throw new TimeoutException(docName);
        }

        [Fact]
        public void FullSetsAreReadWholeAndDeltaSetsFromTheirProgress()
        {
            string host = Env("SELLANO_TEST_MYSQL_HOST", "127.0.0.1"), db = Env("SELLANO_TEST_MYSQL_DATABASE", "sellano_test");
            string user = Env("SELLANO_TEST_MYSQL_USER", "sellano"), password = Env("SELLANO_TEST_MYSQL_PASSWORD", "sellano");
            // The port has no default. It stays null when unset and is then also left out of
            // connInfo.
            string port = Env("SELLANO_TEST_MYSQL_PORT", null);
            var cs = MySqlUtil.ConstructConnectionString(host, db, user, password, port);
            // Dropping and recreating the tables makes every run start from the same two rows per
            // table.
            MySqlUtil.ExecuteScalar(cs, "DROP TABLE IF EXISTS def_rooms, def_calls, def_events, def_qos; " +
                "CREATE TABLE def_rooms (name VARCHAR(20)); CREATE TABLE def_calls (id INT); " +
                "CREATE TABLE def_events (at DATETIME, what VARCHAR(20)); CREATE TABLE def_qos (day DATE, tm TIME, loss INT); " +
                "INSERT INTO def_rooms VALUES ('r1'), ('r2'); INSERT INTO def_calls VALUES (1), (2); " +
                "INSERT INTO def_events VALUES ('2024-05-01 10:00:00', 'e1'), ('2024-05-01 11:00:00', 'e2'); " +
                "INSERT INTO def_qos VALUES ('2024-05-01', '10:00:00', 1), ('2024-05-02', '09:00:00', 2)");

            var connInfo = new Dictionary<string, string> { { "DatabaseName", db }, { "TimeZone", "UTC" } };
            if (port != null)
            {
                connInfo["PortNumber"] = port;
            }
            // The definition reaches the collector through the "WireData.definition" config value.
            // The uploaded documents are named after the system, for example "wire-def:WireData".
            var system = new ViSystem
            {
                id = 41, name = "wire-def", type = "WIRE", host = host, username = user, password = password,
                connInfo = connInfo.ComposeData(),
                configValues = new[] { new ConfigValue { key = "WireData.definition", value = Definition } }
            };
            var collector = CollectorFactory.CreateCollectorsForSystem(system).Single();
            Assert.True(collector.Poll());
            // The test waits for the first delta document before it inserts more rows, so the new
            // rows can only arrive with the second poll.
            Uploaded("wire-def:WireData", "def_calls", "id", 1);
            // Each table gets one new row. The new def_qos row (2024-05-02 10:00) lies after the
            // largest addtime(day, tm) so far, which is 2024-05-02 09:00.
            MySqlUtil.ExecuteScalar(cs, "INSERT INTO def_rooms VALUES ('r3'); INSERT INTO def_calls VALUES (3); " +
                "INSERT INTO def_events VALUES ('2024-05-01 12:00:00', 'e3'); INSERT INTO def_qos VALUES ('2024-05-02', '10:00:00', 3)");
            Assert.True(collector.Poll());

            // The full set is read whole on each poll, giving "r1,r2" and then "r1,r2,r3". Each
            // delta table sends only the rows after its progress, so its second document holds
            // just the new row.
            Assert.Equal(new[] { "r1,r2", "r1,r2,r3" }, Uploaded("wire-def:WireData:cfg", "def_rooms", "name", 2));
            Assert.Equal(new[] { "1,2", "3" }, Uploaded("wire-def:WireData", "def_calls", "id", 2));
            Assert.Equal(new[] { "e1,e2", "e3" }, Uploaded("wire-def:WireData", "def_events", "what", 2));
            Assert.Equal(new[] { "1,2", "3" }, Uploaded("wire-def:WireData", "def_qos", "loss", 2));
            // The "skipped" set's condition query returns 0, so no document with its name is
            // found.
            Assert.Empty(Uploaded("wire-def:WireData:skipped", "def_rooms", "name", 0));
        }

        /// <summary>
        /// The where clause of a date-and-id delta, in each dialect's date format.
        /// </summary>
        [Theory]
        [InlineData("WIRE", "(EndTime > '2024-05-01 10:00:00' OR Id > 500)")]
        [InlineData("TMS", "(EndTime > '05/01/24 10:00:00.000' OR Id > 500)")]
        public void DeltaClauseTakesTheDialectsDateFormat(string type, string expected)
        {
            var collector = CollectorFactory.CreateCollectorsForSystem(new ViSystem { id = 42, name = "db", type = type, host = "127.0.0.1", username = "u", password = "p" }).Single();
            // DateTimeFormat is non-public, so reflection reads it from the collector that the
            // factory built for the given type.
            var format = (string)typeof(DatabaseDataCollector).GetProperty("DateTimeFormat", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(collector);
            // The clause is EndTime > date OR Id > 500. ApplyFormats writes the date in the
            // collector's format and quoted, as in the expected strings, and writes the number
            // without quotes.
            var clause = new DeltaCustom(new[]
            {
                new DeltaCustom.Expression(new Identifier("EndTime"), RelationalOperator.Greater, new DateTime(2024, 5, 1, 10, 0, 0)),
                new DeltaCustom.Expression(ConditionalOperator.Or),
                new DeltaCustom.Expression(new Identifier("Id"), RelationalOperator.Greater, 500L)
            }).SetDateTimeFormat(format).ApplyFormats();
            Assert.Equal(expected, clause.ToString());
        }
    }
}
