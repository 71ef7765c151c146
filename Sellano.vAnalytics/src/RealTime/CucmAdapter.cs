using com.cisco.cti.util;
using com.cisco.jtapi.extensions;
using javax.telephony;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using javax.telephony.events;
using javax.telephony.callcontrol;
using Address = javax.telephony.Address;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.RealTime.Presence;
using System.IO;
using System.Text;
using NLog;

namespace Sellano.vAnalytics.RealTime
{
    public class CucmAdapter : IDisposable
    {
        /// <summary>
        ///     Provider
        /// </summary>
        private CiscoProvider _provider;

        /// <summary>
        /// Terminals monitored
        /// </summary>
        private readonly List<CiscoTerminal> _terminals = new List<CiscoTerminal>();
        
        /// <summary>
        /// Devices Status
        /// </summary>
        private readonly Dictionary<string, Device> _terminalDevices = new Dictionary<string, Device>();        

        /// <summary>
        ///     Condition for checking provider readiness and service status
        /// </summary>
        private Condition _providerInService;

        private readonly ViSystem _system;

        /// <summary>
        /// Set when the adapter is disposed so the refresh task ends
        /// </summary>
        private volatile bool _disposed;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public delegate void DeviceStatusHandler(Device device);
        public event DeviceStatusHandler OnStatusChange;

        public CucmAdapter(ViSystem system)
        {
            _system = system;
        }

        /// <summary>
        /// Get a list of device status table entries
        /// </summary>
        /// <returns></returns>
        public List<Device> GetDevices()
        {
            if (_terminalDevices == null)
                return null;

            return _terminalDevices.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Get the calls of the devices that are in a call now
        /// </summary>
        /// <returns></returns>
        public List<ActiveCall> GetCalls()
        {
            return GetDevices().Where(x => x.Call != null).Select(x => x.Call).ToList();
        }

        /// <summary>
        /// Sometimes terminals may be inadvertently stuck in call state, i.e. when calls are not properly 
        /// terminated at the endpoint via normal channels.  This function is not efficient, but should be fine 
        /// as it can be called only when /currentStatus is invoked
        /// </summary>
        private void ValidateTerminalsInCallStatus()
        {
            var terminals = GetDevices();
            if (terminals != null)
            {
                // A device counts as in a call if it either holds a Call or has status InCall.
                if (terminals.Any(x => x.Call != null || x.Status == PresenceStatus.InCall))
                {
                    var inCallDevices = terminals.Where(x => x.Call != null || x.Status == PresenceStatus.InCall);
                    var resetDeviceIds = new List<string>();
                    foreach (var device in inCallDevices)
                    {
                        var term = _terminals.SingleOrDefault(x => x.getName() == device.Id);
                        try
                        {
                            // A terminal with no terminal connections is treated as no longer in a
                            // call. Exceptions are swallowed so one failing terminal does not stop
                            // the scan.
                            if (term != null && term.getTerminalConnections() == null)
                                resetDeviceIds.Add(device.Id);
                        }
                        catch {
                            //This will get called when CM is shut down
                        }
                    }
                    foreach (var deviceId in resetDeviceIds)
                    {
                        // These are the same Device objects held in _terminalDevices, so the reset
                        // changes the live state.
                        var resetDevice = terminals.Single(x => x.Id == deviceId);
                        resetDevice.Call = null;
                        resetDevice.Status = PresenceStatus.Available;
                        // Goes through the shared handler, so listeners hear of the reset only if
                        // Available differs from the last reported state.
                        termObserver_TerminalStateChanged(resetDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Log terminal status
        /// </summary>
        private void LogCurrentTerminals()
        {
            var w = new StringBuilder();
            w.AppendLine("CUCM Terminal Status - Begin " + DateTime.Now);
            if (_terminals != null && _terminals.Any())
            {                
                foreach (var term in _terminals)
                {
                    w.Append("Terminal " + term.getName() + " " + term.getTypeName());
                    try
                    {                        
                        w.AppendLine(term.getTerminalConnections() == null ? " -- not in a call" : " -- in a call");        
                    }
                    catch
                    {
                        //This will get called when CM is shut down
                        w.AppendLine(" -- error in getTerminalConnections");
                    }                    
                }
            }                        
            w.Append("CUCM Terminal Status - End " + DateTime.Now);            
            // With a single argument Path.Combine returns the name unchanged, so the file lands in
            // the current working directory. There is one file per system id per day.
            var logFilePath = Path.Combine("cucmterminalsLog-" + _system.id + "-" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            File.AppendAllText(logFilePath, w.ToString());
        }

        /// <summary>
        /// Get current statistics on # of online and in use terminals
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GetStatus()
        {
            var status = new Dictionary<string, object>();
            var devices = GetDevices();
            // Only relevant devices are counted, even when every terminal is monitored.
            devices = devices == null ? new List<Device>() : devices.Where(IsRelevant).ToList();
            // Example: one Available, one InCall with a call, one NotAvailable gives RegNow 2,
            // CallNow 1, UnReg 1. CallNow looks only at Call, not at Status.
            status.Add("RegNow", devices.Count(x => x.Status == PresenceStatus.Available || x.Status == PresenceStatus.InCall));
            status.Add("CallNow", devices.Count(x => x.Call != null));
            status.Add("UnReg", devices.Count(x => x.Status == PresenceStatus.None || x.Status == PresenceStatus.NotAvailable));

            //See if any of the terminals are stuck in a call
            ValidateTerminalsInCallStatus();

            return status;
        }

        /// <summary>
        /// Connect to the JTAPI provider to get real time information about terminals
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="login">The login.</param>
        /// <param name="passwd">The passwd.</param>
        private void Connect(string hostname, string login, string passwd)
        {
            Logger.Debug("Connecting to JTAPI CUCM Provider");

            JtapiPeer peer = JtapiPeerFactory.getJtapiPeer(null);
            var s = hostname;
            // Only the part before the first colon is kept, so "hostA:1234" becomes
            // "hostA;login=<login>;passwd=<passwd>" as the provider string.
            var split = s.Split(':');
            if (split.Length > 1)
            {
                s = split[0];
            }
            s = s + ";login=" + login;
            s = s + ";passwd=" + passwd;
            Provider provider = peer.getProvider(s);

            // A fresh Condition on every connect keeps an interrupt raised against the previous
            // provider from carrying over to the new one.
            _providerInService = new Condition();
            provider.addObserver(new MyProviderObserver(_providerInService));

            // The refresh task blocks here until the provider observer signals the condition.
            _providerInService.waitTrue();

            // _provider is set only after the wait, so if Connect throws, the null check in
            // RefreshTerminals forces another connect on the next pass.
            _provider = (CiscoProvider)provider;
        }

        /// <summary>
        /// Each time the refresh endpoints action is performed, the terminals list needs to be refreshed (generally
        /// only to respond to addition of new endpoints) - perform a pulse to terminals update thread to msg the task 
        /// thread to update.  Don't turn off the existing device monitors to avoid data loss.
        /// </summary>
        private void OnEndpointsConfigChange()
        {
            lock(_terminals)
            {
                // PulseAll needs the lock, which is only free while the refresh task sits in
                // Monitor.Wait. A change signalled during a refresh therefore blocks here until
                // that refresh ends, then wakes the task for another pass at once.
                Monitor.PulseAll(_terminals);
            }            
        }

        /// <summary>
        /// Fires off a new task to periodically refresh terminal list (must be done at a separate level to
        /// respond to realtime changes in udpates)
        /// </summary>
        private void StartRefreshTerminalsProcess()
        {
            Logger.Debug("Starting refresh terminals process task");
            Task.Factory.StartNew(() =>
            {
                lock (_terminals)
                {
                    //Refresh terminals on initial load
                    Monitor.Wait(_terminals, TimeSpan.FromMinutes(5));
                    // The loop ends once the adapter is disposed. Errors are logged and the next
                    // pass is retried after the wait.
                    while (!_disposed)
                    {
                        try
                        {
                            RefreshTerminals();
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Unable to connect or refresh terminals for CUCM system {0} #{1}", _system.name, _system.id);
                        }
                        //Wait for updates or refresh every 60 minutes to bail out of dead device handlers.
                        Monitor.Wait(_terminals, TimeSpan.FromMinutes(60));
                    }
                }
            });
        }

        /// <summary>
        /// Refresh Terminals in CUCM
        /// Create Device with events that monitor device status changes
        /// </summary>
        private void RefreshTerminals()
        {
            
            // A reconnect happens when there is no provider yet, when the observer interrupted the
            // condition, or when the provider is not in service.
            if (_provider == null || _providerInService == null || _providerInService.interrupted() || !_providerInService.test())
            {
                Connect(_system.host, _system.username, _system.password);
                // If the provider is still not in service, this pass is skipped and retried on the
                // next wake-up.
                if (!_providerInService.test())
                    return;
            }
            Terminal[] t = _provider.getTerminals();
            var allDevices = _system.GetConfig("allDevicesListener.enabled", true);
            foreach (Terminal term in t)
            {
                //Bypass if it already exist
                var terminalName = term.getName();
                var terminal = (CiscoTerminal)term;
                // Known terminals are rebuilt. Only the first registered observer of each kind is
                // detached, and both collections are cleared for this name, because Dictionary.Add
                // below throws on a duplicate key.
                if (_terminalDevices.ContainsKey(terminalName))
                {
                    //Remove previous observer
                    var terminalObservers = terminal.getObservers();
                    var terminalCallObservers = terminal.getCallObservers();

                    if (terminalObservers != null && terminalObservers.Any())
                    {
                        terminal.removeObserver(terminalObservers[0]);
                    }

                    if (terminalCallObservers != null && terminalCallObservers.Any())
                    {
                        terminal.removeCallObserver(terminalCallObservers[0]);
                    }

                    //Remove device so the device can be reloaded in case device have changed
                    _terminalDevices.Remove(terminalName);
                    _terminals.RemoveAll(x => x.getName() == terminalName);
                }

                // A new Device starts with a last-reported state of None, so its first Status
                // assignment that differs from None is reported.
                var device = new Device(terminal);
                // allDevicesListener.enabled defaults to true. When false, only devices passing
                // IsRelevant are monitored.
                if (allDevices || IsRelevant(device))
                {
                    _terminals.Add(terminal);
                    _terminalDevices.Add(terminalName, device);


                     //The restriction feature in CUCM will mask the status of the device to a generic online device type regardless of the type.  As a result, any endpoint with restriction enabled would be marked incorretly as available. 
                     //http://www.cisco.com/c/en/us/td/docs/voice_ip_comm/cucm/admin/9_0_1/ccmcfg/b01cti.html
                    if (terminal.isRestricted())
                    {
                        device.Status = PresenceStatus.NotAvailable;
                        termObserver_TerminalStateChanged(device);
                    }
                    else
                    {
                        var termObserver = new MyTerminalObserver(_terminalDevices[terminalName]);
                        termObserver.TerminalStateChanged += termObserver_TerminalStateChanged;
                        terminal.addObserver(termObserver);

                        var callObserver = new MyCallObserver(_terminalDevices[terminalName]);
                        callObserver.CallStateChanged += callObserver_CallStateChanged;
                        terminal.addCallObserver(callObserver);
                    }
                    
                }
            }
        }

        public bool IsRelevant(Device device)
        {
            var relevantAddresses = AliasPresenceManager.Instance.RelevantAddresses;
            // Relevance is matched on the terminal name (Device.Id), not on the device's line
            // addresses.
            return relevantAddresses.Contains(device.Id);
        }

        void callObserver_CallStateChanged(Device device)
        {
            // With no subscribers, Reported is never called and the baseline does not move.
            if (this.OnStatusChange != null)
            {
                // Listeners are told only when the status differs from the last reported one.
                // Reported runs after the handlers, so if a handler throws, the baseline stays put
                // and the change is reported again later.
                if (device.StateChanged)
                {
                    this.OnStatusChange(device);
                    device.Reported();
                }
            }
        }

        void termObserver_TerminalStateChanged(Device device)
        {
            if (this.OnStatusChange != null)
            {
                if (device.StateChanged)
                {
                    this.OnStatusChange(device);
                    device.Reported();
                }
            }
        }

        public void Dispose()
        {
            _disposed = true;
            EndpointPresenceManager.Instance.OnEndpointsConfigChange -= OnEndpointsConfigChange;
            // Wake the refresh task without blocking if a refresh is in progress.
            Task.Factory.StartNew(OnEndpointsConfigChange);
            if (_provider != null)
                _provider.shutdown();
        }

        /// <summary>
        /// Initialize the device check process
        /// </summary>
        public void Initialize()
        {
            // The subscription is made before the task starts, so a pulse cannot target a task
            // that does not exist yet. It can still arrive before the task first waits.
            EndpointPresenceManager.Instance.OnEndpointsConfigChange += OnEndpointsConfigChange;
            StartRefreshTerminalsProcess();
        }
        
        /// <summary>
        /// Provider Observer that listens to CUCM events and signals via a condition
        /// </summary>
        private class MyProviderObserver : ProviderObserver
        {
            /// <summary>
            /// Condition signalled when the provider is in service
            /// </summary>
            private readonly Condition _inService;

            public MyProviderObserver(Condition inService)
            {
                this._inService = inService;
            }

            /// <summary>
            /// Listen for events from provider.
            /// </summary>
            /// <param name="eventList">The event list.</param>
            public void providerChangedEvent(ProvEv[] eventList)
            {
                if (eventList == null)
                {
                    return;
                }
                foreach (ProvEv ev in eventList)
                {
                    Logger.Debug("CUCM Provider event {0}", ev.GetType().Name);

                    if (ev is ProvInServiceEv)
                    {
                        Logger.Debug("CUCM Provider in service");
                        this._inService.set();
                    }

                    // Any of these events interrupts the condition, which makes the next refresh
                    // reconnect.
                    if (ev is ProvObservationEndedEv || ev is ProvOutOfServiceEv || ev is ProvShutdownEv)
                    {
                        Logger.Debug("CUCM Provider interrupted");
                        this._inService.interrupt();
                    }
                }
            }
        }

        private class MyTerminalObserver : TerminalObserver
        {
            private readonly Device _device;
            public event DeviceStatusHandler TerminalStateChanged;

            public MyTerminalObserver(Device device)
            {
                this._device = device;
            }

            public void terminalChangedEvent(TermEv[] termEvents)
            {
                if (termEvents == null || termEvents.Length == 0)
                    return;

                var updated = false;

                var s = new StringBuilder();
                foreach(var termEvent in termEvents)
                    s.Append(termEvent.GetType().Name);

                try
                {
                    // Only the first event in the batch is checked for RTP input stopping. It
                    // clears a recorded call for this device and marks it Available.
                    if (termEvents.Length > 0 && termEvents[0] is CiscoRTPInputStoppedEv)
                    {
                        var rtpStoppedEvent = (CiscoRTPInputStoppedEv)termEvents[0];
                        var terminal = rtpStoppedEvent.getTerminal();
                        var handlingAsUnregisteredDevice = terminal.getName() == _device.Id && _device.Call != null;
                        if (handlingAsUnregisteredDevice) //If call was set but no current call associated, call is rogue - stuck in call state! see deviceMonitor loops back to this state repeatedly..
                        {
                            this._device.ValidCallFlag = false;
                            this._device.Call = null;
                            this._device.Status = PresenceStatus.Available;
                            updated = true;
                        }
                    }
                    else
                    {
                        var term = (CiscoTerminal)termEvents[0].getTerminal();

                        // State values 1 and 2 only set ValidCallFlag and trigger no report. Any
                        // other value marks the device Available.
                        switch (term.getDeviceState())
                        {
                            case 1:
                            case 2:
                                this._device.ValidCallFlag = true;
                                break;
                            default:
                                updated = true; //Present flag changed
                                this._device.Status = PresenceStatus.Available;
                                this._device.ValidCallFlag = false;
                                break;
                        }

                    }
                }
                catch
                {
                    // Any failure while reading the terminal state marks the device NotAvailable.
                    this._device.Status = PresenceStatus.NotAvailable;
                    this._device.ValidCallFlag = false;
                    updated = true; //Present flag changed
                }

                // updated only asks the handler to check. Whether listeners are notified still
                // depends on StateChanged.
                if (updated)
                    this.TerminalStateChanged(this._device);
            }
        }

        private class MyCallObserver : CallObserver
        {
            private readonly Device _device;
            public event DeviceStatusHandler CallStateChanged;

            public MyCallObserver(Device device)
            {
                this._device = device;
            }

            public void callChangedEvent(CallEv[] callEvents)
            {
                if (callEvents == null)
                {
                    return;
                }

                bool updated = false;
                CiscoCall call = null;
                for (int i = 0; i < callEvents.Length; i++)
                {
                    if (callEvents[i] is TermConnActiveEv)
                    {
                        var ev = (TermConnActiveEv)callEvents[i];
                        TerminalConnection terminalConnection = ev.getTerminalConnection();

                       
                        Terminal terminal = terminalConnection.getTerminal();
                        // Each TermConnActiveEv overwrites updated, so the last such event in the
                        // batch decides whether this device is reported.
                        updated = terminal.getName() == _device.Id;
                        if (updated)
                        {
                            Connection connection = terminalConnection.getConnection();
                            if (connection != null)
                            {
                                call = (CiscoCall)connection.getCall();

                                _device.Call = GetActiveCall(call);
                                // The start time is the local time at which the activation event
                                // was handled, not a time taken from the call.
                                _device.Call.StartTime = new DateTimeOffset(DateTime.Now);
                            }                                
                        }
                    }
                }

                if (updated)
                {
                    // The status becomes InCall even when the connection was null and Call was
                    // left unchanged.
                    this._device.Status = PresenceStatus.InCall;
                    this.CallStateChanged(this._device);
                }
            }
        }
        
        internal static ActiveCall GetActiveCall(CiscoCall call)
        {
            if (call == null)
                return null;
            var activeCall = new ActiveCall { Id = call.getCallID().intValue().ToString() };
            // Alias lookups may throw. The alias is then left null, and the call is still
            // returned.
            try {
                activeCall.SourceAlias = call.getCallingAddress().getName();
            } catch { }
            try {
                activeCall.DestinationAlias = call.getCalledAddress().getName();
            } catch { }
            return activeCall;
        }

        public class Device
        {
            public string Id;
            public string Name;
            public List<string> Addresses { get; set; }
            public bool StateChanged { get; set; }
            public ActiveCall Call { get; set; }
            public bool ValidCallFlag { get; set; }
            private PresenceStatus _previousState = PresenceStatus.None;
            private PresenceStatus _currentState;
            
            
            public PresenceStatus Status
            {
                get { return _currentState; }
                set
                {
                    // The comparison is against the last reported state, not the last assigned
                    // one. Available, then InCall, then Available again with no report in between
                    // leaves StateChanged false.
                    this.StateChanged = !(value == _previousState);
                    _currentState = value;
                }
            }

            public Device()
            {

            }

            public Device(CiscoTerminal terminal)
            {
                this.Id = terminal.getName();
                this.Name = terminal.getTypeName();
                
                try
                {
                    var addresses = terminal.getAddresses();
                    var addressesStr = "";
                    if (addresses != null)
                    {
                        // Example: type name "TypeX" with addresses 1001 and 1002 gives Name
                        // "TypeX - 1001,1002". If the lookup throws, Name stays the type name and
                        // Addresses stays null.
                        this.Addresses = addresses.Select(x => x.getName()).ToList();
                        addressesStr = String.Join(",", this.Addresses);
                    }
                    this.Name = this.Name + " - " + addressesStr;
                }
                catch
                {
                }
                
            }

            public void Reported()
            {
                // Only the baseline moves here; StateChanged is recomputed on the next Status
                // assignment.
                this._previousState = _currentState;
            }   
        }
    }
}
