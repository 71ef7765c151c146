/*
 * Polls a remote management service for live call, device and capacity data and turns its XML
 * replies into ActiveCall and DmaEndpoint lists plus a summary dictionary. The constructor
 * normalizes the credentials into a DmaConnector, which holds the session id and the last raw
 * reply. GetSummaryData sets the call order. On first use it logs in, opens a config edit session
 * and fetches the CDR service config. On each call it then fetches active calls and the device
 * list, and parses them into fields that GetActiveCalls and GetEndpoints later read. The summary
 * is rebuilt only when fresh config XML was fetched; otherwise the cached one is returned.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Sellano.Common;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Sellano.vAnalytics.RealTime
{
    public class DmaAdapter : IDisposable
    {
        DmaConnector _dmaConnector;
        /// <summary>
        /// Replaced on each successful poll; null until the first one, and read by GetActiveCalls
        /// and GetEndpoints.
        /// </summary>
        List<ActiveCall> _activeCalls;
        List<DmaEndpoint> _endPoints;
        /// <summary>
        /// Also serves as the first-use flag: while null, GetSummaryData logs in and fetches config
        /// before polling. A blank config reply leaves it null, so the next call logs in again.
        /// </summary>
        IDictionary<string, object> _summaryData;
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public DmaAdapter(string url, string user, string pass)
        {
            var urlFinal = url != null ? url.TrimEnd('/') : "";
            // Usernames with no backslash or slash get a LOCAL\ domain prefix: "admin" becomes
            // LOCAL\admin and is encoded to LOCAL%5Cadmin, while "DOM\admin" is only encoded.
            // Encoding matters because Login pastes these values straight into a form body.
            var userFinal = user.Contains("\\") || user.Contains("/") ? WebUtility.UrlEncode(user) : WebUtility.UrlEncode(@"LOCAL\" + user);
            var passFinal = WebUtility.UrlEncode(pass);
            _dmaConnector = new DmaConnector(urlFinal, userFinal, passFinal);
        }

        /// <summary>
        /// Opens a session in a fixed order. Login stores the server id that every later message
        /// carries, then an empty batch is sent, then the config edit session is opened. Each false
        /// result becomes an exception wrapping the connector's LastException, so the caller sees
        /// which step failed first.
        /// </summary>
        void InitializeDmaConnection()
        {
            Logger.Debug("DMA Get Summary Data Logging In");

            if (!_dmaConnector.Login())
            {
                throw new Exception("Unable to login", _dmaConnector.LastException);
            }

            if (!_dmaConnector.SendBlankMessage())
            {
                throw new Exception("Unable to send blank message 1", _dmaConnector.LastException);
            }

            if (!_dmaConnector.BeginConfigEditSession())
            {
                throw new Exception("Unable to begin config edit session", _dmaConnector.LastException);
            }
        }

        /// <summary>
        /// Must run after InitializeDmaConnection. Only the CDR config reply is returned; the
        /// dashboard view reply is fetched but not kept.
        /// </summary>
        string GetCdrConfigAndSwitchDashboardView()
        {
            if (!_dmaConnector.GetCdrServiceConfig())
            {
                throw new Exception("Unable to get cdr service config", _dmaConnector.LastException);
            }

            // Captured at once because the next connector call overwrites LastResponse.
            var cdrServiceConfigXml = _dmaConnector.LastResponse;

            if (!_dmaConnector.SendBlankMessage())
            {
                throw new Exception("Unable to send blank message 2", _dmaConnector.LastException);
            }

            if (!_dmaConnector.GetRequestedDashboardView())
            {
                throw new Exception("Unable to get requested dashboard view", _dmaConnector.LastException);
            }

            return cdrServiceConfigXml;
        }

        /// <summary>
        /// Returns the summary dictionary and, as a side effect, refreshes the active call and
        /// endpoint lists. It throws on the first failed step, so a caller sees either a full
        /// refresh or an exception.
        /// </summary>
        public IDictionary<string, object> GetSummaryData()
        {
            string cdrServiceConfigXml = null;
            if (_summaryData == null)
            {
                this.InitializeDmaConnection();
                cdrServiceConfigXml = this.GetCdrConfigAndSwitchDashboardView();
            }

            // A failed poll is retried once, and only when the server reported a closed session.
            // The connector throws the raw reply text for replies starting with CLOSED, so the
            // message is matched exactly.
            if (!_dmaConnector.GetActiveCalls())
            {

                //if last time around it errored saying the session is closed (connection timeout) reget the config.
                if (_dmaConnector.LastException != null && _dmaConnector.LastException.Message == "CLOSED INVALID_SESSION")
                {
                    Logger.Debug("Attempting to login again. Last session possibly timed out");
                    this.InitializeDmaConnection();
                    cdrServiceConfigXml = this.GetCdrConfigAndSwitchDashboardView();
                    if (!_dmaConnector.GetActiveCalls())
                    {
                        //if this one fails to succeed on another error, then something else is wrong and try again next time around...
                        throw new Exception("Unable to get active calls", _dmaConnector.LastException);
                    }
                    else
                    {
                        // Cleared so that the summary returned below is rebuilt from the config
                        // fetched in this new session.
                        _summaryData = null;
                    }
                }
                else
                {
                    throw new Exception("Unable to get active calls", _dmaConnector.LastException);
                }
            }

            // Saved before GetDeviceSummaryList replaces LastResponse.
            var activeCallsXml = _dmaConnector.LastResponse;

            
            if (!_dmaConnector.GetDeviceSummaryList())
            {
                throw new Exception("Unable to get device summary list", _dmaConnector.LastException);
            }

            var deviceSummaryListXml = _dmaConnector.LastResponse;
            // Both lists are replaced only after both requests have succeeded; any earlier failure
            // throws and leaves the previous lists in place.
            _activeCalls = ParseActiveCalls(activeCallsXml);
            _endPoints = ParseDeviceList(deviceSummaryListXml);
            // cdrServiceConfigXml is set only when a session was opened or reopened in this call,
            // so later polls return the previous summary unchanged.
            if (!string.IsNullOrWhiteSpace(cdrServiceConfigXml))
            {
                _summaryData = ProcessSummaryData(cdrServiceConfigXml);
            }


            return _summaryData;
        }

        /// <summary>
        /// Reads the first element's Atom. With no elements it returns "" in string mode and a
        /// boxed int 0 in int or long mode; the XElement overload returns null instead for a
        /// missing string.
        /// </summary>
        object GetAtomValue(IEnumerable<XElement> rootElements, bool intType = false, bool longType = false)
        {
            // Materializes the sequence once so that Any and ElementAt don't enumerate it twice.
            var rootElementsFinal = rootElements as IList<XElement> ?? rootElements.ToList();
            if (rootElements != null && rootElementsFinal.Any())
            {
                return GetAtomValue(rootElementsFinal.ElementAt(0), intType, longType);
            }

            return !longType && !intType ? "" : (object)0;
        }

        /// <summary>
        /// Returns the text of the first child Atom, converted by flag; intType wins if both flags
        /// are set. TryParse leaves 0 on bad input, so
        /// &lt;Field&gt;&lt;Atom&gt;42&lt;/Atom&gt;&lt;/Field&gt; gives 42 and "abc" gives 0. In
        /// string mode a null element or a missing Atom gives null.
        /// </summary>
        object GetAtomValue(XElement rootElement, bool intType = false, bool longType = false)
        {

            string value = null;
            if (rootElement != null && rootElement.Elements("Atom").Any())
            {
                value = rootElement.Elements("Atom").ElementAt(0).Value;
            }

            if (!longType && !intType)
            {
                return value;
            }

            if (intType)
            {
                int val;
                int.TryParse(value, out val);
                return val;
            }

            long longVal;
            long.TryParse(value, out longVal);
            return longVal;
        }

        /// <summary>
        /// Builds the summary from the CDR config XML. If numLicensedCalls is absent, an empty
        /// dictionary is returned and the other counts are skipped.
        /// </summary>
        IDictionary<string, object> ProcessSummaryData(string cdrServiceConfigXml)
        {
            var summaryData = new Dictionary<string, object>();

            if (string.IsNullOrWhiteSpace(cdrServiceConfigXml))
            {
                return summaryData;
            }

            var doc = XElement.Parse(cdrServiceConfigXml);
            var elementsCallLimit = doc.XPathSelectElements("//Field[@name='dashboardDetail']//Field[@name='nodeLicenseKeyDetail']//Field[@name='numLicensedCalls']").ToList();
            if (!elementsCallLimit.Any())
            {
                return summaryData;
            }

            summaryData["CallLimit"] = GetAtomValue(elementsCallLimit, true);

            var elementsActiveH323Calls = doc.XPathSelectElements("//Field[@name='dashboardDetail']//Field[@name='nodeDetail']//Field[@name='callServerActiveCallStatistics']//Field[@name='activeH323Calls']").ToList();
            summaryData["CallNow"] = GetAtomValue(elementsActiveH323Calls, true);

            var elementsActiveSIPCalls = doc.XPathSelectElements("//Field[@name='dashboardDetail']//Field[@name='nodeDetail']//Field[@name='callServerActiveCallStatistics']//Field[@name='activeSIPCalls']").ToList();
            // CallNow is the sum of the H.323 and SIP counts, e.g. 3 and 5 give 8; a missing field
            // counts as 0. The casts hold because int mode always returns a boxed int.
            summaryData["CallNow"] = (int)summaryData["CallNow"] + (int)GetAtomValue(elementsActiveSIPCalls, true);

            var elementsActiveRegistrations = doc.XPathSelectElements("//Field[@name='dashboardDetail']//Field[@name='nodeDetail']//Field[@name='callServerRegistrationStatistics']//Field[@name='activeRegistrations']").ToList();
            summaryData["RegNow"] = GetAtomValue(elementsActiveRegistrations, true);

            var elementsExpiredRegistrations = doc.XPathSelectElements("//Field[@name='dashboardDetail']//Field[@name='nodeDetail']//Field[@name='callServerRegistrationStatistics']//Field[@name='expiredRegistrations']").ToList();
            // RegNow likewise sums active and expired registrations.
            summaryData["RegNow"] = (int)summaryData["RegNow"] + (int)GetAtomValue(elementsExpiredRegistrations, true);

            // Fixed value, not read from the XML.
            summaryData["RegLimit"] = 15000;

            return summaryData;
        }



        /// <summary>
        /// The list from the last successful poll, or null before any poll.
        /// </summary>
        public List<ActiveCall> GetActiveCalls()
        {
            return _activeCalls;
        }

        /// <summary>
        /// Keeps endpoints whose Alias, AliasIp or AliasRegistrar matches a filter entry. Both
        /// sides are upper-cased after RemovePrefix(":"), so matching ignores case. A null filter
        /// returns the full list unfiltered, and no poll yet returns null. An empty filter returns
        /// an empty list.
        /// </summary>
        public List<DmaEndpoint> GetEndpoints(IEnumerable<string> relevantFilter)
        {
            if(_endPoints == null || relevantFilter == null)
            {
                return _endPoints;
            }

            var relevantSourcesList = relevantFilter as string[] ?? relevantFilter.ToArray();
            var compAliases = relevantSourcesList.Select(x => x.RemovePrefix(":").ToUpper()).ToList();
            var endpointsSubList = _endPoints.Where(x => compAliases.Contains(x.Alias.RemovePrefix(":").ToUpper()) || compAliases.Contains(x.AliasIp.RemovePrefix(":").ToUpper()) || compAliases.Contains(x.AliasRegistrar.RemovePrefix(":").ToUpper())).ToList();
            if(_activeCalls != null && _activeCalls.Any())
            {
                //handle removing protocol
                var allInvolvedEndpoints = _activeCalls.Select(x => x.SourceAlias.RemovePrefix(":").ToUpper()).Union(_activeCalls.Select(x => x.DestinationAlias.RemovePrefix(":").ToUpper())).ToList();

                // Only the filtered endpoints are passed, so endpoints outside the filter are
                // never marked.
                DmaEndpoint.MarkEnpointsInCall(endpointsSubList, allInvolvedEndpoints);
            }


            return endpointsSubList;
        }

        /// <summary>
        /// Treats the value as milliseconds since the Unix epoch in UTC and converts it to local
        /// time. The DateTime is converted implicitly to a DateTimeOffset carrying the local
        /// offset; e.g. 90000 is the epoch plus 90 seconds.
        /// </summary>
        private DateTimeOffset GetDateTimeOffset(long milliseconds)
        {
            DateTime utcDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime localDateTime = utcDateTime.AddMilliseconds(milliseconds).ToLocalTime();

            return localDateTime;
        }

        /// <summary>
        /// Turns each ActiveCall record into an ActiveCall. Blank XML yields an empty list;
        /// malformed XML throws from XElement.Parse.
        /// </summary>
        private List<ActiveCall> ParseActiveCalls(string activeCallsXml)
        {
            var viewModel = new List<ActiveCall>();
            if (string.IsNullOrWhiteSpace(activeCallsXml))
            {
                return viewModel;
            }

            var doc = XElement.Parse(activeCallsXml);
            var elements = doc.XPathSelectElements("//Record[@recordType='ActiveCall']").ToList();
            if (elements.Any())
            {
                foreach (var e in elements)
                {
                    var call = new ActiveCall();

                    //id
                    var elementId = e.XPathSelectElement(".//Field[@name='callId']");
                    call.Id = (string) GetAtomValue(elementId);

                    //source
                    var elementIp = e.XPathSelectElement(".//Field[@name='sourceDeviceInfo']/Record/Field[@name='iPAddress']");
                    var ip = (string) GetAtomValue(elementIp);

                    var elementsSourceAddress = e.XPathSelectElements(".//Field[@name='srcAddresses']//Item").ToList();
                    // The alias is the first srcAddresses item; when that is null or empty, the
                    // source device IP is used instead.
                    call.SourceAlias = (string)GetAtomValue(elementsSourceAddress);
                    if (string.IsNullOrEmpty(call.SourceAlias))
                    {
                        call.SourceAlias = ip;
                    }
                    // Two passes strip one leading "h323:" and then one leading "sip:". So
                    // "sip:a@b" becomes "a@b", and "h323:sip:a@b" also becomes "a@b".
                    call.SourceAlias = TreatAddress(TreatAddress(call.SourceAlias, "h323:"), "sip:");

                    //destination
                    var elementIpDest = e.XPathSelectElement(".//Field[@name='destinationDeviceInfo']/Record/Field[@name='iPAddress']");
                    var ipDest = (string)GetAtomValue(elementIpDest);

                    var elementsDestAddress = e.XPathSelectElements(".//Field[@name='destAddresses']//Item").ToList();
                    call.DestinationAlias = (string)GetAtomValue(elementsDestAddress);
                    if (string.IsNullOrEmpty(call.DestinationAlias))
                    {
                        call.DestinationAlias = ipDest;
                    }
                    call.DestinationAlias = TreatAddress(TreatAddress(call.DestinationAlias, "h323:"), "sip:");

                    //bitrate
                    var elementsBitRate = e.XPathSelectElements(".//Field[@name='requestedBitRate']").ToList();
                    // The raw value is multiplied by 1000, so 768 becomes 768000; a missing field
                    // gives 0.
                    call.Bitrate = 1000*(int?)GetAtomValue(elementsBitRate, true);

                    var elementProtocol = e.XPathSelectElement(".//Enum[@className='com.polycom.shared.dto.h350.SignalingProtocol']");
                    call.Protocol = elementProtocol != null ? elementProtocol.Attribute("value").Value : null;

                    //start time
                    var elementStartTime = e.XPathSelectElement(".//Field[@name='startTime']");
                    // Long mode is used here. A missing, zero or unparsable start time leaves
                    // StartTime at its default.
                    var startTime = (long)GetAtomValue(elementStartTime, false, true);
                    if (startTime > 0)
                    {
                        call.StartTime = GetDateTimeOffset(startTime);
                    }

                    viewModel.Add(call);
                }
            }

            return viewModel;
        }

        // h323:user@host.example -> user@host.example
        public static string TreatAddress(string address, string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
                return address;
            if (address == null)
                return null;
            if (!address.StartsWith(prefix))
                return address;
            else
                return address.Substring(prefix.Length);
        }

        /// <summary>
        /// Turns each DeviceSummary record into a DmaEndpoint using the first matching value for
        /// each field. Id is null when missing, while Alias, IpAddress and Registrar fall back to
        /// an empty string because they go through the list overload.
        /// </summary>
        private List<DmaEndpoint> ParseDeviceList(string deviceListXml)
        {
            var viewModel = new List<DmaEndpoint>();
            if (string.IsNullOrWhiteSpace(deviceListXml))
            {
                return viewModel;
            }

            var doc = XElement.Parse(deviceListXml);
            var elements = doc.XPathSelectElements("//Record[@recordType='DeviceSummary']").ToList();
            if (elements.Any())
            {
                foreach (var e in elements)
                {
                    var de = new DmaEndpoint();

                    //id
                    var elementId = e.XPathSelectElement(".//Field[@name='commUniqueId']");
                    de.Id = (string)GetAtomValue(elementId);

                    //alias
                    var elementsAlias = e.XPathSelectElements(".//Record[@recordType='SignalingAlias']//Field[@name='value']").ToList();
                    de.Alias = (string)GetAtomValue(elementsAlias);

                    //ip
                    var elementsIp = e.XPathSelectElements(".//Field[@name='ipAddress']/List/Item").ToList();
                    de.IpAddress = (string)GetAtomValue(elementsIp);

                    //registrar
                    var elementsRegistrar = e.XPathSelectElements(".//Field[@name='registrarAddress']").ToList();
                    de.Registrar = (string)GetAtomValue(elementsRegistrar);

                    //active calls
                    var elementCalls = e.XPathSelectElement(".//Field[@name='activeCallCount']");
                    // Int mode always yields a boxed int, so a missing count becomes 0.
                    de.ActiveCallCount = ((int?)GetAtomValue(elementCalls, true)).GetValueOrDefault();

                    //registered
                    var elementRegistered = e.XPathSelectElement(".//Enum[@className='com.polycom.shared.dto.h350.RegistrationStateType']");
                    de.RegistrationState = elementRegistered != null ? elementRegistered.Attribute("value").Value : null;

                    viewModel.Add(de);
                }
            }

            return viewModel;
        }

        /// <summary>
        /// Logs out only if Login set a server id, sending both CloseConnection variants. Their
        /// failures are logged by the connector rather than thrown. The connector's Dispose then
        /// nulls ServerId, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_dmaConnector != null && !string.IsNullOrWhiteSpace(_dmaConnector.ServerId))
            {
                _dmaConnector.Logout1();
                _dmaConnector.Logout2();
                _dmaConnector.Dispose();
            }
        }
    }
}
