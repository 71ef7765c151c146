// Stand-in for Topshelf's host configurator (the Topshelf service host library is not served here).
// Command line: every argument of the form "[-]name:value" whose name matches a definition added with
// AddCommandLineDefinition (any case) calls that definition with the text after the first colon,
// so "appdatahome:C:\data" gives "C:\data". "-instance:NAME" names the service instance
// ("service$NAME"), as an installed service would be named.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Topshelf
{
    public sealed class HostConfigurator
    {
        private readonly Dictionary<string, Action<string>> _definitions = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);
        private Func<HostControl, bool> _start;
        private Func<HostControl, bool> _stop;
        private string _serviceName;
        private string _displayName;
        private string _description;
        private string _instanceName;

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            T instance = null;
            _start = hostControl =>
            {
                instance = service.Factory(ServiceName);
                return service.Start(instance, hostControl);
            };
            _stop = hostControl => instance == null || service.Stop(instance, hostControl);
        }

        public void AddCommandLineDefinition(string name, Action<string> action)
        {
            _definitions[name] = action;
        }

        /// <summary>Applies the process's own arguments to the definitions added so far.</summary>
        public void ApplyCommandLine()
        {
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                var colon = arg.IndexOf(':');
                if (colon <= 0)
                    continue;
                var name = arg.Substring(0, colon).TrimStart('-');
                var value = arg.Substring(colon + 1);
                Action<string> action;
                if (name.Equals("instance", StringComparison.OrdinalIgnoreCase))
                    _instanceName = value;
                else if (_definitions.TryGetValue(name, out action))
                    action(value);
            }
        }

        /// <summary>Recorded for an installed service only; in the console the service runs as the current user.</summary>
        public void RunAsLocalSystem()
        {
        }

        public void SetDescription(string description)
        {
            _description = description;
        }

        public void SetDisplayName(string displayName)
        {
            _displayName = displayName;
        }

        public void SetServiceName(string serviceName)
        {
            _serviceName = serviceName;
        }

        private string ServiceName
        {
            get { return string.IsNullOrEmpty(_instanceName) ? _serviceName : _serviceName + "$" + _instanceName; }
        }

        internal void RunHost()
        {
            var hostControl = new ConsoleHostControl();
            ConsoleCancelEventHandler onCancel = (sender, e) =>
            {
                e.Cancel = true;
                hostControl.Stop();
            };
            Console.CancelKeyPress += onCancel;
            Console.WriteLine("{0} ({1}): {2}", _displayName, ServiceName, _description);
            try
            {
                if (_start == null || !_start(hostControl))
                {
                    Console.WriteLine("The {0} service did not start.", ServiceName);
                    return;
                }
                Console.WriteLine("The {0} service is now running, press Control+C to exit.", ServiceName);
                hostControl.StopRequested.WaitOne();
                _stop(hostControl);
                Console.WriteLine("The {0} service has stopped.", ServiceName);
            }
            finally
            {
                Console.CancelKeyPress -= onCancel;
            }
        }
    }

    public sealed class ServiceConfigurator<T> where T : class
    {
        internal Func<string, T> Factory;
        internal Func<T, HostControl, bool> Start;
        internal Func<T, HostControl, bool> Stop;

        /// <summary>The factory gets the service name (with its instance name, if any).</summary>
        public void ConstructUsing(Func<string, T> factory)
        {
            Factory = factory;
        }

        public void WhenStarted(Func<T, HostControl, bool> start)
        {
            Start = start;
        }

        public void WhenStopped(Func<T, HostControl, bool> stop)
        {
            Stop = stop;
        }
    }
}
