using System;
using System.Diagnostics;
using NLog;

namespace Sellano.Common
{
    /// <summary>
    /// Logs the state of the worker process. Neither method throws.
    /// </summary>
    public static class WorkerHealthStatus
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly TimeSpan MemoryReportInterval = TimeSpan.FromMinutes(5);

        private static DateTime _lastMemoryReport = DateTime.MinValue;

        /// <summary>
        /// Logs the facts of the machine and process (WorkerMiscInfo) once.
        /// </summary>
        public static void CheckSystemInfo()
        {
            try
            {
                foreach (var fact in WorkerMiscInfo.Get())
                {
                    Logger.Info("System info: {0} = {1}", fact.Key, fact.Value);
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Could not read the system info");
            }
        }

        /// <summary>
        /// Cheap enough for every turn of the main loop: logs the memory and threads of the process
        /// at most once every five minutes.
        /// </summary>
        public static void Check()
        {
            DateTime now = DateTime.UtcNow;
            if (now - _lastMemoryReport < MemoryReportInterval)
            {
                return;
            }
            _lastMemoryReport = now;
            try
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    Logger.Info("Memory: working set {0} MB, private {1} MB, managed heap {2} MB; threads {3}",
                        process.WorkingSet64 >> 20, process.PrivateMemorySize64 >> 20, GC.GetTotalMemory(false) >> 20, process.Threads.Count);
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Could not read the memory use");
            }
        }
    }
}
