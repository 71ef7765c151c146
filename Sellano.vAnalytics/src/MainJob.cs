/*
 * Runs the worker's main loop. The static constructor sets up logging and calls the application
 * start hook once for the type, and the two-argument constructor stores the instance name and data
 * home in AppConstant globals. Start blocks the calling thread: it initializes the
 * CollectorManager singleton, then checks health and runs one scheduled collection cycle about
 * once a second until Stop clears the loop flag from another thread.
 */
using System;
using NLog;
using System.Threading;
using Sellano.vAnalytics.Collector;
using Sellano.Common;
using Sellano.Common.Net;

namespace Sellano.vAnalytics
{
    public class MainJob
    {

        private const int Cycle = 1; // sec

        private static readonly Logger Logger;

        private bool _looping;

        static MainJob()
        {
            Logger = LogManager.GetCurrentClassLogger();
            SellanoApplication.OnAppStart();
        }

        private CollectorManager _manager;

        public MainJob()
        {
        }

        public MainJob(string instance, String appDataHome)
        {
            Logger.Info("MainJob Constructor");
            if (!String.IsNullOrEmpty(appDataHome))
            {
                // A null or empty path keeps whatever AppDataHome already holds.
                AppConstant.AppDataHome = appDataHome;
            }
            Logger.Debug("AppDataHome is {0}", AppConstant.AppDataHome);
            AppConstant.InstanceName = instance;
            Logger.Debug("InstanceName is {0}", AppConstant.InstanceName);
        }

        public void Start()
        {
            try
            {
                Logger.Info ("Worker starting ...");
                Logger.Info ("In MainJob start - Config File: {0}", AppConstant.ConfigFilename);

                WorkerHealthStatus.CheckSystemInfo();

                // 1. Initialize
                ServerLoggingTarget.CurrentContext = null;

                // 2. start the collector manager
                _manager = CollectorManager.Instance;
                _manager.Init();

                // 3. run the main loop
                _looping = true;
                while (_looping)
                {
                    WorkerHealthStatus.Check();
                    RunOnce();
                    // The one-second pause means Stop takes effect after the current RunOnce
                    // finishes plus at most one second of sleep.
                    Thread.Sleep(1000);
                }
                Logger.Info("Main job loop terminated");

                // Reached only when the loop ends through Stop; a fatal error skips this Dispose,
                // while the finally block still runs in both cases.
                CollectorManager.Instance.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex, "Main loop terminated due to a fatal error");
            }
            finally
            {
                SellanoApplication.OnAppTerminate();
                EmbeddedFtpServer.Instance.Stop();
            }
        }

        public void Stop()
        {
            // 1. announce that the main loop should terminate
            _looping = false;
        }

        private void RunOnce()
        {
            try
            {
                // one cycle of collection process according to the schedule settings

                _manager.RunBySchedule();
            }
            catch (FatalException)
            {
                // FatalException escapes RunOnce so the loop in Start ends and is logged as fatal;
                // every other exception is logged and the loop continues.
                throw; // rethrow
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected execution error");
            }
        }

        public void ValidateAllSystemConfigurations()
        {
            if (_manager != null)
            {
                _manager.ValidateAllSystemConfigurations();
            }
        }
    }
}
