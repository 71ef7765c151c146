/*
 * Runs MySqlUtil against a live database chosen by environment variables, with local defaults. One
 * test builds a small table and checks typed rows, a scalar count and the server time-zone and
 * offset queries. The other checks that a wrong password makes TestConnection return false rather
 * than throw.
 */
using System;
using System.Data;
using Sellano.Common.Database;
using Xunit;

namespace Sellano.Tests.Common
{
    /// <summary>
    /// Against MariaDB: the database, user and password that .ci/run creates, unless the
    /// SELLANO_TEST_MYSQL_* variables say otherwise.
    /// </summary>
    public class MySqlUtilTests
    {
        private static string Env(string name, string fallback)
        {
            // Only an unset variable falls back; a variable set to an empty string is used as is.
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        private static string ConnectionString(string password)
        {
            // The port fallback is null, so ConstructConnectionString gets no port unless
            // SELLANO_TEST_MYSQL_PORT is set.
            return MySqlUtil.ConstructConnectionString(Env("SELLANO_TEST_MYSQL_HOST", "127.0.0.1"),
                Env("SELLANO_TEST_MYSQL_DATABASE", "sellano_test"), Env("SELLANO_TEST_MYSQL_USER", "sellano"),
                password, Env("SELLANO_TEST_MYSQL_PORT", null));
        }

        [Fact]
        public void CollectorQueriesReturnTypedRowsAndServerTime()
        {
            var cs = ConnectionString(Env("SELLANO_TEST_MYSQL_PASSWORD", "sellano"));
            Assert.True(MySqlUtil.TestConnection(cs));
            // DROP TABLE IF EXISTS makes every run start from the same three rows, whatever an
            // earlier run left behind.
            MySqlUtil.ExecuteScalar(cs, "DROP TABLE IF EXISTS mysqlutil_calls; " +
                "CREATE TABLE mysqlutil_calls (id INT, started DATETIME, caller VARCHAR(20)); " +
                "INSERT INTO mysqlutil_calls VALUES (1, '2024-05-01 10:00:00', 'a'), (2, '2024-05-02 11:30:00', 'b'), (3, '2023-01-01 00:00:00', 'c')");

            // The shape of MySqlDatabaseDataCollector's delta query.
            var table = MySqlUtil.SelectFromTable(cs, "select started d, x.* from mysqlutil_calls x" +
                " where (started) > '2024-01-01 00:00:00' order by d ASC LIMIT 10");
            // The 2023 row fails the filter, and ascending order by d puts the 2024-05-02 row
            // second, hence Rows[1].
            Assert.Equal(2, table.Rows.Count);
            // The aliased copy of started has to keep its DATETIME type as DateTime rather than
            // come back as text.
            Assert.Equal(typeof(DateTime), table.Columns["d"].DataType);
            Assert.Equal(new DateTime(2024, 5, 2, 11, 30, 0), table.Rows[1]["started"]);
            Assert.Equal("b", table.Rows[1]["caller"]);
            // Convert.ToInt64 keeps the check independent of which integer type the count is boxed
            // as.
            Assert.Equal(3L, Convert.ToInt64(MySqlUtil.ExecuteScalar(cs, "select count(*) from mysqlutil_calls")));

            // What GetDatabaseTimeZone and DatabaseUtil.GetDatabaseTimeOffset read.
            var zone = MySqlUtil.ExecuteScalar(cs, "SELECT IF('SYSTEM' = @@global.time_zone, @@system_time_zone, @@global.time_zone)");
            Assert.False(string.IsNullOrEmpty(zone.ToString()));
            // The offset is rounded to whole minutes: for example 7199 s / 60 = 119.98, rounded to
            // 120, times 60 gives 7200 s, read back as a TimeSpan of 02:00.
            var offset = MySqlUtil.ExecuteScalar(cs, "SELECT SEC_TO_TIME((ROUND(TIME_TO_SEC(TIMEDIFF(NOW(), UTC_TIMESTAMP))/60)) * 60)");
            Assert.IsType<TimeSpan>(offset);
        }

        [Fact]
        public void WrongPasswordFailsTheConnectionTest()
        {
            Assert.False(MySqlUtil.TestConnection(ConnectionString("not-the-password")));
        }
    }
}
