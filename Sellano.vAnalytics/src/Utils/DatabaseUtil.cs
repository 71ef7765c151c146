/*
 * Sends database operations to a provider-specific helper by switching on a DbProvider value:
 * SqlUtil handles MS SQL, MySqlUtil handles MySQL, and any other provider throws
 * NotSupportedException. Each method first rejects a null or empty hostname or connection string,
 * then makes one helper call and returns its result unchanged. A caller typically builds a string
 * with BuildConnectionString and passes that string, with the same provider, to the other methods.
 * No state is kept between calls. Most methods default to MsSql, but GetDatabaseTimeOffset
 * defaults to MySql and supports only that provider.
 */
using System;
using System.Data;
using Sellano.Common.Database;

namespace Sellano.vAnalytics.Utils
{
    public class DatabaseUtil
    {
        /// <summary>
        /// Builds connection string based on target database
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="portNumber"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="dbProvider"></param>
        /// <param name="isWindowsAuth"></param>
        /// <returns></returns>

        public static string BuildConnectionString(string hostname, string portNumber, string database, string username, string password, DbProvider dbProvider = DbProvider.MsSql, bool isWindowsAuth = false)
        {
            // Only the hostname is checked here; port, database and credentials go to the helpers
            // exactly as given.
            if (string.IsNullOrEmpty(hostname))
            {
                throw new ArgumentNullException("hostname");
            }
            string connectionString;
            switch (dbProvider)
            {
                case DbProvider.MsSql:
                    // For MS SQL the port is folded into the server part first, and isWindowsAuth
                    // is passed on only for this provider.
                    hostname = SqlUtil.ComposeServerUri(hostname, portNumber);
                    connectionString = SqlUtil.ConstructConnectionString(hostname, database, username,
                        password, isWindowsAuth);
                    break;
                case DbProvider.MySql:
                    // MySQL takes the port as a separate argument, and isWindowsAuth is not used.
                    connectionString = MySqlUtil.ConstructConnectionString(hostname, database, username,
                        password, portNumber);
                    break;
                default:
                    throw new NotSupportedException("The BuildConnectionString operation for specified DbProvider is not supported yet.");
            }

            return connectionString;
        }

        /// <summary>
        /// Tests connection to supplied database
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbProvider"></param>
        /// <returns></returns>
        public static bool TestConnection(string connectionString, DbProvider dbProvider = DbProvider.MsSql)
        {
            // An empty string is rejected the same way as null, before any provider code runs.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            bool isConnected;
            switch (dbProvider)
            {
                case DbProvider.MsSql:
                    isConnected = SqlUtil.TestConnection(connectionString);
                    break;
                case DbProvider.MySql:
                    isConnected = MySqlUtil.TestConnection(connectionString);
                    break;
                default:
                    throw new NotSupportedException("The TestConnection operation for specified DbProvider is not supported yet.");
            }

            return isConnected;
        }

        /// <summary>
        /// Executes a scalar request.
        /// </summary>
        /// <param name="connectionString">Connection string to use for the request.</param>
        /// <param name="sqlQuery">SQL Query to execute.</param>
        /// <param name="dbProvider"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string connectionString, string sqlQuery, DbProvider dbProvider = DbProvider.MsSql)
        {
            // Only the connection string is checked; sqlQuery reaches the helper as given,
            // including null or empty.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            object scalarResult;
            switch (dbProvider)
            {
                case DbProvider.MsSql:
                    scalarResult = SqlUtil.ExecuteScalar(connectionString, sqlQuery);
                    break;
                case DbProvider.MySql:
                    scalarResult = MySqlUtil.ExecuteScalar(connectionString, sqlQuery);
                    break;
                default:
                    throw new NotSupportedException("The ExecuteScalar operation for specified DbProvider is not supported yet.");
            }


            return scalarResult;
        }

        /// <summary>
        /// Executes a query.
        /// </summary>
        /// <param name="connectionString">Connection string to use for the request.</param>
        /// <param name="sqlQuery">SQL Query to execute.</param>
        /// <param name="dbProvider"></param>
        /// <returns></returns>
        public static DataTable ExecuteQuery(string connectionString, string sqlQuery, DbProvider dbProvider = DbProvider.MsSql)
        {
            // Returns the helper's DataTable directly; DataTableExtension can turn it into per-row
            // dictionaries or dynamic objects.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            DataTable queryResults;
            switch (dbProvider)
            {
                case DbProvider.MsSql:
                    queryResults = SqlUtil.ExecuteQuery(connectionString, sqlQuery);
                    break;
                case DbProvider.MySql:
                    queryResults = MySqlUtil.ExecuteQuery(connectionString, sqlQuery);
                    break;
                default:
                    throw new NotSupportedException("The ExecuteScalar operation for specified DbProvider is not supported yet.");
            }

            return queryResults;
        }

        /// <summary>
        /// Unlike the other methods, the default here is MySql, and passing MsSql throws
        /// NotSupportedException.
        /// </summary>
        public static TimeSpan GetDatabaseTimeOffset(string connectionString, DbProvider dbProvider = DbProvider.MySql)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            object utcOffset;
            switch (dbProvider)
            {
                case DbProvider.MySql:
                    // TIMEDIFF gives the server's local time minus UTC, and TIME_TO_SEC turns that
                    // into seconds. The seconds are divided by 60, rounded to whole minutes and
                    // multiplied back. For example, 3629 seconds becomes 60.48, then 60, then
                    // 3600, which is returned as 01:00:00. Half-hour zones survive: 19800 seconds
                    // comes back as 05:30:00.
                    utcOffset  = MySqlUtil.ExecuteScalar(connectionString, "SELECT SEC_TO_TIME((ROUND(TIME_TO_SEC(TIMEDIFF(NOW(), UTC_TIMESTAMP))/60)) * 60)");
                    break;
                default:
                    throw new NotSupportedException("The GetDatabaseTimeOffset operation for specified DbProvider is not supported yet.");
            }
            // This is an unboxing cast, so it succeeds only if the helper returned a boxed
            // TimeSpan; null throws NullReferenceException, and any other type, including DBNull,
            // throws InvalidCastException.
            return (TimeSpan) utcOffset;
        }

    }
}
