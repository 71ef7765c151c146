/*
 * Collects configuration and device data from a call manager server over its SOAP APIs (AXL and
 * RisPort) and uploads it as zipped XML documents. TestConnection and Poll run a similar sequence:
 * they check the app user's permission groups through getAppUser and repair them with
 * updateAppUser, optionally sync the user's associated devices with the phones found by paged
 * listPhone calls, then check the RisPort monitoring group. Poll also uploads the raw version
 * response, pages through the configured database tables with executeSQLQuery, and sends device
 * names to RisPort in batches to get device IP data. Apart from that raw version response, AXL
 * responses go through ParseResponse, which turns SOAP faults into exceptions. The one exception
 * is the row-limit fault: ParseResponse stores its suggested row count in fields that PollInPages
 * reads. TestConnection also reads enterprise-wide and per-node process settings and reports any
 * required flag that is not set.
 */
namespace Sellano.vAnalytics.Collector
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.XPath;
    using Common;
    using NLog;
    using VAS;

    /// <summary>
    /// Cucm data collector.
    /// </summary>
    public sealed class CucmDataCollector : HttpUrlDataCollector
    {
        #region Fields
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Endpoint for every AXL post, built once in the constructor from the system URL;
        /// GetApiResponse is its only reader.
        /// </summary>
        private readonly string _apiUrl;

        /// <summary>
        /// Endpoint for RisPort selectCmDevice posts, read only by GetRisPortApiResponse.
        /// </summary>
        private readonly string _apiUrlRisPort;

        /// <summary>
        /// Table names polled in list order for the DeviceData document; GetConfigValue merges the
        /// configured names with the defaults, so the default tables are always polled.
        /// </summary>
        private List<string> _deviceDataTables;

        private List<string> _userDataTables;

        private List<string> _otherDataTables;

        /// <summary>
        /// Process node names filled by GetProcessNodeIds in the same order as the ids it returns,
        /// and resolved by GetProcessNodeAndConfig; it is appended to and not cleared within this
        /// class.
        /// </summary>
        private readonly List<string> _processNodeNames = new List<string>();

        /// <summary>
        /// Parameter names looked up in the EnterpriseWideData process configuration by
        /// GetEnterpriseWideDataConfig, which matches them by substring.
        /// </summary>
        private readonly List<string> _enterpriseWideConfigList;

        /// <summary>
        /// Flag names checked on every process node; a flag absent from a node's configuration is
        /// recorded as "F" and so reported as false.
        /// </summary>
        private readonly List<string> _supportedFlags;

        /// <summary>
        /// Row count suggested by the server's row-limit fault, set by ParseResponse and read by
        /// PollInPages; 0 means no suggestion. Successful responses do not reset it, so once set it
        /// also governs later pages, tables and polls.
        /// </summary>
        private int _suggestiveRowFetch;

        /// <summary>
        /// Total row count taken from the same fault message; it is only logged.
        /// </summary>
        private int _totalRowFetch;

        /// <summary>
        /// Name prefixes that select which listed phones become the app user's associated devices.
        /// </summary>
        private string[] _ctiControlledDevices;

        /// <summary>
        /// Rows requested per executeSQLQuery page; Poll reads it from config at the start of every
        /// run.
        /// </summary>
        private int _pageSize;

        /// <summary>
        /// Offset into the current table; PollInPages sets it to zero for each table and advances
        /// it by the rows each page returns.
        /// </summary>
        private int _skipCount;

        /// <summary>
        /// Page size for listPhone; GetAvailableDevices stops at the first page shorter than this.
        /// </summary>
        private int _listPhoneBatchSize;

        /// <summary>
        /// When true, both TestConnection and Poll rewrite the app user's associated devices to
        /// match the prefixed device list.
        /// </summary>
        private bool _updateControlledDeviceList;

        /// <summary>
        /// listPhone body: {0} is the number of rows to skip and {1} the page size. Name, model and
        /// owner are requested, but only the phone name is read from the reply.
        /// </summary>
        private const string ListPhoneRequestBody =
                        "<searchCriteria>" +
                            "<devicePoolName>%</devicePoolName>" +
                        "</searchCriteria>" +
                        "<returnedTags>" +
                            "<name></name>" +
                            "<model></model>" +
                            "<ownerUserName></ownerUserName>" +
                        "</returnedTags>" +
                        "<skip>{0}</skip>" +
                        "<first>{1}</first>";

        /// <summary>
        /// Also used by AppUser.ToXmlString, so the update request identifies the user the same way
        /// the get request does.
        /// </summary>
        private const string GetAppUserRequestBody = "<userid>{0}</userid>";

        private const string GetCCMVersionRequestBody = "<processNodeName></processNodeName>";

        /// <summary>
        /// Unpaged full-table query; only GetCallManagerNodes uses it, for the CallManager table.
        /// </summary>
        private const string ExecuteSqlQueryBody = "<sql>select * from {0};</sql>";

        /// <summary>
        /// Paged query: {0} rows are skipped and the next {1} returned from table {2}; for example,
        /// skip 2000 and first 1000 gives rows 2001 to 3000 of device.
        /// </summary>
        private const string ExecuteSqlQueryByRowCountBody = "<sql>select SKIP {0} First {1} * from {2};</sql>";

        /// <summary>
        /// The compared value sits inside single quotes, so callers double any quote in it to keep
        /// it within the SQL literal.
        /// </summary>
        private const string ExecuteSqlQueryWithConditionBody = "<sql>select * from {0} where {1} = '{2}'</sql>";
        #endregion

        #region Constructors
        /// <summary>
        /// Reads all settings once per instance; int.Parse throws if the listPhone batch size
        /// setting is not numeric.
        /// </summary>
        internal CucmDataCollector(ViSystem system)
            : base(system)
        {
            // Trailing slashes are trimmed first so the path is not doubled; for example, a Url of
            // "X/" gives "X/axl/".
            _apiUrl = string.Format("{0}/axl/", Url.TrimEnd('/'));
            _apiUrlRisPort = string.Format("{0}/realtimeservice2/services/RISService70/", Url.TrimEnd('/'));

            // Every post from this collector carries a SOAP XML payload.
            HttpIntf.ContentType = "text/xml";

            _listPhoneBatchSize = int.Parse(Helper.GetConfigValue("van.cucm.listphone.batchSize", "100"));

            // The SEP default is merged into whatever prefixes are configured, so phones with that
            // prefix are always selected.
            _ctiControlledDevices = GetConfigValue("van.cucm.ctiControlledDevices", "SEP", true).ToArray();

            _deviceDataTables = GetConfigValue("van.cucm.deviceDataTables", "device", true);

            _userDataTables = GetConfigValue("van.cucm.userDataTables", "enduser", true);

            _otherDataTables = GetConfigValue("van.cucm.otherDataTables", "devicenumplanmap,numplanuri,numplan," +
                                                                            "digitdiscardinstruction,applicationuser," +
                                                                            "enduserlicense,typemodel,licenseinfo,dialplan", true);

            _enterpriseWideConfigList = GetConfigValue("van.cucm.enterprisewideConfigList", "CallDiagnosticsEnabled,CDRFlatFileInterval", true);

            _supportedFlags = GetConfigValue("van.cucm.supportedFlags", "CdrEnabled,CdrLogCallsWithZeroDurationFlag", true);

            // Read from the system's own configuration, not from Helper like the other settings,
            // and defaults to off.
            _updateControlledDeviceList = system.GetConfig("van.cucm.updateCtrlDeviceList", false);
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// Testing the connection to AXL API by getting CCM version.
        /// </summary>
        public override Utils.TestConnectionStatus TestConnection()
        {

            // Steps run in order: repair permissions, read the version, check enterprise-wide and
            // per-node flags, optionally sync devices, then check the RisPort group. The first
            // failing step returns a DataPollError status, and exceptions are mapped in the catch
            // blocks below.
            try
            {
                // Verify permissions
                AppUser appUser = GetAppUser(System.username, new String[] { "associatedGroups" });
                // Only associatedGroups were read, so the AppUser has no devices and Specified is
                // false; the update built from it therefore sends only the groups.
                if (!appUser.IsValid())
                {
                    // Try to set required permissions
                    appUser.SetRequiredPermissions();
                    var isUpdated = UpdateAppUser(appUser);

                    // Fail the test connection if unable to update an App User account
                    if (!isUpdated)
                    {
                        return new Utils.TestConnectionStatus(false, new Utils.TestConnectionError() { Code = Utils.TestConnectionStatus.ErrorCode.DataPollError, Message = "Unable to add required permissions to this user account." });
                    }
                }

                // Get version using AXL API
                string version = GetApiVersion();
                // A response without componentVersion/version, for example a fault-free reply with
                // an unexpected shape, counts as a failed connection.
                if (string.IsNullOrEmpty(version))
                {
                    return new Utils.TestConnectionStatus(false, new Utils.TestConnectionError() { Code = Utils.TestConnectionStatus.ErrorCode.DataPollError,
                        Message = string.Format("Unable to validate API version from the system {0}", System.name) });
                }
                Logger.Debug("CUCM API version: {0}", version);

                // The enterprise-wide warnings are handed to GetFlagDetails, which appends
                // per-node flag warnings; a non-empty result means at least one required setting
                // is off.
                string flagConfig = GetEnterpriseWideDataConfig();
                string configstatus = GetFlagDetails(flagConfig);

                // If one of the flags is incorrect, we return. 
                if (!string.IsNullOrEmpty(configstatus))
                {
                    return new Utils.TestConnectionStatus(false, new Utils.TestConnectionError() { Code = Utils.TestConnectionStatus.ErrorCode.DataPollError, Message = configstatus });
                }

                // Update AppUser devices
                if (_updateControlledDeviceList)
                {
                    // Example: listed phones SEPA, SEPB and ATA1 with prefix SEP give SEPA and
                    // SEPB.
                    var availableDevices = GetDevicesWithPrefixes(GetAvailableDevices(), _ctiControlledDevices);
                    if (availableDevices != null)
                    {
                        // Get devices again since user account permissions could have been changed
                        appUser = GetAppUser(System.username, new String[] { "associatedDevices" });

                        // Lists differ if their counts differ or any available device is missing
                        // from the user's list; for example, SEPA and SEPB against SEPA differ by
                        // count and trigger a replacement.
                        if (availableDevices.Count != appUser.AssociatedDevices.Count
                            || availableDevices.Except(appUser.AssociatedDevices).Any())
                        {
                            appUser.AssociatedDevices = availableDevices;
                            appUser.AssociatedDevicesSpecified = true;
                        }
                        // A freshly fetched AppUser starts with Specified false, so updateAppUser
                        // is sent only when the comparison above found a difference.
                        if (appUser.AssociatedDevicesSpecified)
                        {
                            var isUpdated = UpdateAppUser(appUser);

                            // Fail the test connection if unable to update an App User account
                            if (!isUpdated)
                            {
                                return new Utils.TestConnectionStatus(false, new Utils.TestConnectionError() { Code = Utils.TestConnectionStatus.ErrorCode.DataPollError, Message = "Unable to add devices to this user account for real time monitoring." });
                            }
                        }
                    }
                }

                // Groups are read again here because the updates above may have changed them.
                AppUser user = GetAppUser(System.username, new String[] { "associatedGroups" });
                if (!user.IsRisPortValid())
                {
                    return new Utils.TestConnectionStatus(false, new Utils.TestConnectionError() { Code = Utils.TestConnectionStatus.ErrorCode.DataPollError, Message = "The permission on the group 'Standard CCM Server Monitoring' needed for this user account, to get the device IP data." });
                }
            }
            catch (WebException webExp)
            {
                Logger.Error(webExp, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, webExp.Message);

                // For a ProtocolError the response is an HttpWebResponse; a 403 is reported as an
                // API call error and a 401 as Unauthorized.
                if (webExp.Status == WebExceptionStatus.ProtocolError
                    && (webExp.Response as HttpWebResponse).StatusCode == HttpStatusCode.Forbidden)
                {
                    return new Utils.TestConnectionStatus(false, new Utils.TestConnectionError(webExp.Message, Utils.TestConnectionStatus.ErrorCode.ApiCallError));
                }

                if (webExp.Status == WebExceptionStatus.ProtocolError
                                  && (webExp.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Utils.TestConnectionStatus(false, new Utils.TestConnectionError(webExp.Message, Utils.TestConnectionStatus.ErrorCode.Unauthorized));
                }

                // Other web failures, such as timeouts or name resolution errors, keep only the
                // exception message.
                return new Utils.TestConnectionStatus(false, webExp.Message);
            }
            catch (Exception ex)
            {
                // Non-web failures, including XML parse errors and fault exceptions from
                // ParseResponse, give a failure with no detail.
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                return new Utils.TestConnectionStatus(false);
            }

            return new Utils.TestConnectionStatus(true);
        }

        public override void Dispose()
        {
        }
        #endregion

        #region Virtual methods

        /// <summary>
        /// Collecting the master data from CUCM.
        /// </summary>
        public override bool Poll()
        {
            // Re-read every poll so a page size change takes effect without recreating the
            // collector; a non-numeric value throws before any polling.
            _pageSize = int.Parse(Helper.GetConfigValue("cucm.sqlQuery.pageSize", "1000"));

            bool poll_success = true;

            // One try block covers the version and all three table groups, so a failure in one
            // group skips the groups after it. Only this block decides the return value.
            try
            {
                // Get version using AXL API
                GetApiVersionData();

                // Poll and upload CUCM master data
                PollDataTables("DeviceData", _deviceDataTables);
                PollDataTables("UserData", _userDataTables);
                PollDataTables("OtherData", _otherDataTables);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to poll and upload CUCM master data ");
                poll_success = false;
            }

            AppUser appUser;

            // Permission repair failures are logged and ignored, and the result of UpdateAppUser
            // is not checked here.
            try
            {
                appUser = GetAppUser(System.username, new String[] { "associatedGroups" });
                if (!appUser.IsValid())
                {
                    appUser.SetRequiredPermissions();
                    UpdateAppUser(appUser);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to verify and add required permissions to the user account ");
            }

            try
            {
                // Fetched once and used twice: filtered by prefix for device association, and
                // passed whole to the device IP poll.
                var availableDevices = GetAvailableDevices();
                if (_updateControlledDeviceList)
                {
                    try
                    {
                        // Same sync as in TestConnection, but failures here are only logged.
                        var availableCtiDevices = GetDevicesWithPrefixes(availableDevices, _ctiControlledDevices);
                        if (availableCtiDevices != null)
                        {
                            // Get devices again since user account permissions could have been changed
                            appUser = GetAppUser(System.username, new String[] { "associatedDevices" });

                            if (availableCtiDevices.Count != appUser.AssociatedDevices.Count
                                || availableCtiDevices.Except(appUser.AssociatedDevices).Any())
                            {
                                appUser.AssociatedDevices = availableCtiDevices;
                                appUser.AssociatedDevicesSpecified = true;
                            }
                            if (appUser.AssociatedDevicesSpecified)
                            {
                                UpdateAppUser(appUser);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to add devices to this user account for real time monitoring ");
                    }
                }

                try
                {
                    // Groups are re-read after possible updates; device IPs are polled only if the
                    // RisPort monitoring group and its roles are present.
                    var user = GetAppUser(System.username, new String[] { "associatedGroups" });
                    if (user.IsRisPortValid())
                    {
                        // All listed phones are sent, not only those matching the CTI prefixes.
                        PollDeviceIps("DeviceIPs", availableDevices);
                    }
                    else
                    {
                        Logger.Error("The permission on the group 'Standard CCM Server Monitoring' is needed for this user account, in order to get the device IP data");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to poll and upload Device IP data, using RisPort API.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to get devices");
            }

            return poll_success;
        }

        /// <summary>
        /// Polls every table in the list into one zip document and uploads it under
        /// "systemName:rootName"; for example, a system named lab gives "lab:UserData".
        /// </summary>
        private void PollDataTables(string rootName, List<string> dataTables)
        {
            Logger.Debug($"Polling {rootName} table(s)...");

            string documentName = $"{System.name}:" + rootName;
            var writer = new ZipDocumentWriter(rootName);

            PollInPages(writer, ref dataTables);

            UploadDocument(documentName, null, writer.Close());

            Logger.Debug($"{rootName} table(s) information uploaded.");
        }
        #endregion

        /// <summary>
        /// Builds AXL SOAP envelopes and the XPath locations of their responses from a method name.
        /// </summary>
        private static class AxlApiHelper
        {
            #region Constants
            /// <summary>
            /// The envelope names AXL schema version 10.5, the same version sent in the SOAPAction
            /// header by GetApiResponse.
            /// </summary>
            const string ApiHeader = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns=\"http://www.cisco.com/AXL/API/10.5\">" +
                                             "{0}" +
                                             "</soapenv:Envelope>";

            const string AxlApiRequestBody = "<soapenv:Body>" +
                                          "<ns:{0}>{1}</ns:{0}>" +
                                          "</soapenv:Body>";

            const string BaseResponseQuery = "/Envelope/Body/{0}Response";

            /// <summary>
            /// {0} is the method name and {1} an optional path under the return element.
            /// </summary>
            public const string ResponseQueryNode = "/Envelope/Body/{0}Response/return{1}";
            #endregion

            #region Enumerations
            /// <summary>
            /// Member names are sent verbatim through ToString as the SOAP operation and response
            /// element names, so renaming one changes the request.
            /// </summary>
            public enum Method
            {
                getCCMVersion = 0,
                getAppUser,
                updateAppUser,
                listPhone,
                executeSQLQuery
            }
            #endregion

            #region Methods
            /// <summary>
            /// Example: getAppUser with "/appUser/userid" gives
            /// "/Envelope/Body/getAppUserResponse/return/appUser/userid"; a null path stops at the
            /// return element.
            /// </summary>
            public static string GetResponseNodePath(Method method, string path = null)
            {
                return string.Format(ResponseQueryNode, method.ToString(), path ?? string.Empty);
            }

            /// <summary>
            /// Example: getAppUser with "&lt;userid&gt;u&lt;/userid&gt;" gives an envelope whose
            /// body holds ns:getAppUser wrapping that userid element.
            /// </summary>
            public static string GetRequest(Method method, string requestBody)
            {
                return string.Format(ApiHeader, string.Format(AxlApiRequestBody, method.ToString(), requestBody));
            }
            #endregion
        }

        /// <summary>
        /// Builds RisPort selectCmDevice envelopes that select devices by name.
        /// </summary>
        private static class RisPortApiHelper
        {
            #region Constants

            /// <summary>
            /// Maximum device names per selectCmDevice request; PollDeviceIps splits its list into
            /// chunks of this size.
            /// </summary>
            public const int ApiLimit = 500;
            const string ApiHeader = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:soap=\"http://schemas.cisco.com/ast/soap\">" +
                                            "<soapenv:Header/>" +
                                            "{0}" +
                                            "</soapenv:Envelope>";

            const string SelectCmDeviceApiRequestBody = "<soapenv:Body>" +
                                                            "<soap:selectCmDevice>" +
                                                                "<soap:StateInfo></soap:StateInfo>" +
                                                                "{0}" +
                                                            "</soap:selectCmDevice>" +
                                                        "</soapenv:Body>";

            /// <summary>
            /// {0} is the maximum number of devices returned, {1} the node name and {2} the
            /// concatenated item elements.
            /// </summary>
            const string SelectCmDeviceRequestCriteria = "<soap:CmSelectionCriteria>" +
                                                        "<soap:MaxReturnedDevices>{0}</soap:MaxReturnedDevices>" +
                                                        "<soap:DeviceClass>Any</soap:DeviceClass>" +
                                                        "<soap:Model>255</soap:Model>" +
                                                        "<soap:Status>Any</soap:Status>" +
                                                        "<soap:NodeName>{1}</soap:NodeName>" +
                                                        "<soap:SelectBy>Name</soap:SelectBy>" +
                                                        "<soap:SelectItems>" +
                                                        "<!--Zero or more repetitions:-->" +
                                                        "{2}" +
                                                        "</soap:SelectItems>" +
                                                        "<soap:Protocol>Any</soap:Protocol>" +
                                                        "<soap:DownloadStatus>Any</soap:DownloadStatus>" +
                                                        "</soap:CmSelectionCriteria>";

            const string SelectItems = "<soap:item><soap:Item>{0}</soap:Item></soap:item>";

            #endregion

            #region Methods
            /// <summary>
            /// Adds one item per device and sets MaxReturnedDevices to the list length; for
            /// example, two names give two items and a maximum of 2. NodeName is left empty.
            /// </summary>
            public static string GetRequest(List<string> deviceList)
            {
                var selectItems = "";
                foreach (var dev in deviceList)
                {
                    selectItems += String.Format(SelectItems, dev);
                }
                string selectCmDeviceRequestCriteria = string.Format(SelectCmDeviceApiRequestBody,
                    string.Format(SelectCmDeviceRequestCriteria, deviceList.Count, "", selectItems));
                return string.Format(ApiHeader, selectCmDeviceRequestCriteria);
            }
            #endregion
        }

        /// <summary>
        /// In-memory view of an AXL app user. Only the parts requested from GetAppUser are filled,
        /// and ToXmlString turns it back into an updateAppUser body.
        /// </summary>
        internal class AppUser
        {
            #region Properties
            public string UserId { get; set; }

            public List<string> AssociatedDevices { get; set; }

            /// <summary>
            /// Forces associatedDevices into the update body even when the list is empty, so an
            /// update can clear every associated device.
            /// </summary>
            public bool AssociatedDevicesSpecified { get; set; }

            public Dictionary<string, List<string>> AssociatedGroups { get; set; }
            #endregion

            #region Constructors
            public AppUser()
            {
                AssociatedDevices = new List<string>();
                AssociatedGroups = new Dictionary<string, List<string>>();
                AssociatedDevicesSpecified = false;
            }

            public AppUser(string userId, List<string> controlledDevices, Dictionary<string, List<string>> permissions)
                : this()
            {
                UserId = userId;
                AssociatedDevices = controlledDevices;
                AssociatedGroups = permissions;
            }
            #endregion

            /// <summary>
            /// User groups and the roles each must hold for polling; IsValid checks them and
            /// SetRequiredPermissions adds them.
            /// </summary>
            static Dictionary<string, List<string>> RequiredPermissionGroupsAndRoles = new Dictionary<String, List<String>>() {
                { "AXL User Group", new List<string>() { "Standard AXL API Access" } },
                { "Standard CTI Enabled", new List<string>() { "Standard CTI Enabled" } },
                { "Standard CTI Allow Control of Phones supporting Connected Xfer and conf", new List<string>() { "Standard CTI Allow Control of Phones supporting Connected Xfer and conf" } },
                { "Standard CCM Read Only", new List<string>() { "Standard CCMADMIN Read Only", "Standard CCM Admin Users", "Standard SERVICEABILITY Read Only" } }
            };

            /// <summary>
            /// The group and roles needed for RisPort device IP queries, checked by IsRisPortValid.
            /// </summary>
            static Dictionary<string, List<string>> RisPortPermissionGroupsAndRoles = new Dictionary<String, List<String>>() {
              { "Standard CCM Server Monitoring", new List<string>() { "Standard CCM Admin Users","Standard CCMADMIN Read Only","Standard SERVICEABILITY" } }
            };

            #region Methods
            /// <summary>
            /// Every required group must exist and hold every listed role. A missing role breaks
            /// only the role loop, so later groups are still checked, but the result stays false.
            /// </summary>
            public bool IsValid()
            {
                Logger.Debug("Validating App User account '{0}'...", UserId);

                bool isValid = true;
                foreach (var group in RequiredPermissionGroupsAndRoles)
                {
                    if (!AssociatedGroups.ContainsKey(group.Key))
                    {
                        Logger.Debug("The specified account does not have enough permissions (one or more user groups are missing)");
                        isValid = false;
                        break;
                    }

                    foreach (var role in group.Value)
                    {
                        if (!AssociatedGroups[group.Key].Contains(role))
                        {
                            Logger.Debug("The specified account does not have enough permissions (one or more roles are missing)");
                            isValid = false;
                            break;
                        }
                    }
                }

                Logger.Debug("Validation of App User account has finished");

                return isValid;
            }

            /// <summary>
            /// Same check as IsValid, against the RisPort group, with failures logged as errors.
            /// </summary>
            public bool IsRisPortValid()
            {
                bool isValid = true;
                foreach (var group in RisPortPermissionGroupsAndRoles)
                {
                    if (!AssociatedGroups.ContainsKey(group.Key))
                    {
                        Logger.Error("The specified account does not have a required group ", group.Key);
                        isValid = false;
                        break;
                    }

                    foreach (var role in group.Value)
                    {
                        if (!AssociatedGroups[group.Key].Contains(role))
                        {
                            Logger.Error("The specified account does not have enough permissions fora group " + group.Key);
                            isValid = false;
                            break;
                        }
                    }
                }
                return isValid;
            }

            /// <summary>
            /// Adds each missing group with all its roles and appends missing roles to groups that
            /// already exist; groups the user already had are kept and sent back in the update.
            /// </summary>
            public void SetRequiredPermissions()
            {
                Logger.Debug("Setting required permissions for {0} app user", UserId);

                foreach (var group in RequiredPermissionGroupsAndRoles)
                {
                    if (!AssociatedGroups.ContainsKey(group.Key))
                    {
                        Logger.Debug("Adding '{0}' user group", group.Key);
                        Logger.Debug("Adding '{0}' role(s)", string.Join(", ", group.Value));
                        // The added value is the same list instance held in the static table, not
                        // a copy.
                        AssociatedGroups.Add(group.Key, group.Value);
                    }

                    foreach (var role in group.Value)
                    {
                        if (!AssociatedGroups[group.Key].Contains(role))
                        {
                            Logger.Debug("Adding '{0}' role", role);
                            AssociatedGroups[group.Key].Add(role);
                        }
                    }
                }

                Logger.Debug("Setting of all required permissions has completed");
            }

            public void Reset()
            {
                AssociatedDevices.Clear();
                AssociatedGroups.Clear();
                AssociatedDevicesSpecified = false;
            }

            /// <summary>
            /// Emits userid, then associatedDevices, then associatedGroups; empty parts are left
            /// out, so an update changes only what was read or set. Example: user u with group G
            /// holding role R gives
            /// "&lt;userid&gt;u&lt;/userid&gt;&lt;associatedGroups&gt;&lt;userGroup&gt;&lt;name&gt;G&lt;/name&gt;&lt;userRoles&gt;&lt;userRole&gt;R&lt;/userRole&gt;&lt;/userRoles&gt;&lt;/userGroup&gt;&lt;/associatedGroups&gt;".
            /// </summary>
            public string ToXmlString()
            {
                var sb = new StringBuilder();

                if (!string.IsNullOrEmpty(UserId))
                {
                    sb.AppendFormat(GetAppUserRequestBody, UserId);
                }

                // The device block is written when devices exist or Specified is set; in the
                // second case an empty block is sent.
                if ((AssociatedDevices != null && AssociatedDevices.Any()) || AssociatedDevicesSpecified)
                {
                    sb.Append("<associatedDevices>");
                    foreach (var dev in AssociatedDevices)
                    {
                        sb.AppendFormat("<device>{0}</device>", dev);
                    }
                    sb.Append("</associatedDevices>");
                }

                if (AssociatedGroups != null && AssociatedGroups.Any())
                {
                    sb.Append("<associatedGroups>");
                    foreach (var group in AssociatedGroups)
                    {
                        sb.Append("<userGroup>");
                        sb.AppendFormat("<name>{0}</name>", group.Key);
                        sb.Append("<userRoles>");
                        foreach (var role in group.Value)
                        {
                            sb.AppendFormat("<userRole>{0}</userRole>", role);
                        }
                        sb.Append("</userRoles>");
                        sb.Append("</userGroup>");
                    }
                    sb.Append("</associatedGroups>");
                }
                return sb.ToString();
            }
            #endregion
        }

        /// <summary>
        /// Returns the version text from the getCCMVersion response, or the value XPathUtil yields
        /// when the node is absent, which TestConnection treats as failure if it is null or empty.
        /// </summary>
        private string GetApiVersion()
        {
            XmlDocument xdoc = InvokeApiMethod(AxlApiHelper.Method.getCCMVersion, GetCCMVersionRequestBody);

            var version = XPathUtil.GetString(xdoc.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.getCCMVersion, "/componentVersion/version"));
            return version;
        }

        /// <summary>
        /// The raw response is uploaded without ParseResponse, so it is not checked for a SOAP
        /// fault before upload.
        /// </summary>
        private void GetApiVersionData()
        {
            var response = GetApiResponse(AxlApiHelper.GetRequest(AxlApiHelper.Method.getCCMVersion, GetCCMVersionRequestBody));

            UploadDocument($"{System.name}:version", null, response);
        }

        /// <summary>
        /// The request always asks for the whole user; returnedFields only controls which parts are
        /// parsed, and null parses both. Parts not parsed stay empty, which keeps them out of a
        /// later update.
        /// </summary>
        private AppUser GetAppUser(string username, String[] returnedFields = null)
        {
            // Get App User
            XmlDocument xdoc = InvokeApiMethod(AxlApiHelper.Method.getAppUser, string.Format(GetAppUserRequestBody, username));

            // User ID
            var userId = XPathUtil.GetString(xdoc.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.getAppUser, "/appUser/userid"));

            // Associated Devices
            List<string> AssociatedDevices = new List<string>();
            if (returnedFields == null || returnedFields.Contains("associatedDevices"))
            {
                AssociatedDevices = XPathUtil.GetChildNodeValues(xdoc.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.getAppUser, "/appUser/associatedDevices/device"));
            }

            // Associated Groups
            Dictionary<string, List<string>> AssociatedGroups = new Dictionary<string, List<string>>();
            if (returnedFields == null || returnedFields.Contains("associatedGroups"))
            {
                XPathNodeIterator iter = xdoc.CreateNavigator().Select(AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.getAppUser, "/appUser/associatedGroups/userGroup"));
                foreach (XPathNavigator nav in iter)
                {
                    var name = XPathUtil.GetString(nav, "name");
                    var roles = XPathUtil.GetChildNodeValues(nav, "userRoles/userRole");

                    // Dictionary.Add throws if the response lists the same group name twice.
                    AssociatedGroups.Add(name, roles);
                }
            }

            return new AppUser(userId, AssociatedDevices, AssociatedGroups);
        }

        /// <summary>
        /// Success is judged by a non-empty value under the updateAppUser return element; a SOAP
        /// fault throws from ParseResponse instead.
        /// </summary>
        private bool UpdateAppUser(AppUser appUser)
        {
            XmlDocument xdoc = InvokeApiMethod(AxlApiHelper.Method.updateAppUser, appUser.ToXmlString());

            var userId = XPathUtil.GetString(xdoc.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.updateAppUser));

            return !string.IsNullOrEmpty(userId);
        }

        /// <summary>
        /// Returns a two-item list holding the pkid and then the name of the ProcessNode row named
        /// EnterpriseWideData.
        /// </summary>
        private List<string> GetEnterpriseWideDataNode()
        {
            XmlDocument xDoc = InvokeApiMethod(AxlApiHelper.Method.executeSQLQuery, String.Format(ExecuteSqlQueryWithConditionBody, "ProcessNode", "name", "EnterpriseWideData"));
            List<string> ewIdName = new List<string>();
            List<string> ewIdList = XPathUtil.GetChildNodeValues(xDoc.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "pkid");
            List<string> ewNameList = XPathUtil.GetChildNodeValues(xDoc.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "name");

            if (ewIdList.Count > 1)
            {
                Logger.Warn("Received more than one cluster node. Considering first one only.");
            }

            // Only the first row is used when several match.
            ewIdName.Add(ewIdList[0]);
            ewIdName.Add(ewNameList[0]);

            return ewIdName;
        }

        /// <summary>
        /// Reads the EnterpriseWideData node's process configuration and checks each configured
        /// parameter. It returns accumulated warning text, or an empty string when every checked
        /// value is acceptable.
        /// </summary>
        private string GetEnterpriseWideDataConfig()
        {
            // Maps CallDiagnosticsEnabled values to readable labels, for logging only.
            var dic = new Dictionary<int, String>()
             {
                {0, "Disabled"},
                {1, "Enabled Only When CDR Enabled Flag is True"},
                {2, "Enabled Regardless of CDR Enabled Flag"}
            };

            // The node pkid is used as the fkprocessnode filter for processConfig rows.
            List<string> entWideIdList = GetEnterpriseWideDataNode();

            // Checking if call Diagnostic flag is enabled 
            XmlDocument xfDoc = InvokeApiMethod(AxlApiHelper.Method.executeSQLQuery, String.Format(ExecuteSqlQueryWithConditionBody, "processConfig", "fkprocessnode", entWideIdList[0].Replace("'", "''")));

            List<string> paramNameList = new List<string>();
            List<string> paramValueList = new List<string>();
            List<string> paramNames = XPathUtil.GetChildNodeValues(xfDoc.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "paramname");
            List<string> paramValues = XPathUtil.GetChildNodeValues(xfDoc.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "paramvalue");

            paramNameList.AddRange(paramNames);
            paramValueList.AddRange(paramValues);

            string status = "";
            foreach (var configParam in _enterpriseWideConfigList)
            {
                // Names and values are paired by position in the two lists read from the same
                // rows.
                int index = paramNameList.IndexOf(configParam);
                var val = paramValueList[index];
                int value = int.Parse(val);
                // Matching is by substring, so a configured name only needs to contain
                // CallDiagnosticsEnabled.
                if (configParam.Contains("CallDiagnosticsEnabled"))
                {
                    String v;
                    dic.TryGetValue(value, out v);
                    // Only 2 is accepted. For example, a value of 1 logs a warning and appends the
                    // warning text followed by two CRLF pairs to the status.
                    if (value == 2)
                    {
                        Logger.Info(string.Format("Current value for CallDiagnosticsEnabled: {0} : {1}.\n", value, v));
                    }
                    else
                    {
                        Logger.Warn("The required system parameter 'Call Diagnostics Enabled' is not set correctly on the CallManager service. The parameter should be set to the 'Enabled Regardless of CDR Enabled Flag' setting.");
                        status = status + String.Format("Warning: The required system parameter 'Call Diagnostics Enabled' is not set correctly on the CallManager service. The parameter should be set to the 'Enabled Regardless of CDR Enabled Flag' setting.") + "\r\n" + "\r\n";
                    }
                }
                else if (configParam.Contains("CDRFlatFileInterval"))
                {
                    Logger.Info(string.Format("CDR File Time Interval: This parameter specifies the time interval for collecting CDR data. Currently it is set to: {0}. \n", value));
                }
            }

            return status;
        }

        /// <summary>
        /// Returns the fkprocessnode of every CallManager row, that is, the process node behind
        /// each call manager service.
        /// </summary>
        private IEnumerable<string> GetCallManagerNodes()
        {
            XmlDocument callManagerRows = InvokeApiMethod(AxlApiHelper.Method.executeSQLQuery, String.Format(ExecuteSqlQueryBody, "CallManager"));
            var cmNodeIds = XPathUtil.GetChildNodeValues(callManagerRows.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "fkprocessnode");
            return cmNodeIds;

        }

        /// <summary>
        /// Looks up each call manager's ProcessNode row. The ids are returned, and the names are
        /// appended to _processNodeNames in the same order, so index i in both refers to the same
        /// node.
        /// </summary>
        private List<string> GetProcessNodeIds()
        {
            var cmNodeIds = GetCallManagerNodes();
            List<string> totalProcNodeList = new List<string>();
            foreach (String cmNodeId in cmNodeIds)
            {
                // Single quotes are doubled so the id cannot end the quoted SQL literal early.
                XmlDocument processNodeRows = InvokeApiMethod(AxlApiHelper.Method.executeSQLQuery, String.Format(ExecuteSqlQueryWithConditionBody, "ProcessNode", "pkid", cmNodeId.Replace("'", "''")));
                var procNodeList = XPathUtil.GetChildNodeValues(processNodeRows.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "pkid");
                var procNodeNames = XPathUtil.GetChildNodeValues(processNodeRows.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "name");
                totalProcNodeList.AddRange(procNodeList);
                _processNodeNames.AddRange(procNodeNames);
            }
            return totalProcNodeList;
        }

        /// <summary>
        /// Builds a map from each process node's resolved address to a pair of lists: parameter
        /// names and parameter values. Missing supported flags are added as "F". Returns null when
        /// the addresses cannot be paired with the nodes.
        /// </summary>
        private Dictionary<string, object[]> GetProcessNodeAndConfig()
        {
            List<string> totalProcNodeList = GetProcessNodeIds();
            var ipAddresses = DnsLookup(_processNodeNames);

            // DnsLookup drops names that neither resolve nor parse as IP addresses, so one
            // unresolved name makes the counts differ and skips the flag check.
            if (ipAddresses.Count() != totalProcNodeList.Count())
            {
                Logger.Error("Resolved IPs for process node ID's doesn't match. Ignore alerting respective flag settings to an user. ");
                return null;
            }
            var nodeIdAndIpAddMap = new Dictionary<string, string>();
            // Pairs ids and addresses by position, relying on the matching order kept by
            // GetProcessNodeIds.
            for (int i = 0; i < ipAddresses.Count; i++)
            {
                nodeIdAndIpAddMap.Add(totalProcNodeList[i], ipAddresses[i]);
            }

            Dictionary<string, object[]> keyPairValues = new Dictionary<string, object[]>();
            foreach (String procNodeId in totalProcNodeList)
            {
                List<string> paramNameList = new List<string>();
                List<string> paramValueList = new List<string>();
                XmlDocument processConfigRows = InvokeApiMethod(AxlApiHelper.Method.executeSQLQuery, String.Format(ExecuteSqlQueryWithConditionBody, "processConfig", "fkprocessnode", procNodeId.Replace("'", "''")));
                IEnumerable<string> paramNames = XPathUtil.GetChildNodeValues(processConfigRows.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "paramname");
                IEnumerable<string> paramValues = XPathUtil.GetChildNodeValues(processConfigRows.CreateNavigator(), AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"), "paramvalue");

                paramNameList.AddRange(paramNames);
                paramValueList.AddRange(paramValues);

                var nodeAddress = nodeIdAndIpAddMap[procNodeId];
                // Example: if a node has CdrEnabled but no CdrLogCallsWithZeroDurationFlag row,
                // the second is appended with "F" and later reported as False.
                foreach (string supportedFlag in _supportedFlags)
                {
                    if (!paramNameList.Contains(supportedFlag))
                    {
                        paramNameList.Add(supportedFlag);
                        paramValueList.Add("F");
                    }
                }

                var nameAndValueList = new object[] { paramNameList, paramValueList };
                // Dictionary.Add throws if two nodes resolve to the same address.
                keyPairValues.Add(nodeAddress, nameAndValueList);
            }

            return keyPairValues;
        }

        /// <summary>
        /// Joins the enterprise-wide warnings with the per-node flags that are false. Returns an
        /// empty string when no node data is available, in which case the enterprise-wide warnings
        /// are not returned either.
        /// </summary>
        private string GetFlagDetails(string currentConfigSetting)
        {
            string result = string.Empty;

            Dictionary<string, object[]> keyPairValues = GetProcessNodeAndConfig();

            if (keyPairValues != null && keyPairValues.Count != 0)
            {
                string val = string.Empty;

                foreach (var pair in keyPairValues)
                {
                    // Keys are already addresses, so this returns the key in normalized form
                    // unless it fails to parse.
                    var procNodeIpAdd = ResolveAddress(pair.Key);
                    var values = keyPairValues[pair.Key];
                    var paramNameList = (List<String>)values[0];
                    var paramValueList = (List<String>)values[1];
                    var concatConfigVals = string.Empty;

                    if (paramNameList.Count == paramValueList.Count)
                    {
                        for (int i = 0; i < paramNameList.Count; i++)
                        {
                            if (_supportedFlags.Contains(paramNameList[i]))
                            {
                                // Any value other than "F" is shown as TRUE.
                                String flagSetting = paramNameList[i] + ":" + (paramValueList[i] == "F" ? "FALSE" : "TRUE") + "; ";
                                concatConfigVals += flagSetting;
                                if (paramValueList[i] == "F")
                                {
                                    // Each false flag adds one line "address flag = False." and
                                    // lines are joined with newlines across all nodes; for
                                    // example, two false flags on two nodes give two lines.
                                    val += string.IsNullOrEmpty(val) ? procNodeIpAdd + " " + paramNameList[i] + " = False." : Environment.NewLine + procNodeIpAdd + " " + paramNameList[i] + " = False.";
                                }
                            }
                        }

                        var message = string.Format("Current flag settings for '{0}' are: {1}", pair.Key, concatConfigVals);
                        Logger.Debug(message);
                    }
                    // Recomputed for every node, but val is cumulative, so the value after the
                    // last node holds every false flag.
                    result = string.IsNullOrEmpty(val) ? currentConfigSetting : currentConfigSetting + "Warning: The required system parameters are not set to 'True': \r\n" + val;
                }
            }
            if (!string.IsNullOrEmpty(result))
            {
                Logger.Error(result);
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the devices grouped by prefix in prefix order; a name matching two prefixes is
        /// added once per prefix. Empty or null prefixes give an empty list.
        /// </summary>
        private List<string> GetDevicesWithPrefixes(List<string> devices, string[] devicePrefixes)
        {
            List<string> result = new List<string>();
            if (devicePrefixes != null && devicePrefixes.Length > 0)
            {
                Logger.Debug("Select available devices which starts with prefixes {0}", String.Join(", ", devicePrefixes));
                foreach (string prefix in devicePrefixes)
                {
                    result.AddRange(devices.Where(node => node.StartsWith(prefix)));
                }
                Logger.Debug("Selected {0} devices", result.Count);
            }
            return result;
        }

        /// <summary>
        /// Pages through listPhone until a short page. For example, with a batch of 100 and 237
        /// phones it makes calls at skip 0, 100 and 200 and returns 237 names; with exactly 200
        /// phones a third call returns none and ends the loop.
        /// </summary>
        private List<string> GetAvailableDevices()
        {
            var devices = new List<string>();

            Logger.Debug("Getting the list of available devices(phones)...");

            int recordsCount = _listPhoneBatchSize;
            int skip = 0;
            List<string> nameList = new List<string>();

            do
            {
                nameList.Clear();

                XmlDocument xdoc = 
                    InvokeApiMethod(AxlApiHelper.Method.listPhone,
                        string.Format(ListPhoneRequestBody, skip, recordsCount));
                nameList = XPathUtil.GetChildNodeValues(xdoc.CreateNavigator(),
                    AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.listPhone, "/phone"), "name");
                devices.AddRange(nameList);

                // The offset advances by the rows actually received.
                skip += nameList.Count;

            } while (nameList.Count == _listPhoneBatchSize);

            Logger.Debug("GetAvailableDevices method finished with: Found {0} record(s)", devices.Count);

            return devices;
        }

        /// <summary>
        /// Sends device names to RisPort in chunks of ApiLimit and appends each response to one
        /// document, uploaded as "systemName:rootName".
        /// </summary>
        private void PollDeviceIps(string rootName, List<string> deviceList)
        {
            Logger.Debug("Polling device IP data");

            var writer = new ZipDocumentWriter(rootName);

            var limit = RisPortApiHelper.ApiLimit;

            // List to hold all the list with threshold value limit.
            var result = new List<List<string>>();

            // Dividing the sequence
            for (int i = 0; i < deviceList.Count; i += limit)
            {
                // Example: 1200 devices with a limit of 500 give ranges of 500, 500 and 200; an
                // empty list sends no requests and uploads an empty document.
                result.Add(deviceList.GetRange(i, Math.Min(limit, deviceList.Count - i)));
            }
            foreach (var sequence in result)
            {
                string apiResponse = GetRisPortApiResponse(RisPortApiHelper.GetRequest(sequence));

                // The RisPort response is not passed through ParseResponse, so a fault body is
                // appended like any other response.
                var xdoc = XmlStringUtil.LoadAndRemoveNamespace(apiResponse);

                writer.Append(xdoc.DocumentElement);
            }

            UploadDocument($"{System.name}:" + rootName, null, writer.Close());

            Logger.Debug("{0} document uploaded.", rootName);
        }

        /// <summary>
        /// Resolves each host to its first DNS address and falls back to the literal text when it
        /// parses as an IP address; hosts that do neither are left out, which shortens the result.
        /// </summary>
        private List<string> DnsLookup(IEnumerable<string> hosts)
        {
            List<string> hostIpAdresses = new List<string>();

            foreach (var host in hosts)
            {
                try
                {
                    var dnsHost = Dns.GetHostEntry(host);
                    hostIpAdresses.Add(dnsHost.AddressList[0].ToString());
                    continue;
                }
                catch
                {

                }
                IPAddress ipAddress;
                if (IPAddress.TryParse(host, out ipAddress))
                {
                    hostIpAdresses.Add(host);
                }
            }

            return hostIpAdresses;
        }

        /// <summary>
        /// A literal IP address is returned normalized. Otherwise the system host, not the
        /// argument, is resolved to its first address, and the system host itself is returned if
        /// resolution fails.
        /// </summary>
        private string ResolveAddress(string hostname)
        {
            string resolvedHost;
            IPAddress ipAdd;
            if (IPAddress.TryParse(hostname, out ipAdd))
            {
                resolvedHost = ipAdd.ToString();
            }
            else
            {
                try
                {
                    //Synthetic system sometimes have port number along with hostname, so removing it.
                    if (System.host.Contains(":"))
                    {
                        // The port is removed by writing back to System.host, so later uses of the
                        // host also lose it.
                        string sysHost = System.host.Split(':')[0];
                        System.host = sysHost;
                    }
                    IPHostEntry hostEntry = Dns.GetHostEntry(System.host);
                    resolvedHost = hostEntry.AddressList[0].ToString();
                }

                catch
                {
                    resolvedHost = System.host;
                }
            }

            return resolvedHost;
        }

        /// <summary>
        /// Reads each table page by page into the writer. Each page becomes a Table element named
        /// after the table, and a table ends at the first page with no rows.
        /// </summary>
        private void PollInPages(ZipDocumentWriter writer, ref List<string> tables)
        {

            foreach (var table in tables)
            {
                // Every table starts again at offset zero.
                _skipCount = 0;
                //As per Axl API limitaion, CUCM will return 500 rows as maximum at a time, 
                //even if you give the row count higher than 500.
                int rowCount = _pageSize;

                Logger.Debug("Poll data from '{0}' table...", table);

                while (true)
                {
                    string response = 
                        GetApiResponse(AxlApiHelper.GetRequest(AxlApiHelper.Method.executeSQLQuery,
                            String.Format(ExecuteSqlQueryByRowCountBody, _skipCount, rowCount, table)));
                    XmlDocument xdoc = ParseResponse(response);
                    // When ParseResponse has stored a suggestion, the page size switches to it. A
                    // row-limit fault for a different size is retried at once with the suggested
                    // size. Example: pageSize 1000 faults with a suggestion of 800, and the same
                    // offset is requested again with 800 rows.
                    if (_suggestiveRowFetch != 0)
                    {
                        Logger.Debug("Suggested row fetch of {0} records out of total rows: {1}", _suggestiveRowFetch, _totalRowFetch);
                        // If the fault comes back at the suggested size, there is no retry; the
                        // fault document has no rows, so the table ends.
                        bool retryPage = rowCount != _suggestiveRowFetch && xdoc.SelectSingleNode("Envelope/Body/Fault") != null;
                        rowCount = _suggestiveRowFetch;
                        if (retryPage)
                        {
                            continue;
                        }
                    }

                    var fetchedRows = FetchedRowCount(xdoc);
                    Logger.Debug("Fetched {0} rows from {1} table.", fetchedRows, table);
                    //When there are no more rows to fetch, come out of the loop.
                    if (fetchedRows == 0)
                    {
                        Logger.Debug("No more records to fetch from a skip count {0}", _skipCount);
                        break;
                    }

                    // The offset moves by the rows received, so a page shorter than requested is
                    // continued from the right place.
                    _skipCount += fetchedRows;
                    // The page's whole response envelope is written inside the Table element.
                    writer.XmlWriter.WriteStartElement("Table");
                    writer.XmlWriter.WriteAttributeString("name", table);
                    writer.Append(xdoc.DocumentElement);
                    writer.XmlWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Counts the row elements under the executeSQLQuery return element; a fault document
        /// counts as 0.
        /// </summary>
        private int FetchedRowCount(XmlDocument xdoc)
        {
            int fetchedRows = 0;
            XmlNodeList xmlNodelist = xdoc.SelectNodes(AxlApiHelper.GetResponseNodePath(AxlApiHelper.Method.executeSQLQuery, "/row"));
            if (xmlNodelist != null)
            {
                fetchedRows += xmlNodelist.Count;
            }
            else
            {
                return 0;
            }

            return fetchedRows;
        }

        /// <summary>
        /// Posts an AXL envelope with the 10.5 SOAPAction header and returns the raw response text.
        /// </summary>
        private string GetApiResponse(string axlRequest)
        {
            return HttpIntf.Post(_apiUrl, axlRequest, new string[] { "SOAPAction: CUCM:DB ver=10.5" });
        }

        /// <summary>
        /// RisPort posts carry the same SOAPAction header as AXL posts.
        /// </summary>
        private string GetRisPortApiResponse(string request)
        {
            return HttpIntf.Post(_apiUrlRisPort, request, new string[] { "SOAPAction: CUCM:DB ver=10.5" });
        }

        /// <summary>
        /// Parses a response and checks it for a SOAP fault. The row-limit fault with 5011 and
        /// "request too large" stores its numbers and returns the fault document; every other fault
        /// throws. An empty response throws before parsing.
        /// </summary>
        private XmlDocument ParseResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                throw new Exception("Null or empty XML response.");
            }

            try
            {
                var xdoc = XmlStringUtil.LoadAndRemoveNamespace(response);
                // The fault check is a substring search on the raw text, done before any XPath
                // query.
                if (response.Contains("faultcode"))
                {
                    Logger.Debug("API response: {0}", xdoc);
                    if (response.Contains("5011") && response.Contains("request too large"))
                    {
                        //Response code for request too large 
                        XPathNavigator nav = xdoc.CreateNavigator().SelectSingleNode("Envelope/Body/Fault/error");
                        int code = Convert.ToInt32(XPathUtil.GetString(nav, "code"));
                        string message = XPathUtil.GetString(nav, "message");
                        
                        if (!string.IsNullOrEmpty(message))
                        {
                            //Resetting the rows values when there is anything left from previous cycle.
                            _totalRowFetch = 0;
                            _suggestiveRowFetch = 0;
                            Logger.Error("API call failed with error code: {0} and message: {1}", code, message);

                            //Getting total number of rows as well as the max allowed row count. e.g. '1350' and '1293'
                            string[] parts = Regex.Split(message, @"\D+").Where(part => !string.IsNullOrEmpty(part)).ToArray();
                            // parts holds each run of digits in the message, in order; for
                            // example, a message naming 2400 rows with 1800 allowed gives 2400 and
                            // 1800.
                            if (parts.Any())
                            {
                                foreach (var value in parts)
                                {
                                    Logger.Trace(int.Parse(value));
                                }

                                // The first number is taken as the total and the second as the
                                // suggested page size.
                                _totalRowFetch = int.Parse(parts[0]);
                                _suggestiveRowFetch = int.Parse(parts[1]);

                                Logger.Debug("Suggested row fetch is '{0}' out of '{1}'", _suggestiveRowFetch, _totalRowFetch);
                                // Returned instead of thrown so PollInPages can read the
                                // suggestion and retry the page.
                                return xdoc;
                            }
                        }
                        else
                        {
                            throw new Exception("Unknown API response with a message: " + message);
                        }
                    }
                    // Any other fault is logged with its faultcode and faultstring and then
                    // thrown.
                    XPathNavigator faultNav = xdoc.CreateNavigator().SelectSingleNode("Envelope/Body/Fault");
                    string faultCode = XPathUtil.GetString(faultNav, "faultcode");
                    string errorMessage = XPathUtil.GetString(faultNav, "faultstring");
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        Logger.Error("API call failed with fault code: {0} and error: {1}", faultCode, errorMessage);
                    }
                    throw new Exception("Exception in API response: " + errorMessage);
                }
                return xdoc;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                // Logged and rethrown with the original stack, so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Wraps requestBody in the envelope for method, posts it, and returns the parsed document.
        /// Because of ParseResponse, a row-limit fault comes back as a document with no rows rather
        /// than an exception.
        /// </summary>
        private XmlDocument InvokeApiMethod(AxlApiHelper.Method method, string requestBody)
        {
            try
            {
                string axlRequest = AxlApiHelper.GetRequest(method, requestBody);

                Logger.Debug("Invoking {0} method with the request: {1}", method.ToString(), axlRequest);

                string response = GetApiResponse(axlRequest);

                XmlDocument xdoc = ParseResponse(response);

                return xdoc;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Couldn't get or parse the response of the AXL API method call");
                throw;
            }
        }

        /// <summary>
        /// Splits a comma-separated setting, removes blanks and duplicates, then appends any
        /// missing default entries. Example: a setting of "a,b,a" with default "c" gives a, b, c.
        /// </summary>
        private List<string> GetConfigValue(string cfgKey, string defaultValue, bool isDefaultValueRequired = true)
        {
            var valueList = Helper.GetConfigValue(cfgKey, defaultValue)
                .Trim()
                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Distinct()
                .ToList();
            // With this flag set, defaults are always included, so configuration can add entries
            // but not remove them.
            if (isDefaultValueRequired)
            {
                var defaultValueList = defaultValue
                    .Trim()
                    .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .ToList();

                foreach (var value in defaultValueList)
                {
                    if (!valueList.Contains(value))
                    {
                        valueList.Add(value);
                    }
                }
            }
            return valueList;
        }
    }
}
