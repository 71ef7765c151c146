// Stand-in for Topshelf's HostFactory (the Topshelf service host library is not served here).
// It runs the configured service in the console: constructs it, starts it, and stops it on
// Ctrl+C or when the service calls HostControl.Stop. Installing as a Windows service is not done.
using System;
using System.Threading;

namespace Topshelf
{
    /// <summary>
    /// Builds a host from the configuration callback and runs it until it is stopped.
    /// </summary>
    public static class HostFactory
    {
        public static void Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            configurator.RunHost();
        }
    }

    /// <summary>
    /// What the service's start and stop callbacks get to control the host.
    /// </summary>
    public interface HostControl
    {
        /// <summary>Asks the host to stop; the service's stop callback then runs once.</summary>
        void Stop();
    }

    internal sealed class ConsoleHostControl : HostControl
    {
        private readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);

        public WaitHandle StopRequested
        {
            get { return _stopRequested; }
        }

        public void Stop()
        {
            _stopRequested.Set();
        }
    }
}
