/*
 * Declares two sealed SQL database collectors that differ only in their default database name.
 * Each passes that name to SqlDatabaseDataCollector along with null and
 * CollectorDirection.Default. Both report the same connection-failure message, which names both
 * databases.
 */
using NLog;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public sealed class LyncDataCollector : SqlDatabaseDataCollector
    {
        public const string DefaultDbName = "LcsCDR";

        public const string ErrorMsg = "Unable to connect to the LcsCDR and QoEMetrics databases. Please confirm that the MS SQL server address and/or the local read-only database username and password are correct.";

        protected override string TestConnectionErrorMsg
        {
            get { return ErrorMsg; }
        }

        /// <summary>
        /// Internal, so only code in this assembly can create the collector.
        /// </summary>
        internal LyncDataCollector(ViSystem system)
            : base(system, DefaultDbName, null, CollectorDirection.Default)
        {
        }
    }

    public sealed class LyncQoeDataCollector : SqlDatabaseDataCollector
    {
        public const string DefaultDbName = "QoEMetrics";

        public const string ErrorMsg = "Unable to connect to the LcsCDR and QoEMetrics databases. Please confirm that the MS SQL server address and/or the local read-only database username and password are correct.";

        protected override string TestConnectionErrorMsg
        {
            get { return ErrorMsg; }
        }

        internal LyncQoeDataCollector(ViSystem system)
            : base(system, DefaultDbName, null, CollectorDirection.Default)
        {
        }
    }
}
