/*
 * Sets up the SQL collector to poll backward. LcsCDR is the primary database name, QoEMetrics and
 * xds are secondary names, and the class supplies its own document type and connection error text.
 */
using System.Collections.Generic;
using NLog;
using Sellano.Common.Database;
using Sellano.vAnalytics.DAIS;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public sealed class SkypeRetrospectDataCollector : SqlDatabaseDataCollector
    {
        public const string DefaultDbName = "LcsCDR";
        public const string SecondDefaultDbName = "QoEMetrics";
        public const string ThirdDefaultDbName = "xds";

        public const string ErrorMsg = 
            "Unable to connect to the LcsCDR and QoEMetrics databases. Please confirm that" +
            " the MS SQL server address and/or the local read-only database username and password are correct.";

        public override string DocumentType
        {
            get { return "SkypeBkData"; }
        }

        protected override string TestConnectionErrorMsg
        {
            get { return ErrorMsg; }
        }

        /// <summary>
        /// Keys 2 and 3 pass to the base class unchanged. Backward makes the inherited delta
        /// queries read rows older than the start date, newest first.
        /// </summary>
        internal SkypeRetrospectDataCollector(ViSystem system) : base(system, DefaultDbName, 
            new Dictionary<int, string> { {2,SecondDefaultDbName }, {3, ThirdDefaultDbName } }, CollectorDirection.Backward) {}
    }
}
