/*
 * Runs the collector's reads against SQL Server through SqlUtil, with one connection string built
 * at construction from host, optional port, primary database name and credentials. Delta reads
 * take the top N rows ordered by a date. Forward polling takes later rows ascending; backward
 * polling takes earlier rows descending, bounded below by BackwardPollLimitDate. The server's time
 * zone is read from its registry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NLog;
using Sellano.Common.Database;
using Sellano.Common.Extensions;
using Sellano.Common.Timing;
using Sellano.vAnalytics.DAIS;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public abstract class SqlDatabaseDataCollector : DatabaseDataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string AuthValueWindows = "Windows";
        
        /// <summary>
        /// Written only by GenerateConnectionString, which the constructor calls, so it is set
        /// before any query method reads it.
        /// </summary>
        protected string ConnectionString;

        protected SqlDatabaseDataCollector(ViSystem system, string defaultPrimaryDbName, IDictionary<int, string> defaultSecondaryDbNames = null, CollectorDirection direction = CollectorDirection.Default)
            : base(system, defaultPrimaryDbName, defaultSecondaryDbNames, direction)
        {
            // Port stays null when ConnInfo has no port entry.
            var port = ConnInfo.ContainsKey(ConnInfoKeyPortNumber) ? ConnInfo[ConnInfoKeyPortNumber] : null;
            GenerateConnectionString(system.host, port, GetDbSettings(null).DatabaseName, system.username, system.password);
        }

        protected sealed override void GenerateConnectionString(string dbHost, string dbPort, string dbName, string username, string password)
        {
            var serverHost = SqlUtil.ComposeServerUri(dbHost, dbPort);
            // Windows authentication is chosen only when the auth entry equals "Windows" exactly.
            // string.Equals is ordinal and case-sensitive, so "windows" falls back to credential
            // login.
            bool auth = ConnInfo.ContainsKey(ConnInfoKeyAuth) && string.Equals(ConnInfo[ConnInfoKeyAuth], AuthValueWindows);
            ConnectionString = SqlUtil.ConstructConnectionString(serverHost, dbName, username, password, auth);
        }

        protected override string DateTimeFormat
        {
            get { return "MM/dd/yy HH:mm:ss.fff"; }
        }

        protected override bool TestDatabaseConnection()
        {
            return SqlUtil.TestConnection(ConnectionString);
        }

        protected override object ExecuteScalar(string query)
        {
            return SqlUtil.ExecuteScalar(ConnectionString, query);
        }

        protected override TimeZoneInfo GetDatabaseTimeZone()
        {
            try
            {
                var timeZone = SqlUtil.ExecuteScalar(ConnectionString,
                    "DECLARE @TimeZone VARCHAR(100); EXEC MASTER.dbo.xp_regread 'HKEY_LOCAL_MACHINE', 'SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation', 'TimeZoneKeyName', @TimeZone OUT SELECT @TimeZone")
                    .ToString();

                Logger.Debug("Time zone for SQL database system {0} is \"{1}\"", System.name, timeZone);
                // Throws when the server's key name is unknown on this machine, which lands in the
                // catch below.
                return TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to determine time zone for database system {0}", System.name);
                // Rethrows after logging, keeping the original stack trace, so callers still see
                // the failure.
                throw;
            }
        }

        protected override DataTable SelectAll(string tableName)
        {
            var query = String.Format("select * from [{0}]", tableName);
            var table = SqlUtil.SelectFromTable(ConnectionString, query);
            table.TableName = tableName;
            return table;
        }

        protected override DataTable SelectDeltaOnDateExpression(int top, string tableName, string dateColumnAlias, string dateColumnExpr, DateTime startDate)
        {
            // The date expression is selected under its alias so the order by can use it. Top 500,
            // expression x.Start, alias d and table Calls give "select top 500 x.Start d, x.* from
            // [Calls] x".
            var query = String.Format("select top {0} {1} {2}, x.* from [{3}] x", top, dateColumnExpr, dateColumnAlias, tableName);

            // If start date is specified, add date clause.
            if (startDate > DateTime.MinValue)
            {
                // DateTime.MinValue means no start point, so no where clause is added. Both
                // operators are strict, so a row stamped exactly at startDate is not read again.
                string op = (CollectorDirection == CollectorDirection.Backward) ? "<" : ">";
                query += String.Format(" where ({0}) {1} '{2}'", dateColumnExpr, op, startDate.ToString("MM/dd/yy HH:mm:ss.fff"));

                // When polling backward, set the lower date limit.
                if (CollectorDirection == CollectorDirection.Backward)
                {
                    // Only reached with a start date, giving a window strictly between
                    // BackwardPollLimitDate and startDate.
                    query += String.Format(" and ({0}) > '{1}'", dateColumnExpr, BackwardPollLimitDate.ToString("MM/dd/yy HH:mm:ss.fff"));
                }
            }

            // Order by date.
            var direction = (CollectorDirection == CollectorDirection.Backward) ? "DESC" : "ASC";
            // DESC makes the top N the newest rows below startDate; ASC makes it the oldest rows
            // after it.
            query += String.Format(" order by {0} {1}", dateColumnAlias, direction);
            
            var table = SqlUtil.SelectFromTable(ConnectionString, query);
            table.TableName = tableName;
            return table;
        }

        protected override DataTable SelectDeltaOnCustomExpressions(int top, string tableName, DeltaCustom exps, string orderByColumnName)
        {
            var query = String.Format("select top {0} * from [{1}]", top, tableName);

            // Optional where clause
            bool hasWhereClause = false;
            // A filter is added only when exps is non-null, has expressions and renders to
            // non-empty text. hasWhereClause then decides whether the backward limit joins with
            // "and" or opens "where".
            if (exps != null && exps.Expressions.Any())
            {
                var filterExpression = exps.ToString();
                if (!String.IsNullOrEmpty(filterExpression))
                {
                    query += String.Format(" where {0}", filterExpression);
                    hasWhereClause = true;
                }    
            }

            // When polling backward, set the lower date limit.
            if (CollectorDirection == CollectorDirection.Backward)
            {
                // The backward lower limit applies whether or not a filter exists, formatted with
                // DateTimeFormat.
                query += String.Format(" {0} ({1}) > '{2}'", hasWhereClause ? "and" : "where", orderByColumnName, BackwardPollLimitDate.ToString(this.DateTimeFormat));
            }

            // Order by date.
            var direction = (CollectorDirection == CollectorDirection.Backward) ? "DESC" : "ASC";
            query += String.Format(" order by {0} {1}", orderByColumnName, direction);
            
            var table = SqlUtil.SelectFromTable(ConnectionString, query);
            table.TableName = tableName;
            return table;
        }
    }
}
