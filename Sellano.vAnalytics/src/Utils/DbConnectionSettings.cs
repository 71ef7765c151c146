using System.Collections.Generic;

namespace Sellano.vAnalytics.Utils
{
    /// <summary>
    /// Connection details of one additional database of a system. They are kept in the system's
    /// connection info under the keys that DbConnectionKeys gives for the database's number.
    /// </summary>
    public class DbConnectionSettings
    {
        public string Host { get; set; }
        public string Port { get; set; }
        public string Instance { get; set; }
        public string DatabaseName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public DbConnectionSettings()
        {
        }

        public DbConnectionSettings(string host, string port, string instance, string databaseName, string username, string password)
        {
            Host = host;
            Port = port;
            Instance = instance;
            DatabaseName = databaseName;
            Username = username;
            Password = password;
        }

        /// <summary>
        /// The number of additional databases, which are numbered from 2: the highest number n
        /// found in a key dbNameKey + n gives n - 1. A connection info in the old format, with only
        /// the secondary database, gives 1. For example "DatabaseName2" and "DatabaseName3" give 2.
        /// </summary>
        public static int GetCustomDbSettingsCount(IDictionary<string, string> connInfo, string dbNameKey)
        {
            if (connInfo == null)
            {
                return 0;
            }

            int count = connInfo.ContainsKey(DbConnectionKeys.OldFormatPrefix + dbNameKey) ? 1 : 0;
            foreach (string key in connInfo.Keys)
            {
                int number;
                if (key.StartsWith(dbNameKey) && int.TryParse(key.Substring(dbNameKey.Length), out number) && number - 1 > count)
                {
                    count = number - 1;
                }
            }
            return count;
        }

        /// <summary>
        /// True when the connection info has the old key and not the new one, e.g. a
        /// "secondaryDatabaseName" and no "DatabaseName2".
        /// </summary>
        public static bool IsDataInOldFormat(IDictionary<string, string> connInfo, string newKey, string oldKey)
        {
            return connInfo != null && !connInfo.ContainsKey(newKey) && connInfo.ContainsKey(oldKey);
        }
    }
}
