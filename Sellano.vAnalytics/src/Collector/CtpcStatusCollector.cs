/*
 * Codian-based collector whose poll does no work and always reports success; connection testing
 * comes from its base class.
 */
using Sellano.CodianRemoteManagement;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public sealed class CtpcStatusCollector : CodianDataCollector
    {
        internal CtpcStatusCollector(ViSystem system) : base(system) { }

        public override bool Poll()
        {
            return true;
        }
    }
}
