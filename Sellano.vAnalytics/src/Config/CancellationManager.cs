/*
 * Keeps one CancellationTokenSource per task, keyed by Task.CurrentId, so a task can later fetch
 * the token it registered. Preserve records an entry and makes it the active one. Get checks the
 * active entry first, then the list, under the same lock. Cancel acts on the active entry only.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sellano.vAnalytics.Config.Interfaces;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Manages the cancellation token for every thread.
    /// </summary>
    public class CancellationManager : ICancellationManager
    {
        private List<CancellationTokenPerTask> _registeredCancellationTokens;
        private CancellationTokenPerTask _activeCancellationToken;
        private readonly object _syncRoot = new object();

        public CancellationManager()
        {
            _registeredCancellationTokens = new List<CancellationTokenPerTask>();
        }

        public void PreserveCancellationTokenForCurrentThread(CancellationTokenSource cancellationTokenSource)
        {
            lock (_syncRoot)
            {
                _activeCancellationToken = new CancellationTokenPerTask
                {
                    TaskId = System.Threading.Tasks.Task.CurrentId,
                    CancellationTokenSource = cancellationTokenSource
                };

                _registeredCancellationTokens.Add(_activeCancellationToken);
            }
        }

        public CancellationToken GetCancellationTokenForCurrentThread()
        {
            // The fallback is an already-canceled token, so a task with no registered entry sees
            // cancellation at once.
            CancellationToken cancellationToken = new CancellationToken(true);
            lock (_syncRoot)
            {
                // Preserve must run first, since the active entry is read without a null check.
                // Outside any task, CurrentId is null and matches entries saved outside tasks.
                if (System.Threading.Tasks.Task.CurrentId == _activeCancellationToken.TaskId)
                    cancellationToken = _activeCancellationToken.CancellationTokenSource.Token;
                else
                {
                    var token =
                        _registeredCancellationTokens.FirstOrDefault(
                            x => x.TaskId == System.Threading.Tasks.Task.CurrentId);

                    if (token != null)
                        cancellationToken = token.CancellationTokenSource.Token;
                }
            }

            return cancellationToken;
        }

        public void CancelCancellationTokenForCurrentThread()
        {
            // Cancels the most recently preserved source, whichever task calls.
            _activeCancellationToken.CancellationTokenSource.Cancel();
        }
    }
}
