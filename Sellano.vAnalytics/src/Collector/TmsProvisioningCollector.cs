using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Collects from the database of the TMS Provisioning Extension by the definition the server
    /// sends.
    /// </summary>
    public sealed class TmsProvisioningCollector : SqlDatabaseDataCollector
    {
        public const string DefaultDbName = "tmspe";

        public const string ErrorMsg = "Unable to connect to the tmspe database. Please confirm that the MS SQL server address and/or the local read-only database username and password are correct.";

        protected override string TestConnectionErrorMsg
        {
            get { return ErrorMsg; }
        }

        internal TmsProvisioningCollector(ViSystem system)
            : base(system, DefaultDbName, null, CollectorDirection.Default)
        {
        }
    }
}
