using System;
using System.Data;
using System.Globalization;
using System.Linq;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Collects from the TMS database by the definition the server sends (uploaded under the root
    /// "TMS-data"), and keeps the server's endpoint list in step with the systems TMS manages: on
    /// request from the configuration screens, and after each poll when the system's connection
    /// info has SyncTmsEndpoints set.
    /// </summary>
    public sealed class TmsDataCollector : SqlDatabaseDataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public const string DefaultDbName = "tmsng";

        public const string ErrorMsg = "Unable to connect to the tmsng database. Please confirm that the MS SQL server address and/or the local read-only database username and password are correct.";

        private const string ConnInfoSyncTmsEndpoints = "SyncTmsEndpoints";

        /// <summary>
        /// TMS keeps the systems it manages in this table, one row each.
        /// </summary>
        private const string TableSystems = "objSystem";
        private const string ColumnSystemId = "SystemId";
        private const string ColumnSystemName = "SystemName";

        protected override string TestConnectionErrorMsg
        {
            get { return ErrorMsg; }
        }

        internal TmsDataCollector(ViSystem system)
            : base(system, DefaultDbName, null, CollectorDirection.Default)
        {
        }

        public override bool Poll()
        {
            bool result = base.Poll();

            string syncEndpoints;
            bool sync;
            if (ConnInfo.TryGetValue(ConnInfoSyncTmsEndpoints, out syncEndpoints) && bool.TryParse(syncEndpoints, out sync) && sync)
            {
                string resultMsg;
                TmsEndpointSync(out resultMsg);
            }
            return result;
        }

        /// <summary>
        /// Sends every TMS system to the server as an endpoint: its id as externalId, its name,
        /// and all its non-null columns as miscData. Failures are logged and reported in
        /// resultMsg, never thrown.
        /// </summary>
        public void TmsEndpointSync(out string resultMsg)
        {
            try
            {
                DataTable systems = SelectAll(TableSystems);
                Endpoint[] endpoints = systems.Rows.Cast<DataRow>().Select(ToEndpoint).ToArray();
                int result = ServiceWrapper.Instance.SyncTmsEndpoints(endpoints);
                resultMsg = String.Format("{0} TMS endpoints sent for synchronization; the server answered {1}.", endpoints.Length, result);
                Logger.Info("{0} System {1} #{2}", resultMsg, System.name, System.id);
            }
            catch (Exception e)
            {
                Logger.Error(e, "TMS endpoint synchronization failed for system {0} #{1}", System.name, System.id);
                resultMsg = "TMS endpoint synchronization failed: " + e.Message;
            }
        }

        private static Endpoint ToEndpoint(DataRow row)
        {
            var values = row.Table.Columns.Cast<DataColumn>()
                            .Where(c => !Convert.IsDBNull(row[c]))
                            .ToDictionary(c => c.ColumnName, c => Convert.ToString(row[c], CultureInfo.InvariantCulture));
            string id;
            string name;
            values.TryGetValue(ColumnSystemId, out id);
            values.TryGetValue(ColumnSystemName, out name);
            return new Endpoint
                       {
                           externalId = id,
                           name = name,
                           miscData = StringDataUtil.ComposeData(values)
                       };
        }
    }
}
