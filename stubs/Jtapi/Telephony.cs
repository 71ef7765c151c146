// Stand-in for the JTAPI interfaces (javax.telephony, javax.telephony.events, javax.telephony.callcontrol)
// as IKVM exposes them from Cisco's jtapi.jar. The provider behind them replays a data file (ReplayProvider.cs).
using System;

namespace javax.telephony
{
    public static class JtapiPeerFactory
    {
        /// <summary>The peer whose providers replay data files; any peer name gives the same peer.</summary>
        public static JtapiPeer getJtapiPeer(string jtapiPeerName)
        {
            return new com.cisco.jtapi.ReplayPeer();
        }
    }

    public interface JtapiPeer
    {
        /// <summary>Provider for "host;login=USER;passwd=PASSWORD".</summary>
        Provider getProvider(string providerString);
    }

    public interface Provider
    {
        void addObserver(ProviderObserver observer);

        Terminal[] getTerminals();

        void shutdown();
    }

    public interface Terminal
    {
        string getName();

        Address[] getAddresses();

        /// <summary>The terminal's connections to calls, or null when it is in none.</summary>
        TerminalConnection[] getTerminalConnections();

        void addObserver(TerminalObserver observer);

        void removeObserver(TerminalObserver observer);

        /// <summary>Null when there are none.</summary>
        TerminalObserver[] getObservers();

        void addCallObserver(CallObserver observer);

        void removeCallObserver(CallObserver observer);

        /// <summary>Null when there are none.</summary>
        CallObserver[] getCallObservers();
    }

    public interface Address
    {
        string getName();
    }

    public interface Call
    {
    }

    public interface Connection
    {
        Call getCall();
    }

    public interface TerminalConnection
    {
        Terminal getTerminal();

        Connection getConnection();
    }

    public interface ProviderObserver
    {
        void providerChangedEvent(events.ProvEv[] eventList);
    }

    public interface TerminalObserver
    {
        void terminalChangedEvent(events.TermEv[] eventList);
    }

    public interface CallObserver
    {
        void callChangedEvent(events.CallEv[] eventList);
    }

    /// <summary>The object is not in a state that allows the call (e.g. a terminal not registered).</summary>
    public class InvalidStateException : Exception
    {
        public InvalidStateException(string message) : base(message)
        {
        }
    }

    /// <summary>The provider cannot be had: host unknown or login refused.</summary>
    public class ProviderUnavailableException : Exception
    {
        public ProviderUnavailableException(string message) : base(message)
        {
        }
    }
}

namespace javax.telephony.events
{
    public interface ProvEv
    {
    }

    public interface ProvInServiceEv : ProvEv
    {
    }

    public interface ProvOutOfServiceEv : ProvEv
    {
    }

    public interface ProvShutdownEv : ProvEv
    {
    }

    public interface ProvObservationEndedEv : ProvEv
    {
    }

    public interface TermEv
    {
        Terminal getTerminal();
    }

    public interface CallEv
    {
    }

    public interface TermConnActiveEv : CallEv
    {
        TerminalConnection getTerminalConnection();
    }
}

namespace javax.telephony.callcontrol
{
    public interface CallControlCall : Call
    {
        Address getCallingAddress();

        Address getCalledAddress();
    }
}
