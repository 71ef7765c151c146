using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
  public sealed class WireDataCollector : MySqlDatabaseDataCollector
  {
    public const string DefaultDbName = "voipmonitor";
    public const string ErrorMsg = "Unable to connect to the voipmonitor database. Please confirm that the My SQL server address and/or the local read-only database username and password are correct.";
    protected override string TestConnectionErrorMsg => ErrorMsg;

    /// <summary>
    /// voipmonitor becomes the primary database name in the connection string built by the MySQL
    /// base constructor, unless connInfo sets DatabaseName.
    /// </summary>
    internal WireDataCollector(ViSystem system) : base(system, DefaultDbName)
    {
    }
  }
}
