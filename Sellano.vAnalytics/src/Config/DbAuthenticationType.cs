namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// How the collector signs in to a SQL Server database. The name of Windows is stored in the
    /// connection info under "Authentication", so the member names must not change.
    /// </summary>
    public enum DbAuthenticationType
    {
        /// <summary>
        /// Not set; the fallback when the stored text does not parse.
        /// </summary>
        None = 0,
        Default,
        SQLServer,
        Windows
    }
}
