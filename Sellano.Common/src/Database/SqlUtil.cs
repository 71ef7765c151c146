using System;
using System.Data;
using System.Data.SqlClient;
using NLog;

namespace Sellano.Common.Database
{
    /// <summary>
    /// Microsoft SQL Server helpers over System.Data.SqlClient: server address and connection
    /// strings, a connection test and queries. Each call opens its own connection.
    /// </summary>
    public static class SqlUtil
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The server address with the port folded in, "host,port"; just the host when the port is
        /// null or empty.
        /// </summary>
        public static string ComposeServerUri(string host, string port)
        {
            return string.IsNullOrEmpty(port) ? host : host + "," + port;
        }

        /// <summary>
        /// A connection string for the database on the server. Windows authentication uses the
        /// process's account and ignores username and password.
        /// </summary>
        public static string ConstructConnectionString(string server, string database, string username, string password, bool windowsAuth)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database
            };
            if (windowsAuth)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = username;
                builder.Password = password;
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
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to connect to SQL Server database");
                return false;
            }
        }

        /// <summary>
        /// The first column of the first row that the statement returns, or null when it returns
        /// no rows.
        /// </summary>
        public static object ExecuteScalar(string connectionString, string sql)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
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
            using (var connection = new SqlConnection(connectionString))
            using (var adapter = new SqlDataAdapter(sql, connection))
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
