namespace Sellano.vAnalytics.Utils
{
    /// <summary>
    /// The connection-info keys of additional database number n: the main database's key names
    /// with n appended ("Host2", "PortNumber2", "DatabaseName2", "Instance2", "Username2",
    /// "Password2"), or, in the old format that knew a single secondary database, with
    /// "secondary" put in front ("secondaryDatabaseName").
    /// </summary>
    public class DbConnectionKeys
    {
        internal const string OldFormatPrefix = "secondary";

        private readonly bool _oldFormat;
        private int _suffix;

        public DbConnectionKeys()
        {
        }

        public DbConnectionKeys(int suffix, bool oldFormat)
        {
            _suffix = suffix;
            _oldFormat = oldFormat;
        }

        public void SetKeySuffix(int suffix)
        {
            _suffix = suffix;
        }

        public string Host { get { return GetKey("Host"); } }
        public string Port { get { return GetKey("PortNumber"); } }
        public string DatabaseName { get { return GetKey("DatabaseName"); } }
        public string Instance { get { return GetKey("Instance"); } }
        public string Username { get { return GetKey("Username"); } }
        public string Password { get { return GetKey("Password"); } }

        private string GetKey(string name)
        {
            return _oldFormat ? OldFormatPrefix + name : name + _suffix;
        }
    }
}
