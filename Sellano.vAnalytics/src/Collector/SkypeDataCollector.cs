/*
 * Sets up the SQL database collector with LcsCDR as the default database, QoEMetrics and xds as
 * extra databases under keys 2 and 3, the Forward collection direction, and ErrorMsg as the text
 * shown when a connection test fails.
 */
using System.Collections.Generic;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
  public sealed class SkypeDataCollector : SqlDatabaseDataCollector
  {
    public const string DefaultDbName = "LcsCDR";
    public const string SecondDefaultDbName = "QoEMetrics";
    public const string ThirdDefaultDbName = "xds";

    public const string ErrorMsg = "Unable to connect to the LcsCDR and QoEMetrics databases. Please confirm that the MS SQL server address and/or the local read-only database username and password are correct.";

    internal SkypeDataCollector(ViSystem system)
      : base(system, DefaultDbName, new Dictionary<int, string>
                                      {
                                          {2, SecondDefaultDbName},
                                          {3, ThirdDefaultDbName}
                                      }, CollectorDirection.Forward)
    { }

    protected override string TestConnectionErrorMsg { get { return ErrorMsg; } }
  }
}
