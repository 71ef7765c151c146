/*
 * Gives the database collector base a MySQL back end. The constructor builds one connection
 * string, and every connection test, scalar query and table select passes it to MySqlUtil. The two
 * delta selects build SQL text whose comparison and sort order depend on CollectorDirection.
 * Forward polls take rows after the start date in ascending order. Backward polls take rows before
 * it but after BackwardPollLimitDate, in descending order. Each select is capped at `top` rows,
 * and each returned table is renamed to the source table name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NLog;
using Sellano.Common.Database;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public abstract class MySqlDatabaseDataCollector : DatabaseDataCollector
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        protected string ConnectionString;

        protected MySqlDatabaseDataCollector(ViSystem system,
            string defaultPrimaryDbName,
            IDictionary<int, string> defaultSecondaryDbNames = null,
            CollectorDirection direction = CollectorDirection.Default) : base(system, defaultPrimaryDbName, defaultSecondaryDbNames, direction)
        {
            // The port is optional; when ConnInfo has no port entry, null is passed through to
            // MySqlUtil.
            string dbPort = ConnInfo.ContainsKey(ConnInfoKeyPortNumber) ? ConnInfo[ConnInfoKeyPortNumber] : null;
            GenerateConnectionString(system.host, dbPort, GetDbSettings(null).DatabaseName, system.username, system.password);
        }

        /// <summary>
        /// Sealed, so a subclass cannot replace it and the constructor's call always runs this
        /// body.
        /// </summary>
        protected sealed override void GenerateConnectionString(string dbHost, string dbPort, string dbName, string username, string password)
        {
            ConnectionString = MySqlUtil.ConstructConnectionString(dbHost, dbName, username, password, dbPort);
        }

        protected override string DateTimeFormat => "yyyy-MM-dd HH:mm:ss";

        protected override bool TestDatabaseConnection()
        {
            return MySqlUtil.TestConnection(ConnectionString);
        }

        protected override object ExecuteScalar(string query)
        {
            return MySqlUtil.ExecuteScalar(ConnectionString, query);
        }

        protected override TimeZoneInfo GetDatabaseTimeZone()
        {
            try {
                // If the global zone is 'SYSTEM', this returns the server OS zone name; otherwise
                // it returns the configured global zone. A null result or a name unknown to the
                // local machine makes the next lines throw, which is logged and rethrown.
                var tzResult = MySqlUtil.ExecuteScalar(ConnectionString, "SELECT IF('SYSTEM' = @@global.time_zone, @@system_time_zone, @@global.time_zone)");
                var timeZone = tzResult.ToString();
				Logger.Debug("Time zone for MySql database system {0} is \"{1}\"", System.name, timeZone);
                return TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to determine time zone for database system {0}", System.name);
                throw;
            }
        }

        protected override DataTable SelectAll(string tableName)
        {
            var query = $"select * from {tableName}";
            var result = MySqlUtil.SelectFromTable(ConnectionString, query);
            result.TableName = tableName;
            return result;
        }

        protected override DataTable SelectDeltaOnDateExpression(int top, string tableName, string dateColumnAlias, string dateColumnExpr, DateTime startDate)
        {
            // The date expression is both selected under an alias for ORDER BY and repeated in
            // WHERE, because MySQL does not accept select aliases in WHERE.
            var query = $"select {dateColumnExpr} {dateColumnAlias}, x.* from {tableName} x";
            // DateTime.MinValue means there is no prior position, so no filter is added and the
            // first `top` rows in direction order are returned.
            if (startDate > DateTime.MinValue)
            {
                var compareOp = CollectorDirection == CollectorDirection.Backward ? "<" : ">";
                query += $" where ({dateColumnExpr}) {compareOp} '{startDate.ToString("yyyy-MM-dd HH:mm:ss")}'";
                if (CollectorDirection == CollectorDirection.Backward)
                    query += $" and ({dateColumnExpr}) > '{BackwardPollLimitDate.ToString("yyyy-MM-dd HH:mm:ss")}'";
            }
            var orderDir = CollectorDirection == CollectorDirection.Backward ? "DESC" : "ASC";
            query += $" order by {dateColumnAlias} {orderDir} LIMIT {top}";
            var result = MySqlUtil.SelectFromTable(ConnectionString, query);
            result.TableName = tableName;
            return result;
        }

        protected override DataTable SelectDeltaOnCustomExpressions(int top, string tableName, DeltaCustom exps, string orderByColumnName)
        {
            var query = $"select * from {tableName}";
            var hasWhere = false;
            // A null DeltaCustom, an empty expression list, or an empty rendered string all leave
            // the query without a WHERE from the expressions.
            if (exps != null && exps.Expressions.Any())
            {
                var deltaExpr = exps.ToString();
                if (!string.IsNullOrEmpty(deltaExpr))
                {
                    query += $" where {deltaExpr}";
                    hasWhere = true;
                }
            }
            if (CollectorDirection == CollectorDirection.Backward)
                query += $" {(hasWhere ? "and" : "where")} ({orderByColumnName}) > '{BackwardPollLimitDate.ToString(DateTimeFormat)}'";
            var orderDir = CollectorDirection == CollectorDirection.Backward ? "DESC" : "ASC";
            query += $" order by {orderByColumnName} {orderDir} LIMIT {top}";
            var result = MySqlUtil.SelectFromTable(ConnectionString, query);
            result.TableName = tableName;
            return result;
        }
    }
}
