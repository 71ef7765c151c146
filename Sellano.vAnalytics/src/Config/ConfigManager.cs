/*
 * Holds the state behind a setup flow for a data collector. That state is the connection settings
 * for the application server, the systems fetched from the configuration service, and one
 * "current" component being added or edited. Connect logs in through the shared ServiceWrapper and
 * requires an admin session; it then reads the proxy bypass, listener port and custom collector
 * settings. GetComponents(true) loads the systems, turns them into Component objects and starts a
 * background task that resolves their host names. The SetCurrentComponent* methods fill the
 * current component field by field, the Validate* methods test it through CollectorFactory, and
 * SaveCurrentComponentOnServer writes it back. Separate helpers read and restart the Windows
 * collector service, finding its executable through the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Sellano.Common;
using UnhandledExceptionEventArgs = System.UnhandledExceptionEventArgs;
using System.Threading;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Implements IManageConfigurations on top of ServiceWrapper.ConfigInstance. Every remote read
    /// and write goes through _configInstance, and most members act on the single
    /// _currentComponent.
    /// </summary>
    public class ConfigManager : IManageConfigurations
    {
        #region "Private Fields"

        /// <summary>
        /// Shared instance handed out by GetInstance; it is created on the first call and reused
        /// afterwards.
        /// </summary>
        private static ConfigManager _myInstance;
        /// <summary>
        /// This is the same R2Config object the wrapper exposes, so the setters below change the
        /// wrapper's settings in place. Connect saves it only after a successful admin login.
        /// </summary>
        private R2Config _appsConnSettings;
        private ServiceWrapper _configInstance = null;
        /// <summary>
        /// Set by Connect from van.http.listener.port, with "22280" as the default. GetAcanoURL
        /// embeds it in the forward URL, so it stays null until Connect has run.
        /// </summary>
        private string _httpListenerPort = null;
        /// <summary>
        /// Raw systems from the last GetComponents(true). DisableComponent searches this array by
        /// id and saves the matching entry back.
        /// </summary>
        private ViSystem[] _viSystems = null;
        /// <summary>
        /// Components built from _viSystems. GetComponents, SetCurrentComponentForEdit and
        /// CheckDuplicateServerSettings all read this list.
        /// </summary>
        private List<Component> _components = null;
        /// <summary>
        /// Background DNS resolution started by GetComponents(true). CheckDuplicateServerSettings
        /// waits on it before comparing cached host entries.
        /// </summary>
        private Task _hostNameTask = null;
        /// <summary>
        /// Component being added or edited. Most setters create an empty one on demand when it is
        /// null.
        /// </summary>
        private Component _currentComponent = null;
        #endregion 

        #region "Singleton Methods"

        /// <summary>
        /// Returns the interface type, so callers reach the manager only through
        /// IManageConfigurations.
        /// </summary>
        public static IManageConfigurations GetInstance()
        {
            if (_myInstance == null)
            {
                _myInstance = new ConfigManager();
            }
            return _myInstance;
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Binds to the wrapper's shared ConfigInstance and caches its R2Config; no network call
        /// happens here.
        /// </summary>
        public ConfigManager()
        {
            _configInstance = ServiceWrapper.ConfigInstance;
            _appsConnSettings = _configInstance.R2Config;
        }


        public R2Config AppConnectionSettings
        {
            get { return _appsConnSettings; }
        }
        /// <summary>
        /// Null when no component is current; otherwise the current component's
        /// ComponentSysDefType.
        /// </summary>
        public string ShortInfrastructureType 
        { 
            get {
                if (CurrentComponent != null)
                {
                    return CurrentComponent.ComponentSysDefType;
                }
                else 
                {
                    return null;
                }
                } 
        }

        /// <summary>
        /// Only changes the in-memory settings. Connect persists them, and only after a successful
        /// admin login.
        /// </summary>
        public void SetAppsConnectionProperties(string serverURL, string username, string password)
        {
           _appsConnSettings.ServerUrl = serverURL;
           _appsConnSettings.ServerUsername = username;
           _appsConnSettings.ServerPassword = password;
        }

        /// <summary>
        /// Delegates to R2Config. As with the setters, the change reaches storage only when Connect
        /// saves.
        /// </summary>
        public void UnSetProxyProperties()
        {
            _appsConnSettings.UnsetProxy();
        }

        public void UnSetProxyAuthProperties()
        {
            _appsConnSettings.UnsetProxyAuthentication();
        }
        /// <summary>
        /// Both values are stored as the given strings, without parsing the port.
        /// </summary>
        public void SetProxyProperties(string proxyServer, string port)
        {
            _appsConnSettings.ProxyServer = proxyServer;
            _appsConnSettings.ProxyPort = port;
        }
        public void SetProxyAuthProperties(string username, string password)
        {
            _appsConnSettings.ProxyUsername = username;
            _appsConnSettings.ProxyPassword = password;
        }

        /// <summary>
        /// Connect throws on any failure, so the true result only means every step in Connect
        /// completed.
        /// </summary>
        public bool ValidateConnectionToConfigServices()
        {
            Connect();
            return true;
        }

        public bool ValidateConnectionToReceiverServices()
        {
            return true;

        }

        public bool ValidateConnectionToRealtimeServices()
        {
            return true;
        }

        /// <summary>
        /// The order matters here. The service URL must be set before Login, and the settings are
        /// saved only after the admin check passes, so rejected credentials or a non-admin account
        /// are never written.
        /// </summary>
        private void Connect()
        {
            try
            {
                string serverUrl = _appsConnSettings.ServerUrl;
                _configInstance.Vas.Url = serverUrl.TrimEnd(new char[] { '/' }) + "/vdp/services/vAnalyticsDataCollectorService?wsdl";
                // The timeout is in milliseconds: five seconds per call to the service.
                _configInstance.Vas.Timeout = 5000;
                 _configInstance.Login();
                if (!_configInstance.IsSessionAdmin())
                {
                    throw new ConfigException("This account does not have admin rights. Please contact administrator.");
                }
                _appsConnSettings.Save();
                // A comma separated list. When the key is absent, SetBypassList is not called at
                // all.
                string proxyBypass = _configInstance.GetConfigValue("van.proxy.bypass.list", (string)null);
                if (proxyBypass != null)
                {
                    // Entries are passed exactly as split, without trimming, so "a, b" gives "a"
                    // and " b".
                    ProxyUtility.SetBypassList(proxyBypass.Split(new char[] { ',' }));
                }

                // Stored as a string; GetAcanoURL reads it later.
                _httpListenerPort = _configInstance.GetConfigValue("van.http.listener.port","22280");
                // Check for additional collectors
                CollectorFactory.CheckAdditionalCollectors(_configInstance.GetConfigValue("van.custom.collector.assembly", (string)null));
            }
            catch (ConfigException ce)
            {
                // ConfigException is caught first so it leaves unchanged and never reaches the
                // general handler below.
                throw ce;
            }
            catch (Exception ex)
            {
                // Any other failure whose message contains "(99)" becomes a ConfigException
                // reporting the feature as disabled. Every other exception is rethrown as is.
                if (ex.Message.Contains("(99)"))
                {
                    throw new ConfigException("vAnalytics Feature is disabled. Please contact administrator.");
                }
                else
                {
                    throw;
                }

            }
        }

        /// <summary>
        /// Runs on a pool thread started by GetComponents. Each component resolves its app server
        /// if one is set, and otherwise its database server, so a component with both only gets
        /// AppServerIPHostEntry. A failed lookup leaves the entry null, which
        /// CheckDuplicateServerSettings treats as having no host data.
        /// </summary>
        private void ResolveHostnames()
        {
            if (_components != null && _components.Count > 0)
            {
                foreach (Component comp in _components)
                {
                    if (!string.IsNullOrWhiteSpace(comp.AppServer))
                    {
                        try
                        {
                            comp.AppServerIPHostEntry = Dns.GetHostEntry(comp.AppServer);
                        }
                        catch
                        {
                            // silently continue
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(comp.DatabaseServer))
                    {
                        try
                        {
                            comp.DBServerIPHostEntry = Dns.GetHostEntry(comp.DatabaseServer);
                        }
                        catch
                        {
                            // silently continue
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Without reload, returns the cached list, which is null until the first reload. With
        /// reload, it fetches all systems, rebuilds the list and starts ResolveHostnames without
        /// waiting, so host entries may still be filling in when the list is returned.
        /// </summary>
        public List<Component> GetComponents(bool reload = false)
        {
            if (reload)
            {
                _viSystems = _configInstance.GetAllSystems();
                _components = Component.BuildComponentsFromViSystems(_viSystems);
                _hostNameTask = Task.Factory.StartNew(() => ResolveHostnames());
            }
            return _components;
        }


        /// <summary>
        /// Passes straight through to SysDef; the manager keeps no state for it.
        /// </summary>
        public List<string> GetAllowedComponentTypes()
        {
              return  SysDef.GetAllowSystemDescs();
        }

        /// <summary>
        /// These Show* helpers forward the component type to static checks on Component.
        /// </summary>
        public bool ShowAppServerFields(string componentType)
        {
            return Component.HasAppSettings(componentType);
        }

        public bool ShowDatabaseFields(string componentType)
        {
            return Component.HasDBSettings(componentType);
        }

        public bool ShowTMSSyncOptions(string componentType)
        {
            return Component.IsSystemTms(componentType);
        }

        /// <summary>
        /// Builds a collector from the current component's ViSystem and runs the endpoint sync,
        /// returning the message the sync sets. A current component must exist.
        /// </summary>
        public string SyncTMS()
        {
            string outputMsg;
            TmsDataCollector tms = new TmsDataCollector(_currentComponent.GetViSystem(null, false));
            tms.TmsEndpointSync(out outputMsg);
            return outputMsg;
        }

        /// <summary>
        /// Like most SetCurrentComponent* setters, this creates an empty component when none is
        /// current, so values can be set before SetCurrentComponentForAdd.
        /// </summary>
        public void SetCurrentComponentTMSSyncSetting(bool sync)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            _currentComponent.TMSEndpointSync = sync;
        }

        public void SetCurrentComponentAcanoSetting(string url)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            _currentComponent.CDRForwardUrl = url;
        }

        /// <summary>
        /// Acts only after GetComponents(true) has loaded _viSystems, and unknown ids are ignored.
        /// SingleOrDefault throws if two systems share the id.
        /// </summary>
        public void DisableComponent(long id)
        {
            if (_viSystems != null && _viSystems.Length > 0)
            {
                ViSystem viSys = _viSystems.SingleOrDefault(x => x.id == id);
                if (viSys != null)
                {
                    viSys.pollEnabled = false;
                    _configInstance.SaveSystem(viSys);
                }
            }
        }

        /// <summary>
        /// A limit that does not parse as an integer, including empty text, sets the limit to null.
        /// For example, "40" stores 40 and "40a" stores null.
        /// </summary>
        public void SetCurrentComponentAcanoCapacitySetting(string serverType, string mediaTokenLimit, bool acanoIsEdgeOnly)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            _currentComponent.AcanoServerType = serverType;
            int acanoMediaTokenLimitParsed;
            if (Int32.TryParse(mediaTokenLimit, out acanoMediaTokenLimitParsed))
            {
                _currentComponent.AcanoMediaTokenLimit = acanoMediaTokenLimitParsed;
            }else
            {
                _currentComponent.AcanoMediaTokenLimit = null;
            }
            _currentComponent.AcanoIsEdgeOnly = acanoIsEdgeOnly;
        }

        /// <summary>
        /// Unlike its sibling setters, this does not create a component, so a current component
        /// must already exist.
        /// </summary>
        public void SetCurrentComponentSkypeFrontEndSettings(string hostName, string username, string password)
        {
            _currentComponent.SkypeFEServer = hostName;
            _currentComponent.SkypeFEServerUsername = username;
            _currentComponent.SkypeFEServerPassword = password;
        }

        public string GetComponentAdminURLFormat(string componentType)
        {
            return Component.GetComponentAdminURLFormat(componentType);
        }


        /// <summary>
        /// Any failure while reading the status, such as a missing service, is reported as Stopped.
        /// </summary>
        public ServiceControllerStatus GetServiceStatus()
        {
            try
            {
                string svcName = AppConstant.AnalyticsDataCollectorServiceName;
                ServiceController srvctrl = new ServiceController(svcName);
                srvctrl.Refresh();
                return srvctrl.Status;
            }
            catch (Exception)
            {
                return ServiceControllerStatus.Stopped;
            }

        }

        /// <summary>
        /// When the service is running, it is stopped first, and its process is polled once a
        /// second until it exits, so the executable is released before Start.
        /// </summary>
        public void StartServices()
        {
            string svcName = AppConstant.AnalyticsDataCollectorServiceName;
            ServiceController srvctrl = new ServiceController(svcName);
            srvctrl.Refresh();
            if (srvctrl.Status == ServiceControllerStatus.Running)
            {
                // The process is looked up before Stop while it still runs, matched by the
                // executable name taken from the registry.
                Process p = GetServiceProcess(svcName);
                srvctrl.Stop();
                // WaitForStatus throws System.ServiceProcess.TimeoutException if the service has
                // not stopped within 30 seconds.
                srvctrl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                try
                {
                    // Any exception while checking the process ends the wait, and the start
                    // proceeds.
                    while (!p.HasExited)
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception)
                {
                    //Ignore
                }
            }
            srvctrl.Start();
            srvctrl.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
            // Waits another ten seconds and re-reads the status, so a service that reaches Running
            // and then stops during startup is reported as an error.
            Thread.Sleep(new TimeSpan(0, 0, 10));
            srvctrl.Refresh();
            if (srvctrl.Status != ServiceControllerStatus.Running)
            {
                throw new Exception("The service stopped after starting. Please check service logs for error details.");
            }


        }

        
        #endregion 

        #region "Private Methods"



        /// <summary>
        /// Matches by file name without extension, so for C:\svc\Collector.exe it looks for
        /// processes named Collector and takes the first when several exist.
        /// </summary>
        private Process GetServiceProcess(string serviceName)
        {
            string servicePath = GetServiceFilePath(serviceName);
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(servicePath));
            if (processes.Length > 0)
            {
                return processes[0];
            }
            return null;
        }

        /// <summary>
        /// Strips double quotes at either end, so "\"C:\Program Files\x.exe" becomes C:\Program
        /// Files\x.exe. Returns null when there is no path.
        /// </summary>
        private string GetServiceFilePath(string serviceName)
        {
            string path = GetImagePath(serviceName);
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            return path.Trim(new char[] { '"' });
        }

        /// <summary>
        /// Reads the service's ImagePath under HKLM\SYSTEM\CurrentControlSet\Services, returning
        /// null when the service key is missing.
        /// </summary>
        private string GetImagePath(string serviceName)
        {
            string subkey = "SYSTEM\\CurrentControlSet\\Services\\" + serviceName;
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey registryKey = localMachine.OpenSubKey(subkey);
            if (registryKey == null)
            {
                return null;
            }
            string svcPath = registryKey.GetValue("ImagePath").ToString();
            registryKey.Close();
            // Cuts everything after the first ".exe", dropping arguments: "\"C:\p\svc.exe\" -run"
            // becomes "\"C:\p\svc.exe", and GetServiceFilePath strips the leading quote later.
            if (svcPath.Contains(".exe"))
            {
                svcPath = svcPath.Substring(0, svcPath.IndexOf(".exe", StringComparison.InvariantCultureIgnoreCase) + 4);
            }
            // Expands environment variables such as %SystemRoot% in the stored path.
            return Environment.ExpandEnvironmentVariables(svcPath);
        }

        /// <summary>
        /// Edge-only devices get a fixed message. Otherwise a URL is built only when the current
        /// component has a token, and empty text is returned without one.
        /// </summary>
        public string GetAcanoURL(bool acanoIsEdgeOnly)
        {
           if(acanoIsEdgeOnly)
            {
                return "Not applicable for edge only devices";
            }
           // The configured listener address takes precedence, with the machine's default IP as
           // the fallback.
           string localIP = _configInstance.GetConfigValue("van.http.listener.address", NetworkUtil.GetDefaultIPAddress());
            
           string acanoUrl = "";
            if (!string.IsNullOrWhiteSpace(_currentComponent.Token))
            {
                acanoUrl = string.Format("http://" + localIP + ":" + _httpListenerPort + "/adr/acano/" + _currentComponent.Token);
            }
            return acanoUrl;            
        }

        /// <summary>
        /// A null useSsl leaves the existing protocol in place, so validation can choose one later.
        /// </summary>
        public void SetCurrentComponentAppServer(string appServer, bool? useSsl = null)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            _currentComponent.AppServer = appServer;
            if(useSsl.HasValue)
                _currentComponent.AppProtocol = useSsl.Value ? "HTTPS" : "HTTP";
        }

        public void SetCurrentComponentAppServerCredentials(string username, string password)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            _currentComponent.AppUsername = username;
            _currentComponent.AppPassword = password;
        }

        /// <summary>
        /// Returns true when the server is free, and false when it matches a component of another
        /// type. A same-type match throws ConfigException, except for cloud component types, which
        /// get false. The component with compId is skipped, so an edited component never clashes
        /// with itself, and with no components loaded the result is true.
        /// </summary>
        public bool CheckDuplicateServerSettings(string server, long compId, string compType)
        {
            if (_components != null && _components.Count > 0)
            {
                IPHostEntry hostEntry = null;
                List<string> altHostIPList = null;
                string hostName = null;
                IPAddress address;
                // A literal IP is compared as is. A name is resolved to its host name and all of
                // its addresses. If resolution fails, only the given name is compared and
                // altHostIPList stays null.
                if (IPAddress.TryParse(server, out address))
                {
                    altHostIPList = new List<string>() { server };
                }
                else
                {
                    try
                    {
                        hostEntry = Dns.GetHostEntry(server);
                        altHostIPList = hostEntry.AddressList.Select(x => x.ToString()).ToList();
                        hostName = hostEntry.HostName;
                    }
                    catch
                    {
                        hostName = server;
                    }

                }
                
                // check for conflict with either same hostname or same ip address
                if(_hostNameTask.Status == TaskStatus.Running)
                {
                    _hostNameTask.Wait();
                }
                bool sameHostOtherType = false;
                // Each component is checked in this order: its server text against the given or
                // resolved name; then, if its server is an IP, against the resolved addresses;
                // then its cached host entry's name and addresses.
                foreach (Component component in _components)
                {
                    if(component.AppOrDBServer == null || component.Id == compId)
                    {
                        continue;
                    }
                    bool sameType = false;
                    if (component.AppOrDBServer.Equals(server, StringComparison.InvariantCultureIgnoreCase) || component.AppOrDBServer.Equals(hostName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        sameType = compType.Equals(component.ComponentType);
                        // Every match of another type overwrites sameHostOtherType, so the final
                        // result reflects the last match. A same-type match returns or throws at
                        // once.
                        sameHostOtherType = !sameType;
                    }
                    else if (IPAddress.TryParse(component.AppOrDBServer, out address))
                    {
                        if (altHostIPList != null && altHostIPList.Contains(component.AppOrDBServer))
                        {
                            sameType = compType.Equals(component.ComponentType);
                            sameHostOtherType = !sameType;
                        }
                    }
                    else if (component.AppOrDBServerIPHostEntry != null)
                    {
                        if (component.AppOrDBServerIPHostEntry.HostName.Equals(server, StringComparison.InvariantCultureIgnoreCase) || component.AppOrDBServerIPHostEntry.HostName.Equals(hostName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sameType = compType.Equals(component.ComponentType);
                            sameHostOtherType = !sameType;
                        }
                        else if (component.AppOrDBServerIPHostEntry.AddressList != null)
                        {
                            List<string> ips = component.AppOrDBServerIPHostEntry.AddressList.Select(x => x.ToString()).ToList();
                            foreach (string ip in ips)
                            {
                                if (altHostIPList != null && altHostIPList.Contains(ip))
                                {
                                    sameType = compType.Equals(component.ComponentType);
                                    sameHostOtherType = !sameType;
                                }
                            }

                        }
                    }
                    if (sameType)
                    {
                        // For cloud component types, a same-type match returns false and does not
                        // throw.
                        if (Component.IsCloudComponent(compType))
                        {
                            return false;
                        }
                        throw new ConfigException("This host is already added for " + component.ComponentName + " ( " + component.ComponentType + " )");
                    }
                }
                return !sameHostOtherType;
            }
            return true;
        }

        /// <summary>
        /// Builds a ViSystem from the current component and runs the requested connection test. On
        /// failure it throws one ConfigException joining all error messages with blank lines; on
        /// success it copies the tested values back into the component.
        /// </summary>
        private bool ValidateCurrentViSystemSettings(CollectorFactory.TestTypes testType)
        {
          
                ViSystem viSys = _currentComponent.GetViSystem(null, true);
                TestConnectionStatus status = CollectorFactory.TestConnectionToSystem(viSys, testType);
                if (!status.Status)
                {
                    throw new ConfigException(string.Join("\r\n\r\n",status.ErrorMessages.Select(error=>error.Message)));
                }
                _currentComponent.UpdateValues(viSys);
                return true;
        }

        /// <summary>
        /// Sets the type and protocol on the current component before running the API-only test.
        /// </summary>
        public bool ValidateCurrentComponentAppSettings(string componentType, string protocol)
        {
            _currentComponent.ComponentType = componentType;
            _currentComponent.AppProtocol = protocol;
            return ValidateCurrentViSystemSettings(CollectorFactory.TestTypes.ApiOnly);
        }

        /// <summary>
        /// Tries HTTPS first and falls back to HTTP only when the HTTPS attempt throws. If both
        /// throw, the HTTPS exception is rethrown. The protocol that worked is left on the current
        /// component.
        /// </summary>
        public bool ValidateCurrentComponentAppSettings(string componentType)
        {
            // try with https
            try
            {
                if (ValidateCurrentComponentAppSettings(componentType, "HTTPS"))
                {
                    _currentComponent.AppProtocol = "HTTPS";
                    return true;
                }
            }
            catch (Exception ex)
            {
                // try with http
                try
                {
                    if (ValidateCurrentComponentAppSettings(componentType, "HTTP"))
                    {
                        _currentComponent.AppProtocol = "HTTP";
                        return true;
                    }
                }
                catch
                {
                    throw ex;
                }
            }
            return false;
        }

        public void SetCurrentComponentDBServerSettings(string dbserver, string port)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            _currentComponent.DatabaseServer = dbserver;
            _currentComponent.DatabasePort =port;
        }
        public void SetCurrentComponentDBInstanceSettings(string instance, string database, string username, string password, DbAuthenticationType authType = DbAuthenticationType.SQLServer)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            _currentComponent.DatabaseInstance = instance;
            _currentComponent.DatabaseName = database;
            _currentComponent.DBUserName = username;
            _currentComponent.DBPassword = password;
            _currentComponent.AuthenticationType = authType;
        }

        /// <summary>
        /// Entries are keyed by id: an existing id is replaced, and a new id is added.
        /// </summary>
        public void SetCurrentComponentDbSettings(int id, string host, string port,string instance, string databaseName, string username, string password)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            if (_currentComponent.AdditionalDatabaseConnectionInfo.ContainsKey(id))
            {
                _currentComponent.AdditionalDatabaseConnectionInfo[id] = new DbConnectionSettings(host,port, instance, databaseName, username, password);
            }
            else
            {
                _currentComponent.AdditionalDatabaseConnectionInfo.Add(id,new DbConnectionSettings(host,port, instance, databaseName, username, password));
            }
        }

        public void SetCurrentComponentDBTimeZone(string tz)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            _currentComponent.TimeZone = tz;
        }

        /// <summary>
        /// Runs the data-only test, in contrast to the API-only test used for app settings.
        /// </summary>
        public bool ValidateCurrentComponentDBSettings(string componentType)
        {
            _currentComponent.ComponentType = componentType;
            return ValidateCurrentViSystemSettings(CollectorFactory.TestTypes.DataOnly);
        }

        
        public void SaveCurrentComponentGeneralInfo(string componentType, string componentName, string componentDescription)
        {
            _currentComponent.ComponentName = componentName;
            _currentComponent.ComponentType = componentType;
            _currentComponent.ComponentDescription = componentDescription;
        }

        /// <summary>
        /// Enabled records the validation result, and the ViSystem is then built and saved through
        /// the wrapper.
        /// </summary>
        public void SaveCurrentComponentOnServer(bool validated)
        {
            _currentComponent.Enabled = validated;
            ViSystem viSys = _currentComponent.GetViSystem(null, true);
            _configInstance.SaveSystem(viSys);
        }

        /// <summary>
        /// Leaves the current component unchanged when the list is null, but sets it to null when
        /// no component has the id.
        /// </summary>
        public void SetCurrentComponentForEdit(long Id)
        {
            if (_components != null)
            {
                _currentComponent = _components.FirstOrDefault(x => x.Id == Id);
            }
        }

        public void SetCurrentComponentForAdd()
        {
            _currentComponent = new Component();
        }

        public Component CurrentComponent
        {
            get { return _currentComponent; }
        }

        /// <summary>
        /// Id 0 counts as a new component and any other id as an edit. This throws if no component
        /// is current.
        /// </summary>
        public bool IsCurrentComponentInEdit
        {
            get { return _currentComponent.Id != 0; }
        }


        public void SetCurrentComponentExchangeType(bool useOffice365)
        {
            if (_currentComponent == null)
            {
                _currentComponent = new Component();
            }
            if (useOffice365)
            {
                _currentComponent.ExchangeWebServiceUrl = "https://outlook.office365.com/EWS/Exchange.asmx";
                return;
            }
            else
            {
                _currentComponent.ExchangeWebServiceUrl = _currentComponent.AppServer.Contains("/") ? _currentComponent.AppServer :
                                                            "https://" + _currentComponent.AppServer.TrimEnd(new char[] { '/' }) + "/EWS/Exchange.asmx";
            }
        }

        /// <summary>
        /// Empty keys, missing or empty values, and values that Convert.ChangeType cannot convert
        /// all yield defaultValue. For example, "30" read as int gives 30, while "abc" gives the
        /// default.
        /// </summary>
        public T GetConfigValue<T>(string cfgKey, T defaultValue = default)
        {
            if (string.IsNullOrEmpty(cfgKey))
                return defaultValue;

            try
            {
                string cfgVal = _configInstance.GetConfigValue(cfgKey);
                if (cfgVal != null && !string.IsNullOrEmpty(cfgVal))
                {
                    return (T)Convert.ChangeType(cfgVal, typeof(T));
                }
                return defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        #endregion
    }
    
}
