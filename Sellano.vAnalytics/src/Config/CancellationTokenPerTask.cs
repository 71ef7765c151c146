/*
 * Pairs an optional task id with a cancellation token source.
 */
using System.Threading;

namespace Sellano.vAnalytics.Config
{
    public class CancellationTokenPerTask
    {
        public int? TaskId { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; }
    }

}
