namespace Sellano.vAnalytics.Utils
{
    /// <summary>
    /// The database engine of an infrastructure, read from the dbProvider attribute of the
    /// default database settings. None means no filter when looking settings up.
    /// </summary>
    public enum DbProvider
    {
        None,
        MsSql,
        MySql
    }
}
