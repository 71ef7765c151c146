/*
 * Sets up the SQL database collector for the TCSDBv3 database, with no extra databases, the
 * Default direction, and ErrorMsg as the connection-test failure text.
 */
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
  public sealed class TcsDataCollector : SqlDatabaseDataCollector
  {
    public const string DefaultDbName = "TCSDBv3";
    public const string ErrorMsg = "TODO";

    internal TcsDataCollector(ViSystem system)
      : base(system, DefaultDbName, null, CollectorDirection.Default)
    { }

    protected override string TestConnectionErrorMsg { get { return ErrorMsg; } }
  }
}
