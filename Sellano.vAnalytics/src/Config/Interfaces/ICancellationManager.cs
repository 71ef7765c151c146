using System.Threading;

namespace Sellano.vAnalytics.Config.Interfaces
{
    /// <summary>
    /// Keeps the cancellation source of each background validation, so that the work running on
    /// a task can find its own token and the page can cancel it.
    /// </summary>
    public interface ICancellationManager
    {
        void PreserveCancellationTokenForCurrentThread(CancellationTokenSource cancellationTokenSource);

        CancellationToken GetCancellationTokenForCurrentThread();

        void CancelCancellationTokenForCurrentThread();
    }
}
