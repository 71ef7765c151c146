/*
 * Two event-argument types that carry either a ViSystem object or a numeric system id to handlers,
 * each set only in the constructor.
 */
using System;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Config
{
    public class ViSystemEventArgs : EventArgs
    {       
        public ViSystem System { get; private set; }

        public ViSystemEventArgs(ViSystem system)
        {
            System = system;
        }
    }

    public class SystemIdEventArgs : EventArgs
    {
        public long Id { get; private set; }

        public SystemIdEventArgs(long id)
        {
            Id = id;
        }
    }
}
