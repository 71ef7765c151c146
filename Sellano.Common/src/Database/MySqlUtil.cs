using System;
using System.Data;
using MySqlConnector;
using NLog;

namespace Sellano.Common.Database
{
    /// <summary>
    /// MySQL (and MariaDB) counterpart of SqlUtil: connection strings, a connection test and queries.
    /// Each call opens its own connection. Values come back as the provider gives them, e.g. a TIME
    /// column as a TimeSpan.
    /// </summary>
    public static class MySqlUtil
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A connection string for the database on the host. A null or empty port leaves the
        /// provider's default (3306).
        /// </summary>
        public static string ConstructConnectionString(string host, string database, string username, string password, string port)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = host,
                Database = database,
                UserID = username,
                Password = password
            };
            if (!string.IsNullOrEmpty(port))
            {
                builder.Port = uint.Parse(port);
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// True when a connection opens; any failure is logged and gives false.
        /// </summary>
        public static bool TestConnection(string connectionString)
        {
            try
            {
                using (var connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to connect to MySQL database");
                return false;
            }
        }

        /// <summary>
        /// The first column of the first row that the statement returns, or null when it returns
        /// no rows.
        /// </summary>
        public static object ExecuteScalar(string connectionString, string sql)
        {
            using (var connection = new MySqlConnection(connectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// All rows the query returns.
        /// </summary>
        public static DataTable ExecuteQuery(string connectionString, string sql)
        {
            using (var connection = new MySqlConnection(connectionString))
            using (var adapter = new MySqlDataAdapter(sql, connection))
            {
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        /// <summary>
        /// All rows of a complete SELECT statement.
        /// </summary>
        public static DataTable SelectFromTable(string connectionString, string selectSql)
        {
            return ExecuteQuery(connectionString, selectSql);
        }
    }
}
