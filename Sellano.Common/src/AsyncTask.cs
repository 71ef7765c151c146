using System;
using System.Threading;
using NLog;

namespace Sellano.Common
{
    /// <summary>
    /// Runs a long-running method, typically an endless loop, on its own background thread, so it
    /// does not keep the process alive.
    /// </summary>
    public class AsyncTask
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Action _work;
        private Thread _thread;

        public AsyncTask(Action work)
        {
            _work = work;
        }

        /// <summary>
        /// Starts the method on a new background thread.
        /// </summary>
        public void StartTask()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = _work.Method.Name };
            _thread.Start();
        }

        /// <summary>
        /// Aborts the thread if it was started.
        /// </summary>
        public void AbortTask()
        {
            if (_thread != null)
            {
                _thread.Abort();
            }
        }

        private void Run()
        {
            try
            {
                _work();
            }
            catch (ThreadAbortException)
            {
                Logger.Debug("Task {0} aborted", _thread.Name);
            }
            catch (Exception e)
            {
                // An exception escaping a thread would end the process.
                Logger.Error(e, "Task {0} ended with an error", _thread.Name);
            }
        }
    }
}
