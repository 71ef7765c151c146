// Stand-in for Cisco's JTAPI extensions (com.cisco.jtapi.extensions), its Condition (com.cisco.cti.util)
// and IKVM's extension methods (ikvm.extensions), as the collector calls them.
using System.Threading;
using javax.telephony;
using javax.telephony.callcontrol;
using javax.telephony.events;

namespace com.cisco.jtapi.extensions
{
    public interface CiscoProvider : Provider
    {
    }

    public interface CiscoTerminal : Terminal
    {
        string getTypeName();

        /// <summary>A restricted terminal reports no events.</summary>
        bool isRestricted();

        /// <summary>0 idle, 1 active (in a call), 2 alerting; throws InvalidStateException when not registered.</summary>
        int getDeviceState();
    }

    public interface CiscoCall : CallControlCall
    {
        CiscoCallID getCallID();
    }

    public interface CiscoCallID
    {
        int intValue();
    }

    /// <summary>The terminal stopped receiving media.</summary>
    public interface CiscoRTPInputStoppedEv : TermEv
    {
    }
}

namespace com.cisco.cti.util
{
    /// <summary>A flag one thread sets and others wait for; interrupt releases the waiters without setting it.</summary>
    public class Condition
    {
        private bool _value;
        private bool _interrupted;

        public void set()
        {
            lock (this)
            {
                _value = true;
                Monitor.PulseAll(this);
            }
        }

        public bool test()
        {
            lock (this)
                return _value;
        }

        public void interrupt()
        {
            lock (this)
            {
                _interrupted = true;
                Monitor.PulseAll(this);
            }
        }

        public bool interrupted()
        {
            lock (this)
                return _interrupted;
        }

        /// <summary>Blocks until the flag is set or the condition is interrupted.</summary>
        public void waitTrue()
        {
            lock (this)
            {
                while (!_value && !_interrupted)
                    Monitor.Wait(this);
            }
        }
    }
}

namespace ikvm.extensions
{
    public static class ExtensionMethods
    {
        /// <summary>Java's Object.toString on a .NET object.</summary>
        public static string toString(this object obj)
        {
            return obj.ToString();
        }
    }
}
