/*
 * Adds no members: all its behaviour is CodianCdrLogDataCollector's.
 */
#region

using Sellano.vAnalytics.VAS;

#endregion

namespace Sellano.vAnalytics.Collector
{
	public sealed class IsdnCdrLogCollector : CodianCdrLogDataCollector
	{
		internal IsdnCdrLogCollector(ViSystem system)
			: base(system)
		{
		}
	}
}
