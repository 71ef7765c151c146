/*
 * Adds no behavior of its own: it collects CDR logs exactly as CodianCdrLogDataCollector does.
 */
#region

using Sellano.vAnalytics.VAS;

#endregion

namespace Sellano.vAnalytics.Collector
{
	public sealed class CtpsCdrLogCollector : CodianCdrLogDataCollector
	{
		internal CtpsCdrLogCollector(ViSystem system)
			: base(system)
		{
		}
	}
}
