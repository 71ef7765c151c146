using System;

namespace Sellano.Tests
{
    /// <summary>
    /// Creates an object in a fresh AppDomain of the test assembly, which stands in for a process
    /// of the collector's own: its process-wide state (NLog, the server log queue, the
    /// ServiceWrapper and CollectorManager singletons, LocalDocManager's buffer folder, fixed on
    /// first use) starts anew there and is shared with no other test. The domain is not unloaded:
    /// that would abort the collector's upload thread, which waits a minute in its catch first.
    /// </summary>
    public static class ProcessDomain
    {
        public static T Create<T>() where T : MarshalByRefObject
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            var domain = AppDomain.CreateDomain(typeof(T).Name + "-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = setup.ApplicationBase, ConfigurationFile = setup.ConfigurationFile });
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }
}
