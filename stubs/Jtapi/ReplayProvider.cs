// Stand-in for a Cisco JTAPI provider (the CTI connection to CUCM that jtapi.jar opens): it replays the
// terminals and timed events of a data file, delivering the events to the observers registered at the time.
//
// Which file: JtapiPeer.getProvider("HOST;login=USER;passwd=PASSWORD") reads <data folder>/HOST.txt, where
// the data folder is the environment variable JTAPI_DATA_DIR (the current directory when it is not set).
// No such file, or a login or password other than the file's, throws ProviderUnavailableException.
//
// The file, one entry a line ('#' starts a comment line):
//   login USER PASSWORD
//   terminal NAME ADDRESS[,ADDRESS...] TYPE NAME        a terminal, its line addresses ('-' for none), its type
//   restricted NAME ADDRESS[,ADDRESS...] TYPE NAME      a terminal with CTI restriction
//   SECONDS EVENT ARGUMENTS                            an event, SECONDS after getProvider, in file order:
//     inservice | outofservice           the provider goes in or out of service: ProvInServiceEv, ProvOutOfServiceEv
//     shutdown                           the provider shuts down: ProvShutdownEv, ProvObservationEndedEv; replay ends
//     registered TERMINAL                the terminal (registered at the start) registers again: a terminal event
//     unregistered TERMINAL              the terminal unregisters: a terminal event; getDeviceState then throws
//     active CALLID TERMINAL CALLING CALLED
//                                        call CALLID (a number) from address CALLING to CALLED becomes active at
//                                        TERMINAL, which rings: device state 2, a terminal event, CallActiveEv
//     connected CALLID TERMINAL          the terminal's connection to the call (after active) is up: device
//                                        state 1, a terminal event, TermConnActiveEv
//     ended CALLID                       the call ends on all its terminals: their terminal connections go,
//                                        device state 0 (when in no other call), a terminal event, a call event
//     rtpstopped TERMINAL                CiscoRTPInputStoppedEv to the terminal's observers
// Terminal events go to the terminal's observers, call events to its call observers. An observer is told the
// current state when added, as JTAPI does: a provider in service sends ProvInServiceEv, a terminal a terminal
// event, a terminal with a connected call TermConnActiveEv.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using com.cisco.jtapi.extensions;
using javax.telephony;
using javax.telephony.events;

namespace com.cisco.jtapi
{
    internal sealed class ReplayPeer : JtapiPeer
    {
        public Provider getProvider(string providerString)
        {
            var parts = providerString.Split(';');
            var host = parts[0].Trim();
            var settings = parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2)
                .ToDictionary(kv => kv[0].Trim(), kv => kv[1]);
            var folder = Environment.GetEnvironmentVariable("JTAPI_DATA_DIR") ?? Directory.GetCurrentDirectory();
            var path = Path.Combine(folder, host + ".txt");
            if (!File.Exists(path))
                throw new ProviderUnavailableException("Unable to connect to " + host);
            var provider = new ReplayProvider(File.ReadAllLines(path));
            string login, passwd;
            settings.TryGetValue("login", out login);
            settings.TryGetValue("passwd", out passwd);
            if (provider.Login != login || provider.Password != passwd)
                throw new ProviderUnavailableException("Login refused by " + host);
            provider.Start();
            return provider;
        }
    }

    internal sealed class ReplayProvider : CiscoProvider
    {
        internal readonly object Sync = new object();
        internal string Login;
        internal string Password;
        private readonly List<ReplayTerminal> _terminals = new List<ReplayTerminal>();
        private readonly List<KeyValuePair<double, Action<List<Action>>>> _steps = new List<KeyValuePair<double, Action<List<Action>>>>();
        private readonly List<ProviderObserver> _observers = new List<ProviderObserver>();
        private readonly Dictionary<int, ReplayCall> _calls = new Dictionary<int, ReplayCall>();
        private readonly ManualResetEvent _shutdown = new ManualResetEvent(false);
        private bool _inService;

        internal ReplayProvider(string[] lines)
        {
            var events = new List<KeyValuePair<int, string[]>>();
            for (int i = 0; i < lines.Length; i++)
            {
                var tokens = lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0 || tokens[0].StartsWith("#"))
                    continue;
                if (tokens[0] == "login" && tokens.Length == 3)
                {
                    Login = tokens[1];
                    Password = tokens[2];
                }
                else if ((tokens[0] == "terminal" || tokens[0] == "restricted") && tokens.Length >= 4)
                    _terminals.Add(new ReplayTerminal(this, tokens[1], tokens[2] == "-" ? new string[0] : tokens[2].Split(','),
                        string.Join(" ", tokens.Skip(3)), tokens[0] == "restricted"));
                else
                    events.Add(new KeyValuePair<int, string[]>(i, tokens));
            }
            // Events are read once all terminals are known, so a wrong line fails getProvider, not the replay.
            foreach (var line in events)
            {
                double seconds;
                var step = double.TryParse(line.Value[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? Step(line.Value) : null;
                if (step == null)
                    throw new FormatException(string.Format("Line {0} of the JTAPI data file is not understood: {1}", line.Key + 1, lines[line.Key]));
                _steps.Add(new KeyValuePair<double, Action<List<Action>>>(seconds, step));
            }
        }

        internal void Start()
        {
            new Thread(Replay) { IsBackground = true, Name = "JTAPI replay" }.Start();
        }

        private void Replay()
        {
            var started = DateTime.UtcNow;
            foreach (var step in _steps)
            {
                var wait = started.AddSeconds(step.Key) - DateTime.UtcNow;
                if (_shutdown.WaitOne(wait > TimeSpan.Zero ? wait : TimeSpan.Zero))
                    return;
                var pending = new List<Action>();
                lock (Sync)
                    step.Value(pending);
                Run(pending);
            }
        }

        /// <summary>
        /// The event of a line ("SECONDS EVENT ARGUMENTS"), or null when it is not one: under the lock it
        /// changes the state and adds the deliveries it makes.
        /// </summary>
        private Action<List<Action>> Step(string[] t)
        {
            var name = t.Length > 1 ? t[1] : null;
            int id;
            if (name == "inservice" && t.Length == 2)
                return pending => { _inService = true; Notify(pending, new ProvInServiceEvImpl()); };
            if (name == "outofservice" && t.Length == 2)
                return pending => { _inService = false; Notify(pending, new ProvOutOfServiceEvImpl()); };
            if (name == "shutdown" && t.Length == 2)
                return pending => pending.AddRange(ShutdownLocked());
            if (name == "rtpstopped" && t.Length == 3 && Terminal(t[2]) != null)
                return pending => Terminal(t[2]).Notify(pending, new TermEv[] { new CiscoRTPInputStoppedEvImpl(Terminal(t[2])) });
            if ((name == "registered" || name == "unregistered") && t.Length == 3 && Terminal(t[2]) != null)
                return pending =>
                {
                    Terminal(t[2]).Registered = name == "registered";
                    Terminal(t[2]).NotifyState(pending);
                };
            if (name == "active" && t.Length == 6 && int.TryParse(t[2], out id) && Terminal(t[3]) != null)
                return pending =>
                {
                    var terminal = Terminal(t[3]);
                    ReplayCall call;
                    if (!_calls.TryGetValue(id, out call))
                        _calls[id] = call = new ReplayCall(id, t[4], t[5]);
                    var terminalConnection = new ReplayTerminalConnection(terminal, call);
                    call.TerminalConnections.Add(terminalConnection);
                    terminal.Connections.Add(terminalConnection);
                    terminal.DeviceState = 2;
                    terminal.NotifyState(pending);
                    terminal.NotifyCall(pending, new CallEv[] { new CallActiveEvImpl() });
                };
            if (name == "connected" && t.Length == 4 && int.TryParse(t[2], out id) && Terminal(t[3]) != null)
                return pending =>
                {
                    ReplayCall call;
                    var terminalConnection = _calls.TryGetValue(id, out call) ? call.TerminalConnections.FirstOrDefault(c => c.Terminal.Name == t[3]) : null;
                    if (terminalConnection == null)
                        return;
                    terminalConnection.Connected = true;
                    terminalConnection.Terminal.DeviceState = 1;
                    terminalConnection.Terminal.NotifyState(pending);
                    terminalConnection.Terminal.NotifyCall(pending, new CallEv[] { new TermConnActiveEvImpl(terminalConnection) });
                };
            if (name == "ended" && t.Length == 3 && int.TryParse(t[2], out id))
                return pending =>
                {
                    ReplayCall call;
                    if (!_calls.TryGetValue(id, out call))
                        return;
                    _calls.Remove(id);
                    foreach (var terminalConnection in call.TerminalConnections)
                    {
                        var terminal = terminalConnection.Terminal;
                        terminal.Connections.Remove(terminalConnection);
                        terminal.DeviceState = terminal.Connections.Count == 0 ? 0 : terminal.Connections.Any(c => c.Connected) ? 1 : 2;
                        terminal.NotifyState(pending);
                        terminal.NotifyCall(pending, new CallEv[] { new CallObservationEndedEvImpl() });
                    }
                };
            return null;
        }

        private ReplayTerminal Terminal(string name)
        {
            return _terminals.FirstOrDefault(t => t.Name == name);
        }

        private void Notify(List<Action> pending, params ProvEv[] events)
        {
            foreach (var observer in _observers.ToList())
                pending.Add(() => observer.providerChangedEvent(events));
        }

        private List<Action> ShutdownLocked()
        {
            var pending = new List<Action>();
            _inService = false;
            _shutdown.Set();
            Notify(pending, new ProvShutdownEvImpl(), new ProvObservationEndedEvImpl());
            return pending;
        }

        /// <summary>Delivers outside the lock; an observer's exception does not stop the others.</summary>
        internal static void Run(List<Action> pending)
        {
            foreach (var delivery in pending)
            {
                try
                {
                    delivery();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("JTAPI observer failed: " + e);
                }
            }
        }

        public void addObserver(ProviderObserver observer)
        {
            var pending = new List<Action>();
            lock (Sync)
            {
                _observers.Add(observer);
                if (_inService)
                    pending.Add(() => observer.providerChangedEvent(new ProvEv[] { new ProvInServiceEvImpl() }));
            }
            Run(pending);
        }

        public Terminal[] getTerminals()
        {
            return _terminals.ToArray<Terminal>();
        }

        public void shutdown()
        {
            List<Action> pending;
            lock (Sync)
            {
                if (_shutdown.WaitOne(0))
                    return;
                pending = ShutdownLocked();
            }
            Run(pending);
        }
    }

    internal sealed class ReplayTerminal : CiscoTerminal
    {
        internal readonly string Name;
        internal readonly List<ReplayTerminalConnection> Connections = new List<ReplayTerminalConnection>();
        internal int DeviceState;
        internal bool Registered = true;
        private readonly ReplayProvider _provider;
        private readonly Address[] _addresses;
        private readonly string _typeName;
        private readonly bool _restricted;
        private readonly List<TerminalObserver> _observers = new List<TerminalObserver>();
        private readonly List<CallObserver> _callObservers = new List<CallObserver>();

        internal ReplayTerminal(ReplayProvider provider, string name, string[] addresses, string typeName, bool restricted)
        {
            _provider = provider;
            Name = name;
            _addresses = addresses.Select(a => (Address)new ReplayAddress(a)).ToArray();
            _typeName = typeName;
            _restricted = restricted;
        }

        internal void NotifyState(List<Action> pending)
        {
            Notify(pending, new TermEv[] { new TermDeviceStateEvImpl(this) });
        }

        internal void Notify(List<Action> pending, TermEv[] events)
        {
            foreach (var observer in _observers.ToList())
                pending.Add(() => observer.terminalChangedEvent(events));
        }

        internal void NotifyCall(List<Action> pending, CallEv[] events)
        {
            foreach (var observer in _callObservers.ToList())
                pending.Add(() => observer.callChangedEvent(events));
        }

        public string getName()
        {
            return Name;
        }

        public string getTypeName()
        {
            return _typeName;
        }

        public bool isRestricted()
        {
            return _restricted;
        }

        public int getDeviceState()
        {
            lock (_provider.Sync)
            {
                if (!Registered)
                    throw new InvalidStateException("Terminal " + Name + " is not registered");
                return DeviceState;
            }
        }

        public Address[] getAddresses()
        {
            return _addresses;
        }

        public TerminalConnection[] getTerminalConnections()
        {
            lock (_provider.Sync)
                return Connections.Count == 0 ? null : Connections.ToArray<TerminalConnection>();
        }

        public void addObserver(TerminalObserver observer)
        {
            lock (_provider.Sync)
                _observers.Add(observer);
            ReplayProvider.Run(new List<Action> { () => observer.terminalChangedEvent(new TermEv[] { new TermDeviceStateEvImpl(this) }) });
        }

        public void removeObserver(TerminalObserver observer)
        {
            lock (_provider.Sync)
                _observers.Remove(observer);
        }

        public TerminalObserver[] getObservers()
        {
            lock (_provider.Sync)
                return _observers.Count == 0 ? null : _observers.ToArray();
        }

        public void addCallObserver(CallObserver observer)
        {
            var pending = new List<Action>();
            lock (_provider.Sync)
            {
                _callObservers.Add(observer);
                foreach (var terminalConnection in Connections.Where(c => c.Connected))
                    pending.Add(() => observer.callChangedEvent(new CallEv[] { new TermConnActiveEvImpl(terminalConnection) }));
            }
            ReplayProvider.Run(pending);
        }

        public void removeCallObserver(CallObserver observer)
        {
            lock (_provider.Sync)
                _callObservers.Remove(observer);
        }

        public CallObserver[] getCallObservers()
        {
            lock (_provider.Sync)
                return _callObservers.Count == 0 ? null : _callObservers.ToArray();
        }
    }

    internal sealed class ReplayAddress : Address
    {
        private readonly string _name;

        internal ReplayAddress(string name)
        {
            _name = name;
        }

        public string getName()
        {
            return _name;
        }
    }

    internal sealed class ReplayCall : CiscoCall, CiscoCallID
    {
        internal readonly int Id;
        internal readonly List<ReplayTerminalConnection> TerminalConnections = new List<ReplayTerminalConnection>();
        private readonly Address _calling;
        private readonly Address _called;

        internal ReplayCall(int id, string calling, string called)
        {
            Id = id;
            _calling = new ReplayAddress(calling);
            _called = new ReplayAddress(called);
        }

        public CiscoCallID getCallID()
        {
            return this;
        }

        public int intValue()
        {
            return Id;
        }

        public Address getCallingAddress()
        {
            return _calling;
        }

        public Address getCalledAddress()
        {
            return _called;
        }
    }

    /// <summary>A terminal's part in a call, with the connection of the call it belongs to.</summary>
    internal sealed class ReplayTerminalConnection : TerminalConnection, Connection
    {
        internal readonly ReplayTerminal Terminal;
        internal bool Connected;
        private readonly ReplayCall _call;

        internal ReplayTerminalConnection(ReplayTerminal terminal, ReplayCall call)
        {
            Terminal = terminal;
            _call = call;
        }

        public Terminal getTerminal()
        {
            return Terminal;
        }

        public Connection getConnection()
        {
            return this;
        }

        public Call getCall()
        {
            return _call;
        }
    }

    internal sealed class ProvInServiceEvImpl : ProvInServiceEv
    {
    }

    internal sealed class ProvOutOfServiceEvImpl : ProvOutOfServiceEv
    {
    }

    internal sealed class ProvShutdownEvImpl : ProvShutdownEv
    {
    }

    internal sealed class ProvObservationEndedEvImpl : ProvObservationEndedEv
    {
    }

    internal sealed class CallActiveEvImpl : CallEv
    {
    }

    internal sealed class CallObservationEndedEvImpl : CallEv
    {
    }

    internal sealed class TermConnActiveEvImpl : TermConnActiveEv
    {
        private readonly TerminalConnection _terminalConnection;

        internal TermConnActiveEvImpl(TerminalConnection terminalConnection)
        {
            _terminalConnection = terminalConnection;
        }

        public TerminalConnection getTerminalConnection()
        {
            return _terminalConnection;
        }
    }

    internal abstract class TermEvImpl : TermEv
    {
        private readonly Terminal _terminal;

        protected TermEvImpl(Terminal terminal)
        {
            _terminal = terminal;
        }

        public Terminal getTerminal()
        {
            return _terminal;
        }
    }

    /// <summary>The terminal's registration or device state changed (see CiscoTerminal.getDeviceState).</summary>
    internal sealed class TermDeviceStateEvImpl : TermEvImpl
    {
        internal TermDeviceStateEvImpl(Terminal terminal) : base(terminal)
        {
        }
    }

    internal sealed class CiscoRTPInputStoppedEvImpl : TermEvImpl, CiscoRTPInputStoppedEv
    {
        internal CiscoRTPInputStoppedEvImpl(Terminal terminal) : base(terminal)
        {
        }
    }
}
