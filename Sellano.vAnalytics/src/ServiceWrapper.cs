/*
 * Wraps the SOAP clients for the data collector, receiver, real-time receiver and room services
 * behind one process-wide object that logs in, holds the session and passes its id on every
 * service call. The constructor reads the local configuration file to set each client's URL. Login
 * then authenticates, loads server-side configuration values, may redirect the receiver clients,
 * and starts a background task that uploads queued local documents one by one. Calls routed
 * through Invoke log in again and retry once when the server reports an expired session. Logout or
 * Dispose ends the session, and ending it also stops the upload loop.
 */
namespace Sellano.vAnalytics
{
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Threading;
    using Sellano.vAnalytics.VAS;
    using Sellano.vAnalytics.VRS;
    using Sellano.vAnalytics.VRT;
    using Sellano.vAnalytics.RDS;
    using Endpoint = Sellano.vAnalytics.VAS.Endpoint;
    using KeyValuePair = System.Collections.Generic.KeyValuePair<string, string>;

    internal class ServiceWrapper : ILogSink, IDisposable, ICollectorHelper
    {
        #region Singleton instances

        /// <summary>
        /// SOAP envelope template for GetXDataXml: {0} takes the session id and {1} the starting
        /// time mark.
        /// </summary>
        private const String GetXDataXmlRequest = @"<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><soap:Body><getXData xmlns='http://van.webservice.example/'><sessionId xmlns=''>{0}</sessionId><fromTimeMark xmlns=''>{1}</fromTimeMark></getXData></soap:Body></soap:Envelope>";
        /// <summary>
        /// Each suffix is appended to a base URL after its trailing '/' is trimmed, so a base of
        /// "B/" or "B" both give "B/vdp/services/...".
        /// </summary>
        private const String VasServiceUrlSuffix = "/vdp/services/vAnalyticsDataCollectorService?wsdl";
        private const String VrsServiceUrlSuffix = "/adr/services/vReceiverService?wsdl";
        private const String VrtServiceUrlSuffix = "/adr/services/vrtReceiverService?wsdl";
        private const String VdpServiceUrlSuffix = "/vdp/services/roomService?wsdl";
        /// <summary>
        /// Shared by Instance and ConfigInstance, so whichever property is read first decides the
        /// config mode for the whole process.
        /// </summary>
        private static ServiceWrapper _instance;

        private ServiceWrapper(bool config)
        {
            // Kept so Login can mark the client as a configuration client.
            this._isConfig = config;

            // Each client gets its own cookie container so cookies persist across its calls;
            // GetXDataXml reuses the one on Vas.
            Vas = new VAnalyticsDataCollectorService() { CookieContainer = new System.Net.CookieContainer() };
            Vrs = new VReceiverService() { CookieContainer = new System.Net.CookieContainer() };
            Vrt = new VrtReceiverService() { CookieContainer = new System.Net.CookieContainer() };
            Rds = new RoomService() { CookieContainer = new System.Net.CookieContainer() };

            // Registers this object as the sink of the asynchronous logger.
            AsyncLogger.Instance.Sink = this;

            try
            {
                Logger.Debug("In ServiceWrapper - Config File: {0}", AppConstant.ConfigFilename);
                string configFile = AppConstant.ConfigFilename;

                R2Config = new R2Config(configFile);
                if (!R2Config.HasFile())
                {
                    // In config mode a missing file is not an error: the constructor returns
                    // before any client URL is set from the file.
                    if (config)
                    {
                        return;
                    }
                    throw new FatalException("Configuration file not found: " + configFile);
                }

                // All four clients start from the same ServerUrl; UpdateServiceReferences may
                // later move Vrs and Vrt to other hosts.
                Vas.Url = R2Config.ServerUrl.TrimEnd('/') + VasServiceUrlSuffix;
                Vrs.Url = R2Config.ServerUrl.TrimEnd('/') + VrsServiceUrlSuffix;
                Vrt.Url = R2Config.ServerUrl.TrimEnd('/') + VrtServiceUrlSuffix;
                Rds.Url = R2Config.ServerUrl.TrimEnd('/') + VdpServiceUrlSuffix;
                Logger.Debug("vAnalytics ServiceWrapper data collector URL: {0}", Vas.Url);
                Logger.Debug("vAnalytics ServiceWrapper room service URL: {0}", Rds.Url);
            }
            catch (FatalException fex)
            {
                // Only FatalException is logged here; any other exception leaves the constructor
                // unlogged.
                Logger.Error(fex, "Fatal error");
                throw;
            }
        }

        internal VAnalyticsDataCollectorService Vas;
        internal VReceiverService Vrs;
        internal VrtReceiverService Vrt;
        internal RoomService Rds;

        /// <summary>
        /// Null until Login succeeds and again after Logout. The service calls dereference it, so
        /// calling them before Login throws.
        /// </summary>
        internal SessionInfo Session;
        internal R2Config R2Config;
        private AsyncTask _sendDocTask;
        /// <summary>
        /// Null means the server configuration has not been fetched yet; GetConfigValue fetches it
        /// on first use and Refresh resets it.
        /// </summary>
        private ConfigValue[] _configValues;
        private bool _isConfig;
        /// <summary>
        /// Time mark returned by the last getSystemData call, sent back so the server returns only
        /// later changes; 0 asks for everything.
        /// </summary>
        private long _lastSystemsTimeMark;
        /// <summary>
        /// Same role as _lastSystemsTimeMark, for endpoint data.
        /// </summary>
        private long _lastEndpointsTimeMark;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();


        public static ServiceWrapper Instance { get { return _instance ?? (_instance = new ServiceWrapper(false)); } }
        public static ServiceWrapper ConfigInstance { get { return _instance ?? (_instance = new ServiceWrapper(true)); } }

        #endregion


        private readonly LocalDocManager _localDocManager = new LocalDocManager();
        private readonly Dictionary<String, String> _configValueMap = new Dictionary<string, string>();

        #region Session

        /// <summary>
        /// Set at construction, so a Refresh within the first 60 seconds after creation does
        /// nothing.
        /// </summary>
        private DateTime _lastRefresh = DateTime.Now;

        public void Login()
        {
            // Re-login first ends the current session, which also aborts the previous upload task.
            if (null != Session)
            {
                Logout();
            }

            try
            {
                ClientInfo info = CreateClient(R2Config);
                if (_isConfig)
                {
                    // In config mode the application type reported to the server gets "Config"
                    // appended.
                    info.appType += "Config";
                }
                
                Logger.Info("ClientInfo - misc data: {0}", info.miscData);
                
                R2Config.ApplyProxySettings();

                // The cipher is keyed by the username; the password goes out encrypted and the
                // returned session id is decrypted before it is stored, so later calls send the
                // decrypted id.
                PwdCipher cipher = CipherFactory.Create("SimpleCipher", R2Config.ServerUsername);
                string encryptedPassword = cipher.Encrypt(R2Config.ServerPassword);
                Session = Vas.login(R2Config.ServerUsername, encryptedPassword, info);
                Session.sessionId = cipher.Decrypt(Session.sessionId);

                Logger.Debug("Logged into {0} with username {1}", R2Config.ServerUrl, R2Config.ServerUsername);

                string proxyServer = R2Config.ProxyServer;
                if (!String.IsNullOrEmpty(proxyServer))
                {
                    Logger.Debug("Using proxy server {0}", proxyServer);
                }

                // The first GetConfigValue call triggers FetchConfig, which needs Session, so
                // these lines must follow the login. A server value for the logging level wins
                // over the session's own level.
                ServerLoggingTarget.SetLevel(GetConfigValue("van.logging.level", Session.loggingLevel));
                ServerLoggingTarget.SetSelectiveTracing(GetConfigValue("van.nlog.selectiveTracing"));

                // Runs after the configuration values are available, because it reads them to
                // choose the receiver URLs.
                UpdateServiceReferences();

                // A new task per login; its loop binds itself to the session id current when it
                // starts.
                _sendDocTask = new AsyncTask(SendDocument);
                _sendDocTask.StartTask();
            }
            catch (Exception e)
            {
                Logger.Fatal(e, "Login failed");
                // Every failure in the login sequence, including configuration or task start-up,
                // surfaces as a FatalException wrapping the original error.
                throw new FatalException("Login failed", e);
            }
        }

        /// <summary>
        /// Updates the service URLs from Session and System Code
        /// </summary>
        public void UpdateServiceReferences()
        {
            // A server-supplied base URL overrides the receiver URL built in the constructor; an
            // empty or missing value leaves it unchanged.
            string adrBaseUrl = GetConfigValue("van.adr.url");
            if (!String.IsNullOrEmpty(adrBaseUrl))
            {
                Vrs.Url = adrBaseUrl.TrimEnd('/') + VrsServiceUrlSuffix;
            }
            Logger.Debug("vAnalytics ServiceWrapper data receiver URL: {0}", Vrs.Url);

            // "van.rdr.url" is preferred and "van.rpt.url" is the fallback; if both are empty the
            // real-time receiver keeps its current URL.
            string rdrBaseUrl = GetConfigValue("van.rdr.url", GetConfigValue("van.rpt.url"));
            if (!String.IsNullOrEmpty(rdrBaseUrl))
            {
                Vrt.Url = rdrBaseUrl.TrimEnd('/') + VrtServiceUrlSuffix;
            }
            Logger.Debug("vAnalytics ServiceWrapper real time data receiver URL: {0}", Vrt.Url);
            try
            {
                // use new system type codes from server
                SysDef.UpdateWithCode(GetSystemTypeCodes());
            }
            catch (Exception e)
            {
                // Failure here is only logged, so a missing code list does not fail the login.
                Logger.Error(e, "Error at retrieving system type codes");
            }
        }

        private static ClientInfo CreateClient(R2Config config)
        {
            Version v = System.Reflection.Assembly.GetAssembly(typeof(ServiceWrapper)).GetName().Version;
            // Formats all four version parts, for example 1.2.3.4.
            string strVer = string.Format("{0}.{1}.{2}.{3}", v.Major, v.Minor, v.Build, v.Revision);
            return new ClientInfo()
            {
                platform = Platform.Windows,
                platformSpecified = true,
                appType = AppConstant.ClientAppType,
                macAddress = config.MacAddress,
                computerName = Environment.MachineName,
                version = strVer,
                clientClockTime = DateTime.Now,
                clientClockTimeSpecified = true,
                miscData = StringDataUtil.ComposeData(WorkerMiscInfo.Get())
            };
        }

        /// <summary>
        /// Checks to see whether the current user/session is an admin
        /// </summary>
        /// <returns><code>true</code>, iff user is admin</returns>
        internal bool IsSessionAdmin()
        {
            return Session.admin;
        }

        internal void SaveSystem(ViSystem systemToSave)
        {
            Vas.saveSystem(Session.sessionId, systemToSave);
        }

        /// <summary>
        /// Replaces the whole value map, clearing it first so keys removed on the server no longer
        /// resolve.
        /// </summary>
        private void FetchConfig()
        {
            _configValues = Vas.getConfig(Session.sessionId);

            _configValueMap.Clear();
            foreach (var configValue in _configValues)
            {
                ConfigUtil.AddToHash(_configValueMap, configValue.key, configValue.value);
            }
        }

        /// <summary>
        /// Get a config value from the configuration server.
        /// If key is not found, the default value will be used.
        /// </summary>
        /// <param name="key">the configuration key</param>
        /// <param name="defaultValue">a default value if key is not found or not set</param>
        /// <returns>the value in the config file if exists, defaultValue otherwise</returns>
        public string GetConfigValue(string key, string defaultValue)
        {
            var value = GetConfigValue(key);
            if (!String.IsNullOrEmpty(value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Uses int.Parse with the current culture. A missing key gives null, which throws and is
        /// caught, as does "12x"; both return defaultValue, while "42" returns 42.
        /// </summary>
        public int GetConfig(string key, int defaultValue)
        {
            var value = GetConfigValue(key);
            try
            {
                return int.Parse(value);
            }
            catch 
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Typed variant of GetConfigValue(key, defaultValue): the value converted to T with the
        /// invariant culture; an unset, empty or unconvertible value gives defaultValue.
        /// </summary>
        public T GetConfigValue<T>(string key, T defaultValue)
        {
            var value = GetConfigValue(key);
            try
            {
                return String.IsNullOrEmpty(value) ? defaultValue : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Get a config value from the configuration server.
        /// If not found, null will be returned.
        /// </summary>
        /// <param name="key">the configuration key</param>
        /// <returns>the value in the config file if exists, null otherwise</returns>
        public string GetConfigValue(string key)
        {
            // Lazy fetch: the first lookup after login or after Refresh reloads all values from
            // the server.
            if (_configValues == null)
            {
                FetchConfig();
            }

            string value;
            if (!_configValueMap.TryGetValue(key, out value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Get dynamically configured system definitions for system type codes.
        /// Note: this should be an infrequent operation, because system code changes are rare.
        /// </summary>
        public Code[] GetSystemTypeCodes()
        {
            return Vas.getSystemTypeCodes(Session.sessionId);
        }

        /// <summary>
        /// Get all systems including both active systems and deleted systems.
        /// </summary>
        public ViSystem[] GetAllSystems()
        {
            return Vas.getSystems(Session.sessionId);
        }

        /// <summary>
        /// Returns all systems
        /// </summary>
        public ViSystem[] GetSystems()
        {
            // get all systems
            _lastSystemsTimeMark = 0L;
            // Resetting the mark to 0 requests the full set, and GetSystemsUpdated then stores the
            // new mark, so the next incremental call starts from this full fetch.
            var container = GetSystemsUpdated();
            return container.ViSystem ?? new ViSystem[0];
        }

        /// <summary>
        /// Returns partial data collected since last call
        /// </summary>
        public SystemDataContainer GetSystemsUpdated()
        {
            var container = Invoke(() =>
                                       {
                                           return Vas.getSystemData(Session.sessionId, _lastSystemsTimeMark);
                                       });
            // Advancing the mark makes the next call return only changes after this one.
            _lastSystemsTimeMark = container.timeMark;

            // A real-time "system-refresh" notice is sent only when something was deleted or
            // returned; an empty update sends nothing.
            if (!String.IsNullOrEmpty(container.deletedSystemIds) || (container.ViSystem != null && container.ViSystem.Length > 0))
            {
                RealTimeMessage("system-refresh");
            }
            return container;
        }

        /// <summary>
        /// Returns all endpoints
        /// </summary>
        public Endpoint[] GetEndpoints()
        {
            // The mark is saved and restored in the finally block, so a full endpoint fetch leaves
            // the incremental position of GetEndpointsUpdated where it was, even if the fetch
            // throws.
            long curMark = _lastEndpointsTimeMark;
  
            // get all endpoints
            try
            {
                _lastEndpointsTimeMark = 0L;
                EndpointDataContainer container = GetEndpointsUpdated();
                return container.Endpoint ?? new Endpoint[0];
            }
            finally
            {
                _lastEndpointsTimeMark = curMark;
            }
        }
        /// <summary>
        /// Returns partial data collected since last call
        /// </summary>
        public EndpointDataContainer GetEndpointsUpdated()
        {
            EndpointDataContainer container = Invoke(() =>
                                       {
                                           return Vas.getEndpointData(Session.sessionId, _lastEndpointsTimeMark);
                                       });
            _lastEndpointsTimeMark = container.timeMark;

            // As with systems, the notice goes out only when the update carries deletions or
            // endpoints.
            if (!String.IsNullOrEmpty(container.deletedEndpointIds) || (container.Endpoint != null && container.Endpoint.Length > 0))
            {
                RealTimeMessage("endpoint-refresh");
            }
            return container;
        }
        /// <summary>
        /// Get last XML document from either local copy or remote server.
        /// NOTE: <code>null</code> is return if nothing could be retrieved from either place.
        /// </summary>
        /// <param name="systemId">ID of the system to query</param>
        /// <param name="docType">type of document</param>
        /// <returns>XML document</returns>
        public Document GetLastDocument(long systemId, string docType)
        {
            try
            {
                // The local copy wins; the receiver service is asked only when the local manager
                // returns null.
                return _localDocManager.GetLastDocument(systemId, docType) ??
                       Vrs.getLastDocument(Session.sessionId, systemId, docType);
            }
            catch (Exception e)
            {
                Logger.Error(e, "ServiceWrapper.GetLastDocument failed. Rethrowing...");
                throw;
            }
        }

        /// <summary>
        /// Body of the background upload task started by Login.
        /// </summary>
        private void SendDocument()
        {
            string sessionId = Session.sessionId;
            // The loop ends when Logout clears Session or a new login replaces the session id
            // captured above.
            while (null != Session && sessionId == Session.sessionId)
            {
                try
                {
                    // The document is only peeked; Dequeue runs after Upload succeeds, so a failed
                    // document stays at the head of the queue and is retried.
                    Document doc = _localDocManager.Peek();
                    // null: no document to send
                    if (null == doc)
                    {
                        continue;
                    }

                    Upload(doc);
                    _localDocManager.Dequeue();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Unable to send document");
                    // After any failure the loop pauses for 60000 ms, one minute, before trying
                    // again.
                    Thread.Sleep(60000);
                }
            }
        }

        /// <summary>
        /// Get the new XMl document to see structure.
        /// THIS IS USED FOR TESTING ONLY AND VERY SLOW!
        /// </summary>
        /// <param name="fromTimeMark">startTimeMark</param>
        /// <returns></returns>
        public DataContainer GetXData(long fromTimeMark)
        {
            return Vas.getXData(Session.sessionId, fromTimeMark);
        }

        /// <summary>
        /// Get XML of data sent in XData
        /// </summary>
        /// <param name="fromTimeMark"></param>
        /// <returns></returns>
        public string GetXDataXml(long fromTimeMark)
        {
            HttpInterface http = new HttpInterface();
            // Sharing the Vas cookie container makes this raw HTTP post carry the same cookies as
            // the SOAP client.
            http.UseCookieContainer(Vas.CookieContainer);

            // The session id and time mark are placed into the envelope template as plain text.
            string body = string.Format(GetXDataXmlRequest, Session.sessionId, fromTimeMark);

            return http.Post(Vas.Url, body);
        }

        //only use to sync tms endpoint to allow call from config tool directly
        public int SyncTmsEndpoints(Endpoint[] endpoints)
        {
            return Vas.syncTmsEndpoints(Session.sessionId, endpoints);
        }

        #region V2 Crossbar detections

        public Room[] GetRooms()
        {
            return Rds.getRooms(Session.sessionId);
        }
        public void SyncRooms(Room[] rooms)
        {
            Rds.syncRooms(Session.sessionId, rooms);
        }

        #endregion

        public long UploadDocument(Document doc)
        {
            // Only queues the document; the background task uploads it later, so the returned 0 is
            // not a server document id.
            _localDocManager.Enqueue(doc);

            return 0;
        }

        public long Upload(Document doc)
        {
            // The server-assigned document id is returned and logged.
            long id = Vrs.upload(Session.sessionId, doc);
            Logger.Debug("Document#{0} uploaded successfully: {1}", id, doc.name);

            return id;
        }

        /// <summary>
        /// One static lock per real-time upload kind: calls of the same kind run one at a time
        /// across threads, while different kinds can run concurrently.
        /// </summary>
        static readonly object UploadRealTimeSystemLock = new object();
        public void UploadRealTimeSystemDoc(string rtDoc)
        {
            lock (UploadRealTimeSystemLock)
            {
                Vrt.updateSystem(Session.sessionId, rtDoc);
            }
        }
        static readonly object UploadRealTimeEndpointLock = new object();
        public void UploadRealTimeEndpointDoc(string rtDoc)
        {
            lock (UploadRealTimeEndpointLock)
            {
                Vrt.updateEndpoint(Session.sessionId, rtDoc);
            }
        }
        static readonly object UploadRealTimeVMonitorLock = new object();
        public void UploadRealTimeVMonitorDoc(string rtDoc)
        {
            lock (UploadRealTimeVMonitorLock)
            {
                Vrt.updateByVmon(Session.sessionId, rtDoc);
            }
        }

        static readonly object MessageLock = new object();
        private void RealTimeMessage(string message)
        {
            // A failed notice is logged and swallowed, so GetSystemsUpdated and
            // GetEndpointsUpdated still return their data.
            try
            {
                lock (MessageLock)
                {
                    Vrt.message(Session.sessionId, message);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to send real time message \"{0}\"", message);
            }
        }

        public Document Download()
        {
            return Vrs.download(Session.sessionId);
        }

        public void DownloadAck(Document doc)
        {
            Vrs.downloadAck(Session.sessionId, doc.id);
        }

        public void Logout()
        {
            if (null != Session)
            {
                // The server logout runs before the upload task is aborted; if it throws, Session
                // stays set.
                Vas.logout(Session.sessionId);
                if (_sendDocTask != null)
                {
                    _sendDocTask.AbortTask();
                }
            }
            // Cleared even when no session existed, which also makes the upload loop stop.
            Session = null;
        }

        public bool Refresh()
        {
            // let's limit refresh frequency to no more frequent than 60s
            if(_lastRefresh.AddSeconds(60) > DateTime.Now)
            {
                return false;
            }

            // The timestamp moves forward before the server call, so a failed refresh also starts
            // a new 60-second wait.
            _lastRefresh = DateTime.Now;

            var refreshedSession = Invoke(() => Vas.refresh(Session.sessionId));

            // A refreshed session whose configuration time is not newer is discarded and the
            // current Session kept.
            if(refreshedSession.lastConfigUpdatedTime <= Session.lastConfigUpdatedTime)
            {   // config is not changes so no need to refresh
                return false;
            }

            Session = refreshedSession;
            // Forces the next GetConfigValue to refetch, so the logging settings below read the
            // new values.
            _configValues = null;

            ServerLoggingTarget.SetLevel(GetConfigValue("van.logging.level", Session.loggingLevel));
            ServerLoggingTarget.SetSelectiveTracing(GetConfigValue("van.nlog.selectiveTracing"));

            return true;
        }

        public void Log(Activity[] activities)
        {
            Invoke(() =>
                       {
                           Vas.log(Session.sessionId, activities, DateTime.Now, true);
                       });
        }

        /// <summary>
        /// On an "Session expired" message it logs in again and retries the action once; a second
        /// failure propagates.
        /// </summary>
        private void Invoke(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                if (e.Message.Contains("Session expired"))
                {
                    Login();
                    action.Invoke();
                }
                else if (e.Message.Contains("active session is already running"))
                {
                    // Reported as fatal only for the full phrase "active session is already
                    // running".
                    throw new FatalException(e.Message);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same retry rule as the void form, but any message containing "active session" becomes a
        /// FatalException.
        /// </summary>
        private T Invoke<T>(Func<T> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (Exception e)
            {
                if (e.Message.Contains("Session expired"))
                {
                    Login();
                    return action.Invoke();
                }
                if (e.Message.Contains("active session"))
                {
                    throw new FatalException(e.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Write a log to the server.
        /// </summary>
        /// <param name="messages">Messages put it on the server</param>
        public void WriteLog(LogMessage[] messages)
        {
            // Converts each log message into a server Activity, with the description passed
            // through XmlStringUtil.CleanCharacter, and sends them in one Log call.
            Activity[] activities = new Activity[messages.Length];
            int i = 0;
            foreach (var log in messages)
            {
                var a = new Activity()
                            {
                                type = log.Type,
                                description = XmlStringUtil.CleanCharacter(log.Message),
                                time = log.Time,
                                timeSpecified = true
                            };
                if (null != log.Context)
                {
                    // Only a context that is a boxed long sets the system id; any other context
                    // type leaves systemIdSpecified false.
                    long? systemId = log.Context as long?;
                    if (systemId.HasValue)
                    {
                        a.systemIdSpecified = true;
                        a.systemId = systemId.Value;
                    }
                }
                activities[i++] = a;
            }
            Log(activities);
        }

        public void Dispose()
        {
            // Disposing only ends the session.
            Logout();
        }

        #endregion
    }
}
