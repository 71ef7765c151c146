using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using NLog;
using System.Xml.XPath;
using Sellano.Common;

namespace Sellano.CodianRemoteManagement
{
    /// <summary>
    /// Client for one device's XML-RPC endpoint. Every request carries the stored user name and
    /// password. Methods return raw response XML, return a fault code (0 success, the device's
    /// code, or -1 for a local failure), or parse results into Conference and Participant objects.
    /// </summary>
    public class CodianRemote
    {
        private const string ParamAuthenticationUser = "authenticationUser";
        private const string ParamAuthenticationPassword = "authenticationPassword";
        private const string ParamConferenceName = "conferenceName";
        private const string ParamNewConferenceName = "newConferenceName";
        private const string ParamAutoAttendantUniqueId = "autoAttendantUniqueId";
        private const string ParamNumericId = "numericId";
        private const string ParamPrivate = "private";
        private const string ParamParticipantName = "participantName";
        private const string ParamParticipantProtocol = "participantProtocol";
        /// <summary>
        /// Sent as participantProtocol whenever a caller passes null.
        /// </summary>
        private const string DefaultValueParticipantProtocol = "h323";
        private const string ParamParticipantType = "participantType";

        //
        // static instance member(s)
        //
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        //
        // Instance members
        //
        private readonly string _url;
        private readonly string _username;
        private readonly string _password;

        private readonly HttpInterface _httpInterface;

        /// <summary>
        /// Starts empty and is set on fault and failure paths. Successful calls do not reset it, so
        /// it can still describe an earlier call.
        /// </summary>
        public string LastFaultString { get; private set; }

        /// <summary>
        /// Chooses how conference enumeration sends enumerateID: as an int element when true, as a
        /// string element when false. It also chooses how ParseResponseForEnumId reads the id back.
        /// Defaults to false. Participant enumeration ignores it.
        /// </summary>
        public bool IsCtps { get; set; }

        public CodianRemote(string url, string username, string password)
        {
            // The device serves XML-RPC at /RPC2 under the base URL. Trim('/') strips slashes at
            // both ends, so a base of "x/" or "x" both become "x/RPC2". A null url throws here.
            _url = string.Format("{0}/RPC2", url.Trim('/'));
            _username = username;
            _password = password;
            LastFaultString = "";
            IsCtps = false;

            _httpInterface = new HttpInterface();
        }

        /// <summary>
        /// Parses the compact XML-RPC form. Year, month and day sit at offsets 0, 4 and 6 with no
        /// separators between them. Hour, minute and second sit at offsets 9, 12 and 15, each after
        /// one separator character. A null or empty input yields DateTime.MinValue instead of
        /// throwing. Input shorter than eight characters, or a non-numeric date part, throws.
        /// </summary>
        public static DateTime ConvertIso8601ToDateTime(string iso8601)
        {
            if (string.IsNullOrEmpty(iso8601))
            {
                // Return minimum date
                return new DateTime();
            }

            var year = Convert.ToInt32(iso8601.Substring(0, 4));
            var month = Convert.ToInt32(iso8601.Substring(4, 2));
            var day = Convert.ToInt32(iso8601.Substring(6, 2));
            int hour;
            // Each time part is read separately. A value holding only the date, or cut short after
            // the hour or the minute, still parses, with the missing parts set to zero. Any
            // exception counts as missing, including a FormatException from a non-digit at these
            // offsets.
            try
            {
                hour = Convert.ToInt32(iso8601.Substring(9, 2));
            }
            catch (Exception)
            {
                // Codian API does not include time in their ISO8601 ☺
                hour = 0;
            }
            int minute;
            try
            {
                minute = Convert.ToInt32(iso8601.Substring(12, 2));
            }
            catch (Exception)
            {
                // Codian API does not include time in their ISO8601 ☺
                minute = 0;
            }
            int second;
            try
            {
                second = Convert.ToInt32(iso8601.Substring(15, 2));
            }
            catch (Exception)
            {
                // Codian API does not include time in their ISO8601 ☺
                second = 0;
            }

            // The DateTime constructor throws ArgumentOutOfRangeException for an impossible value
            // such as month 13 or hour 24, and nothing here catches it. The result has
            // DateTimeKind.Unspecified.
            return new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Creates a base request format for an API command, adding the authentication parameters.
        /// </summary>
        /// <param name="methodName">the API command</param>
        /// <returns>request formatted with username, password, and command names</returns>
        private CodianApiRequest CreateBaseRequest(string methodName)
        {
            // Every request begins with these two authentication members, ahead of any command
            // parameters.
            var request = new CodianApiRequest(methodName);
            request.AddParam(ParamAuthenticationUser, _username);
            request.AddParam(ParamAuthenticationPassword, _password);
            return request;
        }

        /// <summary>
        /// Sends a command with the given method name and only the authentication parameters.
        /// 
        /// commandName	Required: See list below in the \"Method name\" list.
        /// authenticationUser	Required: User name used for security authentication.
        /// authenticationPassword	Optional: Required if the servers administration interface password is required.
        /// </summary>
        /// <param name="commandName">the API command name</param>
        /// <returns>the fault code of the response (0 if none), or -1 on failure</returns>
        private int SendCommand(string commandName)
        {
            return SendCommand(CreateBaseRequest(commandName));
        }

        /// <summary>
        /// Sends the given request and checks the response for a fault.
        /// 
        /// commandName	Required: See list below in the \"Method name\" list.
        /// authenticationUser	Required: User name used for security authentication.
        /// authenticationPassword	Optional: Required if the servers administration interface password is required.
        /// </summary>
        /// <param name="req">command as an instance of the CodianApiRequest class</param>
        /// <returns>the fault code of the response (0 if none), or -1 on failure</returns>
        private int SendCommand(CodianApiRequest req)
        {
            try
            {
                string response = GetResponse(req);
                return ParseResponseForFault(req, response);
            }
            catch (WebException ex)
            {
                Logger.Error(ex, "Unable to connect to system");
                throw;
            }
            catch (Exception e)
            {
                LastFaultString = string.Format("API call \"{0}\" failed", req == null ? "null request" : req.MethodName);
                Logger.Error(e, LastFaultString);
                return -1;
            }
        }

        /// <summary>
        /// Sends a command with the given method name and throws if the response holds a fault.
        /// </summary>
        /// <returns>XML response from the Codian API</returns>
        private string GetResponse(string commandName)
        {
            string response = GetResponse(CreateBaseRequest(commandName));

            CheckResponse(response);
            
            return response;
        }

        /// <summary>
        /// Parses a Codian device response looking for a fault.
        /// </summary>
        /// <param name="responseXml">XML-like stream of content from a Codian API request</param>
        /// <exception cref="Exception"></exception>
        private static void CheckResponse(string responseXml)
        {
            // Checked before parsing, so an empty body gives a clear message rather than an XML
            // parser error.
            if (String.IsNullOrEmpty(responseXml))
            {
                throw new Exception("Null or empty XML response");
            }

            XPathNavigator nav = XPathUtil.Load(responseXml);
            CheckResponse(nav);
        }

        /// <summary>
        /// Extracts "faultString" if it exists and throws it as an exception.
        /// </summary>
        /// <param name="responseNav">Codian API response into an XPathNavigator.</param>
        /// <exception cref="Exception"/>
        public static void CheckResponse(XPathNavigator responseNav)
        {
            // Only a non-empty faultString raises. A fault struct without one, or with an empty
            // one, passes silently. The leading // matches a fault element at any depth.
            string faultStr = XPathUtil.GetString(responseNav, "//fault/value/struct/member/name[text() = 'faultString']/../value/string");

            if (!string.IsNullOrEmpty(faultStr))
            {
                throw new Exception(faultStr);
            }
        }

        /// <summary>
        /// all command calls are submitted to a Codian host via this method.
        /// </summary>
        /// <param name="request">CodianApiRequest written by callers of method</param>
        /// <returns>XML response from Codian system.</returns>
        private string GetResponse(CodianApiRequest request)
        {
            // Returns the raw body with no fault check. Public methods that call this overload
            // directly, such as ParticipantDiagnostics, hand a fault response back to their caller
            // as an ordinary string. The enumeration methods check for faults themselves.
            string commandXml = request.SerializeToXml();
            Logger.Trace("Submitting Codian API request: {0}", request.MethodName);
            var results = _httpInterface.Post(_url, commandXml);
            // Only the method name of the request is logged here, so the authentication members do
            // not appear in this trace, but the full response text does.
            Logger.Trace("Received Codian API response: {0}", results);
            return results;
        }

        /// <summary>
        /// Used for most responses from Codian
        /// </summary>
        /// <param name="responseNav"></param>
        /// <param name="path">"/" separated path of the data value</param>
        /// <param name="t">desired type of the data value at the end of the path</param>
        /// <returns>member value from the response XML as the requested data type</returns>
        public static object GetApiResponseValue(XPathNavigator responseNav, string path, Type t)
        {
            return GetApiResponseValue(responseNav, path, t, true);
        }

        /// <summary>
        /// Certain Codian APIs (CTS4.3+) permit the device to return a conference
        /// member as part of the response.  For example, "conference.enumerate"
        /// </summary>
        /// <param name="confNav"></param>
        /// <param name="path">"/" separated path of the data value</param>
        /// <param name="t">desired type of the data value at the end of the path</param>
        /// <returns>member value from the response XML as the requested data type</returns>
        public static Object GetApiConferenceValue(XPathNavigator confNav, string path, Type t)
        {
            return GetApiResponseValue(confNav, path, t, false);
        }

        /// <summary>
        /// Certain Codian APIs (CTS4.3+) permit the device to return a participant
        /// member as part of the response.  For example, "participant.enumerate"
        /// </summary>
        /// <param name="partNav"></param>
        /// <param name="path">"/" separated path of the data value</param>
        /// <param name="t">desired type of the data value at the end of the path</param>
        /// <returns>member value from the response XML as the requested data type</returns>
        public static Object GetApiParticipantValue(XPathNavigator partNav, string path, Type t)
        {
            return GetApiResponseValue(partNav, path, t, false);
        }

        /// <summary>
        /// Builds an XPath from a slash-separated member path. Each segment names a struct member,
        /// and the literal segment "array" steps into an array's value elements, so a member
        /// actually named "array" cannot be addressed this way. The last segment also selects the
        /// XML-RPC type element. Example with isRoot false: path "participant/callState" and
        /// typeof(string) give
        /// "./struct/member/name[text()='participant']/../value/struct/member/name[text()='callState']/../value/string".
        /// Member names are placed between single quotes, so a name containing an apostrophe makes
        /// the XPath invalid.
        /// </summary>
        private static Object GetApiResponseValue(XPathNavigator nav, string path, Type t, bool isRoot)
        {
            // Remove empty entries, probably due to paths beginning or ending with a "/"
            var subpaths = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // An empty path, or one made only of slashes, leaves no segments.
            if (subpaths.Length <= 0)
            {
                // Nothing to parse
                return null;
            }

            string valueType;
            if (t == typeof(int))
            {
                valueType = "int";
            }
            else if (t == typeof(string))
            {
                valueType = "string";
            }
            else if (t == typeof(bool))
            {
                valueType = "boolean";
            }
            else if (t == typeof(DateTime))
            {
                // Indicate a conversion necessary after the value is extracted
                valueType = "dateTime.iso8601";
            }
            else
            {
                valueType = t.ToString();
            }

            var xpath = isRoot ? string.Format("/methodResponse/params/param/value/") : ".";

            for (int i = 0; i < subpaths.Length; i++)
            {
                if ("array".Equals(subpaths[i]))
                {
                    // The next node is a value of an element of the array
                    xpath += string.Format("/array/data/value");
                }
                else if (i < subpaths.Length - 1)
                {
                    // Extract the member from the current struct indicated by the name argument
                    xpath += string.Format("/struct/member/name[text()='{0}']/../value", subpaths[i]);
                }
                else
                {
                    // Last path component, set the data type
                    xpath += string.Format("/struct/member/name[text()='{0}']/../value/{1}", subpaths[i], valueType);
                }
            }

            var nodeValue = XPathUtil.GetString(nav, xpath);
            // A missing member or empty text returns null, even when int or bool was requested, so
            // callers must check for null before unboxing.
            if (string.IsNullOrEmpty(nodeValue))
            {
                return null;
            }
            if (t == typeof(bool))
            {
                // XML-RPC booleans arrive as the text 0 or 1. Convert.ToBoolean on the text "1"
                // would throw, so the text goes through an int first, and any non-zero number
                // reads as true.
                return Convert.ToBoolean(Convert.ToInt32(nodeValue));
            }
            if (t == typeof(DateTime))
            {
                // DateTime requests come back as a string in the sortable "s" pattern,
                // yyyy-MM-ddTHH:mm:ss, not as a boxed DateTime, so callers must cast the result to
                // string.
                return CodianRemote.ConvertIso8601ToDateTime(nodeValue).ToString("s");
            }

            // Convert.ChangeType uses the current culture. int text must be plain digits, or a
            // FormatException follows.
            return Convert.ChangeType(nodeValue, t);
        }

        /// <summary>
        /// Returns 0 when the response has no fault struct. LastFaultString is overwritten only
        /// when a faultString member is present, so after a clean response it still holds the
        /// previous message. A faultCode member without an int value makes Convert.ToInt32 throw
        /// FormatException, which SendCommand turns into -1.
        /// </summary>
        private int ParseResponseForFault(CodianApiRequest req, string responseXml)
        {
            if (String.IsNullOrEmpty(responseXml))
            {
                LastFaultString = "Null or empty XML response";
                return -1;
            }

            int faultCode = 0;
            bool isSetCode = false;
            bool isSetMessage = false;

            using (var reader = new StringReader(responseXml))
            {
                var xml = new XPathDocument(reader);
                var xnav = xml.CreateNavigator();

                XPathNodeIterator it = xnav.Select("/methodResponse/fault/value/struct/member");

                foreach (XPathNavigator nav in it)
                {
                    string name = ValueAtSingleNode(nav, "name");

                    if (name.Equals("faultCode"))
                    {
                        faultCode = Convert.ToInt32(ValueAtSingleNode(nav, "value/int"));
                        isSetCode = true;
                    }
                    else if (name.Equals("faultString"))
                    {
                        LastFaultString = ValueAtSingleNode(nav, "value/string");
                        isSetMessage = true;
                    }
                }
            }

            // The warning is logged only when both members were found. A fault with only one of
            // them still returns its code, or 0 if the code was the missing one.
            if (isSetCode && isSetMessage)
            {
                Logger.Warn(string.Format("Request \"{0}\" returned fault with code {1}: \"{2}\"", req.MethodName, faultCode, LastFaultString));
            }

            return faultCode;
        }

        /// <summary>
        /// Reports the event window from a response's firstIndex and numEvents. Example: firstIndex
        /// 100 and numEvents 20 give oldestIndex 100 and latestIndex 120, which is one past the
        /// last event if indices are consecutive. A missing member counts as 0. An empty response
        /// returns false with both outputs set to -1. Fault content is not inspected.
        /// </summary>
        public bool ParseResponseForNextIndex(string responseXml, out int oldestIndex, out int latestIndex)
        {
            if (string.IsNullOrEmpty(responseXml))
            {
                oldestIndex = -1;
                latestIndex = -1;
                return false;
            }

            oldestIndex = 0;
            int numEvents = 0;

            using (var reader = new StringReader(responseXml))
            {
                var xml = new XPathDocument(reader);
                var xnav = xml.CreateNavigator();

                XPathNodeIterator it = xnav.Select("/methodResponse/params/param/value/struct/member");

                foreach (XPathNavigator nav in it)
                {
                    string name = ValueAtSingleNode(nav, "name");

                    if (name.Equals("firstIndex"))
                    {
                        oldestIndex = Convert.ToInt32(ValueAtSingleNode(nav, "value/int"));
                    }
                    else if (name.Equals("numEvents"))
                    {
                        numEvents = Convert.ToInt32(ValueAtSingleNode(nav, "value/int"));
                    }
                }
            }

            latestIndex = oldestIndex + numEvents;

            return true;
        }

        /// <summary>
        /// Returns an empty string, never null, for a missing child, so callers can call Equals on
        /// the result directly. Convert.ToInt32 on that empty string throws.
        /// </summary>
        private string ValueAtSingleNode(XPathNavigator nav, string xpath)
        {
            var navChild = nav.SelectSingleNode(xpath);
            if (navChild != null)
            {
                return navChild.Value;
            }

            return String.Empty;
        }

        /// <summary>
        /// Updates currentTime from device.query only on success. On connection failure, a fault,
        /// or a response without currentTime, the argument is left untouched and nothing is thrown.
        /// A malformed XML body or a bad date string is not caught here.
        /// </summary>
        public void DeviceQueryInfo(ref DateTime currentTime)
        {
            var response = string.Empty;
            try
            {
                response = DeviceQuery();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not query device at URL {0}", _url);
                return;
            }

            // GetResponse already throws on a faultString. This check also skips fault bodies that
            // carry only a code, and any body that merely contains the text faultCode.
            if (string.IsNullOrEmpty(response) || response.Contains("faultCode"))
            {
                return;
            }

            using (var reader = new StringReader(response))
            {
                var xml = new XPathDocument(reader);
                var xnav = xml.CreateNavigator();

                // The path is relative and works because a freshly created navigator starts at the
                // document root.
                XPathNodeIterator it = xnav.Select("methodResponse/params/param/value/struct/member");

                foreach (XPathNavigator nav in it)
                {
                    var name = ValueAtSingleNode(nav, "name");

                    if (name.Equals("currentTime"))
                    {
                        currentTime = ConvertIso8601ToDateTime(ValueAtSingleNode(nav, "value/dateTime.iso8601"));
                        // The first currentTime member wins.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True only for a fault-free device.query. A device fault or local error gives false, but
        /// an unreachable host throws WebException out of SendCommand.
        /// </summary>
        public bool VerifyConnection()
        {
            return SendCommand("device.query") == 0;
        }

        public string CdrLogQuery()
        {
            return GetResponse("cdrlog.query");
        }

        public string DeviceQuery()
        {
            return GetResponse("device.query");
        }

        public string DeviceHealthQuery()
        {
            return GetResponse("device.health.query");
        }

        public string DeviceTimeQuery()
        {
            return GetResponse("device.time.query");
        }

        public string FlexResourceQuery()
        {
            return GetResponse("flex.resource.query");
        }

        public string FlexResourceStatus()
        {
            return GetResponse("flex.resource.status");
        }

        public string GatekeeperQuery()
        {
            return GetResponse("gatekeeper.query");
        }

        public string SystemInfo()
        {
            return GetResponse("system.info");
        }

        public string ParticipantDiagnostics(string conferenceName, string participantName, string participantProtocol, string participantType)
        {
            var request = CreateBaseRequest("participant.diagnostics");
            request.AddParam(ParamConferenceName, conferenceName);
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol);
            request.AddParam(ParamParticipantType, participantType);
            return GetResponse(request);
        }

        public string ParticipantStatistics(string conferenceName, string participantName, string participantProtocol, string participantType)
        {
            var request = CreateBaseRequest("participant.statistics");
            request.AddParam(ParamConferenceName, conferenceName);
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol);
            request.AddParam(ParamParticipantType, participantType);
            // Asks for all six statistics groups: audio, video and content, each for both media
            // and control. They are sent as boolean members of a struct named filter.
            var filter = new XmlRpcMember("filter", XmlRpcMember.RpcType.StructType)
            {
                Array = new List<XmlRpcMember>
                {
                    new XmlRpcMember("audioMedia", true),
                    new XmlRpcMember("videoMedia", true),
                    new XmlRpcMember("contentMedia", true),
                    new XmlRpcMember("audioControl", true),
                    new XmlRpcMember("videoControl", true),
                    new XmlRpcMember("contentControl", true)
                }
            };
            request.AddParam(filter);
            return GetResponse(request);
        }

        public string FlexCallStatus(string callId)
        {
            var request = CreateBaseRequest("flex.call.status");
            request.AddParam("callID", callId);
            return GetResponse(request);
        }

        public string FlexConferenceQuery(string confId)
        {
            var request = CreateBaseRequest("flex.conference.query");
            request.AddParam("conferenceID", confId);
            return GetResponse(request);
        }

        public string FlexConferenceStatus(string confId)
        {
            var request = CreateBaseRequest("flex.conference.status");
            request.AddParam("conferenceID", confId);
            return GetResponse(request);
        }

        public string ParticipantDiagnostics(string participantGuid, string receiverUri)
        {
            var request = CreateBaseRequest("participant.diagnostics");
            request.AddParam("participantGUID", participantGuid);
            request.AddParam("receiverURI", receiverUri);
            return GetResponse(request);
        }

        public string FlexParticipantDiagnostics(string participantId, string receiverUri)
        {
            var request = CreateBaseRequest("flex.participant.requestDiagnostics");
            request.AddParam("participantID", participantId);
            request.AddParam("receiverURI", receiverUri);
            return GetResponse(request);
        }
      
        public IEnumerable<string> FlexConferenceEnumerateRaw()
        {
            return FlexEnumerateRaw("flex.conference.enumerate");
        }

        public IEnumerable<string> FlexParticipantEnumerateRaw()
        {
            return FlexEnumerateRaw("flex.participant.enumerate");
        }

        /// <summary>
        /// Pages through a flex enumeration. The first request carries no cookie, and each later
        /// one carries the cookie from the previous response. Paging stops when moreAvailable is
        /// absent or false. Returns one raw XML string per page. Any failure is logged and
        /// rethrown, so the pages gathered so far are lost to the caller.
        /// </summary>
        private IEnumerable<string> FlexEnumerateRaw(string methodName)
        {
            var responses = new List<string>();

            string cookie = null;
            bool bMoreAvailable;

            do
            {
                var request = CreateBaseRequest(methodName);

                if (cookie != null)
                {
                    request.AddParam("cookie", cookie);
                }

                try
                {
                    var response = GetResponse(request);
                    responses.Add(response);

                    var nav = XPathUtil.Load(response);
                    // A response without a cookie sets it back to null, so a following request
                    // would carry no cookie.
                    cookie = (string)GetApiResponseValue(nav, "cookie", typeof(string));
                    var moreAvailable = GetApiResponseValue(nav, "moreAvailable", typeof(bool));
                    bMoreAvailable = (moreAvailable != null) && Convert.ToBoolean(moreAvailable);
                }
                catch (WebException ex)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", methodName);
                    Logger.Warn(ex, LastFaultString);
                    throw;
                }
                catch (Exception e)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", methodName);
                    Logger.Error(e, LastFaultString);

                    throw;
                }
            } while (bMoreAvailable);


            return responses;
        }

        /// <summary>
        /// Returns one "conference.status" XML response for each of the conference's participants.
        /// </summary>
        /// <param name="conferenceGuid"></param>
        /// <returns></returns>
        public IEnumerable<string> ConferenceStatusRaw(string conferenceGuid)
        {
            var responses = new List<string>();

            string enumerateId = null;

            do
            {
                var request = CreateBaseRequest("conference.status");
                request.AddParam("conferenceGUID", conferenceGuid);

                if (!string.IsNullOrEmpty(enumerateId))
                {
                    request.AddParam("enumerateID", enumerateId);
                }

                try
                {
                    var response = GetResponse(request);
                    responses.Add(response);

                    var nav = XPathUtil.Load(response);
                    enumerateId = (string)GetApiResponseValue(nav, "enumerateID", typeof(string));
                }
                catch (WebException ex)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "conference.status");
                    Logger.Warn(ex, LastFaultString);
                    throw;
                }
                catch (Exception e)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "conference.status");
                    Logger.Error(e, LastFaultString);

                    throw;
                }
            } while (!string.IsNullOrEmpty(enumerateId));


            return responses;
        }

        /// <summary>
        /// Create a conference on a TelePresence Server.
        /// 
        /// conferenceName   Required: Name of the conference.
        /// private          Required: Indicates whether the conference is private or open (1=private, 0=open).
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="isPrivate"></param>
        /// <returns></returns>
        public int ConferenceCreate(string conferenceName, bool isPrivate)
        {
            // -1 leaves maximumVideoPorts out, and false leaves the custom layout members out, so
            // the 1 passed as the layout is never sent.
            return ConferenceCreate(conferenceName, isPrivate, -1, false, false, 1, null);
        }

        /// <summary>
        /// Create a conference on a TelePresence Server.
        /// 
        /// conferenceName   Required: Name of the conference.
        /// private          Required: Indicates whether the conference is private or open (1=private, 0=open).
        /// extension        Recommended: An extension to assign to this conference.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="isPrivate"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public int ConferenceCreate(string conferenceName, bool isPrivate, string extension)
        {
            return ConferenceCreate(conferenceName, isPrivate, -1, false, false, 1, extension);
        }

        /// <summary>
        /// Create a conference on a TelePresence Server.
        /// 
        /// conferenceName          Required: Name of the conference.
        /// private                 Required: Indicates whether the conference is private or open (1=private, 0=open).
        /// maximumVideoPorts       Optional: Indicates the maximum number of video ports available for this conference. May not exceed the platform's MaximumVideoPorts value. A value of -1 sets no VideoPorts limit to this conference.
        /// customLayoutEnabled     Optional (available with system 2.2 or later): Set to TRUE to enable the conference's customised layout preferences.
        /// newParticipantsCustomLayout     Optional (available with system 2.2 or later): Set to TRUE to use the conference's customised layout preferences for participants when they connect.
        /// customLayout    Optional (available with system 2.2 or later): Indicates the conference's customised layout to be set from the list.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="isPrivate"></param>
        /// <param name="maximumVideoPorts"></param>
        /// <param name="customLayoutEnabled"></param>
        /// <param name="newParticipantsCustomLayout"></param>
        /// <param name="customLayout"></param>
        /// <returns></returns>
        public int ConferenceCreate(string conferenceName, bool isPrivate, int maximumVideoPorts, bool customLayoutEnabled, bool newParticipantsCustomLayout, int customLayout)
        {
            return ConferenceCreate(conferenceName, isPrivate, maximumVideoPorts, customLayoutEnabled, newParticipantsCustomLayout, customLayout, null);
        }

        /// <summary>
        /// Create a conference on a TelePresence Server.
        /// 
        /// conferenceName          Required: Name of the conference.
        /// private                 Required: Indicates whether the conference is private or open (1=private, 0=open).
        /// numericId        Recommended: An extension to assign to this conference.
        /// maximumVideoPorts       Optional: Indicates the maximum number of video ports available for this conference. May not exceed the platform's MaximumVideoPorts value. A value of -1 sets no VideoPorts limit to this conference.
        /// customLayoutEnabled     Optional (available with system 2.2 or later): Set to TRUE to enable the conference's customised layout preferences.
        /// newParticipantsCustomLayout     Optional (available with system 2.2 or later): Set to TRUE to use the conference's customised layout preferences for participants when they connect.
        /// customLayout    Optional (available with system 2.2 or later): Indicates the conference's customised layout to be set from the list.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="isPrivate"></param>
        /// <param name="maximumVideoPorts"></param>
        /// <param name="customLayoutEnabled"></param>
        /// <param name="newParticipantsCustomLayout"></param>
        /// <param name="customLayout"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public int ConferenceCreate(string conferenceName, bool isPrivate, int maximumVideoPorts, bool customLayoutEnabled, bool newParticipantsCustomLayout, int customLayout, string extension)
        {
            // conferenceName, private and h239Enabled are always sent. numericId is sent only when
            // non-empty, maximumVideoPorts only when it is 0 or more, and the three layout members
            // only when customLayoutEnabled is true. The result follows SendCommand's codes.
            var request = CreateBaseRequest("conference.create");
            request.AddParam(ParamConferenceName, conferenceName);
            if (!string.IsNullOrEmpty(extension))
            {
                request.AddParam(ParamNumericId, extension);
            }
            request.AddParam(ParamPrivate, isPrivate);
            if (maximumVideoPorts > -1)
            {
                request.AddParam("maximumVideoPorts", maximumVideoPorts);
            }
            request.AddParam("h239Enabled", true); // Force h239
            // Only with system 2.2 or later
            if (customLayoutEnabled)
            {
                request.AddParam("customLayoutEnabled", true);
                request.AddParam("newParticipantsCustomLayout", newParticipantsCustomLayout);
                request.AddParam("customLayout", customLayout);
            }
            return SendCommand(request);
        }

        /// <summary>
        /// Modify an existing conference currently running on a TelePresence Server.
        /// 
        /// conferenceName   Required: Name of the conference to modify.
        /// newConferenceName   Required: New name of the conference.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="newConferenceName"></param>
        /// <returns></returns>
        public int ConferenceModify(string conferenceName, string newConferenceName)
        {
            return ConferenceModify(conferenceName, newConferenceName, null);
        }

        /// <summary>
        /// Modify an existing conference currently running on a TelePresence Server.
        /// 
        /// conferenceName   Required: Name of the conference to modify.
        /// newConferenceName   Required: New name of the conference.
        /// numericId  Recommended: An extension assigned to this conference.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="newConferenceName"></param>
        /// <param name="numericId"></param>
        /// <returns></returns>
        public int ConferenceModify(string conferenceName, string newConferenceName, string numericId)
        {
            var request = CreateBaseRequest("conference.modify");
            request.AddParam(ParamConferenceName, conferenceName);
            request.AddParam(ParamNewConferenceName, newConferenceName);
            // A null or empty numericId is not sent at all.
            if (!string.IsNullOrEmpty(numericId))
            {
                request.AddParam(ParamNumericId, numericId);
            }
            return SendCommand(request);
        }

        /// <summary>
        /// Destroys a conference already running on a TelePresence Server that has no participants.
        /// 
        /// conferenceName   Required: Name of the conference to be destroyed.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <returns></returns>
        public int ConferenceDestroy(string conferenceName)
        {
            var request = CreateBaseRequest("conference.destroy");
            request.AddParam(ParamConferenceName, conferenceName);
            return SendCommand(request);
        }

        /// <summary>
        /// Ends a conference immediately.  All system participants will be disconnected without being given the opportunity to hear the reason.
        /// 
        /// conferenceName   Required: Name of the conference to be destroyed.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <returns></returns>
        public int ConferenceEnd(string conferenceName)
        {
            var request = CreateBaseRequest("conference.end");
            request.AddParam(ParamConferenceName, conferenceName);
            return SendCommand(request);
        }

        /// <summary>
        /// Adds a new participant to the conference. A participant can be added even if the conference is not running. 
        /// 
        /// conferenceName   Required: Name of the conference.
        /// participantName  Required: Name alias for the new participant.
        /// participantProtocol  Required: Protocol for the new participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// address  Required: Participant address, based on its type (in/out)
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        public int ParticipantAdd(string conferenceName, string participantName, string participantProtocol, string participantType, string address)
        {
            var request = CreateBaseRequest("participant.add");
            request.AddParam(ParamConferenceName, conferenceName);
            request.AddParam(ParamParticipantName, participantName);
            // Only null falls back to h323. An empty string is sent as given.
            request.AddParam(ParamParticipantProtocol, participantProtocol ?? DefaultValueParticipantProtocol);
            request.AddParam(ParamParticipantType, participantType);
            request.AddParam("address", address);
            return SendCommand(request);
        }

        /// <summary>
        /// Removes a participant from the conference. A participant can be removed even if the conference is not running. Multiple participants can be removed in 1 command.
        /// 
        /// conferenceName   Required: Name of the conference.
        /// participantName  Required: Name alias of the participant
        /// participantType  Required: Communication direction (in/out)
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="participantName"></param>
        /// <param name="participantType"></param>
        /// <returns></returns>
        public int ParticipantRemove(string conferenceName, string participantName, string participantType)
        {
            var request = CreateBaseRequest("participant.remove");
            request.AddParam(ParamConferenceName, conferenceName);
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantType, participantType);
            return SendCommand(request);
        }

        /// <summary>
        /// Modifies parameters of an existing participant in a conference. Multiple participants can be modified at once.
        /// 
        /// conferenceName   Required: Name of the conference.
        /// autoAttendantUniqueId   Required if no Conference: GUID of the participant (need not be in a conference)
        /// participantName  Required or autoAttendantUniqueId: Name alias of the participant
        /// participantProtocol  Required: Protocol of the participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// operationScope   Required: ThisConferenceOnly/AllConferences (Applies if modifying BandwidthRx or BandwidthTx)
        /// cpLayout   Required: New continuous presence layout keyword. v Valid values are: Auto/1by1/2by2/3by3_1main4/1main7/1main9/2main8/1main12overlay/1main10overlay/1main20overlay/1main21overlay/1main33overlay/1equals2/1equals3/1main5equals1/off
        /// audioRxMuted   Optional: Whether to hear the participant.
        /// videoRxMuted   Optional: Whether to see the participant.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="autoAttendantUniqueId"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <param name="operationScope"></param>
        /// <param name="cpLayout"></param>
        /// <param name="audioRxMuted"></param>
        /// <param name="videoRxMuted"></param>
        /// <returns></returns>
        public int ParticipantModify(string conferenceName, string autoAttendantUniqueId, string participantName, string participantProtocol, string participantType, string operationScope, string cpLayout, bool audioRxMuted, bool videoRxMuted)
        {
            // Identifies the participant by conferenceName when it is non-empty, otherwise by
            // autoAttendantUniqueId. The two are never sent together, so autoAttendantUniqueId is
            // ignored whenever a conference name is given.
            var request = CreateBaseRequest("participant.modify");

            if (!string.IsNullOrEmpty(conferenceName))
            {
                request.AddParam(ParamConferenceName, conferenceName);
            }
            else
            {
                request.AddParam(ParamAutoAttendantUniqueId, autoAttendantUniqueId);
            }
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol ?? DefaultValueParticipantProtocol);
            request.AddParam(ParamParticipantType, participantType);

            request.AddParam("operationScope", operationScope);
            request.AddParam("cpLayout", cpLayout);
            request.AddParam("audioRxMuted", audioRxMuted);
            request.AddParam("videoRxMuted", videoRxMuted);
            return SendCommand(request);
        }

        /// <summary>
        /// (new in 2.2) Mutes/Unmutes the audio to a particular participant in a conference.
        /// 
        /// conferenceName   Required: Name of the conference.
        /// autoAttendantUniqueId   Required if no Conference: GUID of the participant (need not be in a conference)
        /// participantName  Required or autoAttendantUniqueId: Name alias of the participant
        /// participantProtocol  Required: Protocol of the participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// operationScope   Required: ThisConferenceOnly/AllConferences (Without this overriding attribute, BandwidthRx and BandwidthTx will be automatically set to both this conference and default conferences.)
        /// audioRxMuted   Required: Whether to hear the participant.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="autoAttendantUniqueId"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <param name="operationScope"></param>
        /// <param name="audioRxMuted"></param>
        /// <returns></returns>
        public int ParticipantAudioMute(string conferenceName, string autoAttendantUniqueId, string participantName, string participantProtocol, string participantType, string operationScope, bool audioRxMuted)
        {
            // Uses participant.modify with audioRxMuted as its only media member. videoRxMuted and
            // cpLayout are not sent. Same identification rule as ParticipantModify.
            var request = CreateBaseRequest("participant.modify");

            if (!string.IsNullOrEmpty(conferenceName))
            {
                request.AddParam(ParamConferenceName, conferenceName);
            }
            else
            {
                request.AddParam(ParamAutoAttendantUniqueId, autoAttendantUniqueId);
            }
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol ?? DefaultValueParticipantProtocol);
            request.AddParam(ParamParticipantType, participantType);

            request.AddParam("operationScope", operationScope);
            request.AddParam("audioRxMuted", audioRxMuted);
            return SendCommand(request);
        }

        /// <summary>
        /// (new in 2.2)Mutes/Unmutes the video to a participant in a conference.
        /// 
        /// conferenceName   Required: Name of the conference.
        /// autoAttendantUniqueId   Required if no Conference: GUID of the participant (need not be in a conference)
        /// participantName  Required or autoAttendantUniqueId: Name alias of the participant
        /// participantProtocol  Required: Protocol of the participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// operationScope   Required: ThisConferenceOnly/AllConferences (Without this overriding attribute, BandwidthRx and BandwidthTx will be automatically set to both this conference and default conferences.)
        /// videoRxMuted   Required: Whether to see the participant.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="autoAttendantUniqueId"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <param name="operationScope"></param>
        /// <param name="videoRxMuted"></param>
        /// <returns></returns>
        public int ParticipantVideoMute(string conferenceName, string autoAttendantUniqueId, string participantName, string participantProtocol, string participantType, string operationScope, bool videoRxMuted)
        {
            // Uses participant.modify with videoRxMuted as its only media member. audioRxMuted and
            // cpLayout are not sent. Same identification rule as ParticipantModify.
            var request = CreateBaseRequest("participant.modify");

            if (!string.IsNullOrEmpty(conferenceName))
            {
                request.AddParam(ParamConferenceName, conferenceName);
            }
            else
            {
                request.AddParam(ParamAutoAttendantUniqueId, autoAttendantUniqueId);
            }
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol ?? DefaultValueParticipantProtocol);
            request.AddParam(ParamParticipantType, participantType);

            request.AddParam("operationScope", operationScope);
            request.AddParam("videoRxMuted", videoRxMuted);
            return SendCommand(request);
        }


        /// <summary>
        /// DCA is used to establish a call between a TelePresence Server and another device using the H.323 and SIP protocols.
        /// The command specifies the address of a remote device and the protocol (H.323 or SIP) to use in setting up the call.
        /// 
        /// conferenceName   Required if no AutoAttendantUniqueId: Name of the conference to which the connection is made.
        /// autoAttendantUniqueId   Required if no Conference: GUID of the participant (need not be in a conference)
        /// participantName  Required or autoAttendantUniqueId: Name alias of the participant
        /// participantProtocol  Required: Protocol of the participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="autoAttendantUniqueId"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <returns></returns>
        public int ParticipantConnect(string conferenceName, string autoAttendantUniqueId, string participantName, string participantProtocol, string participantType)
        {
            // Same identification rule as ParticipantModify: conferenceName when non-empty,
            // otherwise autoAttendantUniqueId.
            var request = CreateBaseRequest("participant.connect");

            if (!string.IsNullOrEmpty(conferenceName))
            {
                request.AddParam(ParamConferenceName, conferenceName);
            }
            else
            {
                request.AddParam(ParamAutoAttendantUniqueId, autoAttendantUniqueId);
            }
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol ?? DefaultValueParticipantProtocol);
            request.AddParam(ParamParticipantType, participantType);

            return SendCommand(request);
        }

        /// <summary>
        /// Disconnects an existing participant from a conference. A participant can be disconnected even if the conference is not running. In this case, the participant is removed from the conference.
        /// 
        /// conferenceName   Required: Name of the conference.
        /// participantName  Required: Name alias of the participant
        /// participantProtocol  Required: Protocol of the participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <returns></returns>
        public int ParticipantDisconnect(string conferenceName, string participantName, string participantProtocol, string participantType)
        {
            var request = CreateBaseRequest("participant.disconnect");
            request.AddParam(ParamConferenceName, conferenceName);
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol ?? DefaultValueParticipantProtocol);
            request.AddParam(ParamParticipantType, participantType);
            return SendCommand(request);
        }

        /// <summary>
        /// Moves a participant from one conference to another. A participant can be moved even if one of the conferences is not running. In this case, the participant is removed from one conference and added to the other one.
        /// 
        /// conferenceName   Required if no AutoAttendantUniqueId: Original conference the participant is being moved from.
        /// autoAttendantUniqueId   Required if no Conference: GUID of the participant (need not be in a conference)
        /// participantName  Required or autoAttendantUniqueId: Name alias of the participant
        /// participantProtocol  Required: Protocol of the participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// newConferenceName   Required: New conference the participant is being moved to.
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="autoAttendantUniqueId"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <param name="newConferenceName"></param>
        /// <returns></returns>
        public int ParticipantMove(string conferenceName, string autoAttendantUniqueId, string participantName, string participantProtocol, string participantType, string newConferenceName)
        {
            // Same identification rule as ParticipantModify. newConferenceName is always sent,
            // even when null.
            var request = CreateBaseRequest("participant.move");

            if (!string.IsNullOrEmpty(conferenceName))
            {
                request.AddParam(ParamConferenceName, conferenceName);
            }
            else
            {
                request.AddParam(ParamAutoAttendantUniqueId, autoAttendantUniqueId);
            }
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol ?? DefaultValueParticipantProtocol);
            request.AddParam(ParamParticipantType, participantType);
            request.AddParam(ParamNewConferenceName, newConferenceName);

            return SendCommand(request);
        }

        /// <summary>
        /// Sends a message to a particular participant (in a conference).
        /// 
        /// conferenceName   Required if no AutoAttendantUniqueId: Name of the conference.
        /// autoAttendantUniqueId   Required if no Conference: GUID of the participant (need not be in a conference)
        /// participantName  Required or autoAttendantUniqueId: Name alias of the participant
        /// participantProtocol  Required: Protocol of the participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// message   Required: Message to be displayed.
        /// verticalPosition     Required: Vertical position for the message display (Top, Middle, or Bottom).
        /// durationSeconds  Optional: Message Display duration in seconds (if zero - permanently)(if not specified - 30 seconds).
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="autoAttendantUniqueId"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <param name="message"></param>
        /// <param name="verticalPosition"></param>
        /// <returns></returns>
        public int ParticipantMessage(string conferenceName, string autoAttendantUniqueId, string participantName, string participantProtocol, string participantType, string message, string verticalPosition)
        {
            // 30 is passed explicitly, so this overload also always sends durationSeconds.
            return ParticipantMessage(conferenceName, autoAttendantUniqueId, participantName, participantProtocol, participantType, message, verticalPosition, 30);
        }

        /// <summary>
        /// Sends a message to a particular participant (in a conference).
        /// 
        /// conferenceName   Required if no AutoAttendantUniqueId: Name of the conference.
        /// autoAttendantUniqueId   Required if no Conference: GUID of the participant (need not be in a conference)
        /// participantName  Required or autoAttendantUniqueId: Name alias of the participant
        /// participantProtocol  Required: Protocol of the participant (h323/sip)
        /// participantType  Required: Communication direction (in/out)
        /// message   Required: Message to be displayed.
        /// verticalPosition     Required: Vertical position for the message display (Top, Middle, or Bottom).
        /// durationSeconds  Optional: Message Display duration in seconds (if zero - permanently)(if not specified - 30 seconds).
        /// </summary>
        /// <param name="conferenceName"></param>
        /// <param name="autoAttendantUniqueId"></param>
        /// <param name="participantName"></param>
        /// <param name="participantProtocol"></param>
        /// <param name="participantType"></param>
        /// <param name="message"></param>
        /// <param name="verticalPosition"></param>
        /// <param name="durationSeconds"></param>
        /// <returns></returns>
        public int ParticipantMessage(string conferenceName, string autoAttendantUniqueId, string participantName, string participantProtocol, string participantType, string message, string verticalPosition, int durationSeconds)
        {
            // Same identification rule as ParticipantModify. durationSeconds is always sent,
            // including 0.
            var request = CreateBaseRequest("participant.message");

            if (!string.IsNullOrEmpty(conferenceName))
            {
                request.AddParam(ParamConferenceName, conferenceName);
            }
            else
            {
                request.AddParam(ParamAutoAttendantUniqueId, autoAttendantUniqueId);
            }
            request.AddParam(ParamParticipantName, participantName);
            request.AddParam(ParamParticipantProtocol, participantProtocol ?? DefaultValueParticipantProtocol);
            request.AddParam(ParamParticipantType, participantType);

            request.AddParam("message", message);
            request.AddParam("verticalPosition", verticalPosition);
            request.AddParam("durationSeconds", durationSeconds);

            return SendCommand(request);
        }

        /// <summary>
        /// Retrieves status information about an ISDN port.
        /// </summary>
        /// <returns>list of port status XMLs or null if failure</returns>
        public IEnumerable<string> IsdnQueryAllPorts()
        {
            // Queries ports 0 to 3 inclusive, which is four requests. Failed ports are logged and
            // left out, so the list can be shorter than four. When every port fails, the result is
            // an empty list, not null.
            var portStatuses = new List<string>();

            bool success;
            for (int i = 0; i <= 3; i++)
            {
                // i is passed by ref. IsdnPortQuery never assigns it, so the loop visits each port
                // once.
                var status = IsdnPortQuery(ref i, out success);
                if (success)
                {
                    portStatuses.Add(status);
                }
                else
                {
                    // status is null when the query threw. It holds the raw XML when the device
                    // answered without members or with a fault.
                    Logger.Error("Poll at {0} failed to extract ISDN Port info for port {1}, returned XML data: {2}", _url, i, status);
                }
            }

            return portStatuses;
        }

        /// <summary>
        /// Does not throw. bSuccess requires at least one result member and no faultCode text in
        /// the body. Any exception is logged and yields null with bSuccess false.
        /// </summary>
        public string IsdnPortQuery(ref int portNumber, out bool bSuccess)
        {
            try
            {
                var request = CreateBaseRequest("isdn.port.query");
                request.AddParam("port", portNumber);
                var resultStr = GetResponse(request);

                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(resultStr);
                var members = doc.SelectNodes("methodResponse/params/param/value/struct/member");

                bSuccess = members != null && members.Count != 0 && !resultStr.Contains("faultCode");
                return resultStr;
            }
            catch (Exception e)
            {
                Logger.Error(e, "{0} failed", "CodianRemote.IsdnPortQuery");
                bSuccess = false;
                return null;
            }
        }

        /// <summary>
        /// A negative index leaves the index member out, so the device chooses where to start. On
        /// success, index is replaced by nextIndex, ready for the next call. Otherwise it stays as
        /// passed. Callers loop while bEventsRemaining is true. Connection errors are not caught
        /// here.
        /// </summary>
        public string CdrLogEnumerate(ref int index, out bool bEventsRemaining, out bool bSuccess)
        {
            var request = CreateBaseRequest("cdrlog.enumerate");

            // Optional index
            if (index >= 0)
            {
                request.AddParam("index", index);
            }

            string response = GetResponse(request);
            ParseResponseForIndex(response, ref index, out bEventsRemaining, out bSuccess);

            return response;
        }

        /// <summary>
        /// bSuccess depends only on nextIndex being present. A missing eventsRemaining reads as
        /// false. A body containing the text faultCode anywhere counts as failure.
        /// </summary>
        private void ParseResponseForIndex(string responseXml, ref int index, out bool bEventsRemaining, out bool bSuccess)
        {
            bSuccess = false;
            bEventsRemaining = false;
            if (string.IsNullOrEmpty(responseXml) || responseXml.Contains("faultCode"))
            {
                return;
            }

            using (var reader = new StringReader(responseXml))
            {
                var xml = new XPathDocument(reader);
                var xnav = xml.CreateNavigator();

                XPathNodeIterator it = xnav.Select("methodResponse/params/param/value/struct/member");

                foreach (XPathNavigator nav in it)
                {
                    var name = ValueAtSingleNode(nav, "name");

                    if (name.Equals("eventsRemaining"))
                    {
                        bEventsRemaining = Convert.ToBoolean(Convert.ToInt32(ValueAtSingleNode(nav, "value/boolean")));
                    }
                    else if (name.Equals("nextIndex"))
                    {
                        index = Convert.ToInt32(ValueAtSingleNode(nav, "value/int"));
                        bSuccess = true;
                    }
                }
            }
        }

        /// <summary>
        /// returns raw XML responses from each "page" of the conference enumeration.
        /// </summary>
        /// <returns>a list of XML response strings</returns>
        public IEnumerable<string> ConferenceEnumerateRaw()
        {
            // Always asks for active conferences with moreThanFour set, and pages until a response
            // carries no enumerateID. Unlike ConferenceEnumerate, any failure, including a
            // connection error, is logged and the pages fetched so far are returned instead of
            // throwing.
            var responses = new List<string>();

            bool bConferencesRemaining;
            int enumerateId = -1;
            
            do
            {
                var request = CreateBaseRequest("conference.enumerate");
                request.AddParam("moreThanFour", true);
                request.AddParam("enumerateFilter", "active");
                // enumerateId -1 marks the first page, which sends no enumerateID.
                if (enumerateId >= 0)
                {
                    // As of CTS 4.3, the codian enumerateID is evidently no longer an int...
                    // XMLRPC schemas require <int> for "int" strings and <string> for "string"
                    // strings, but neither the schema nor the API documentation say which it
                    // should use.  Both function, though we can only read using one of them.
                    if (IsCtps)
                    {
                        request.AddParam("enumerateID", enumerateId);
                    }
                    else
                    {
                        // On non-CTPS devices the id goes out as text, so 42 is sent as the string
                        // "42".
                        request.AddParam("enumerateID", "" + enumerateId);
                    }
                }

                string response;
                try
                {
                    response = GetResponse(request);
                }
                catch (Exception e)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "conference.enumerate");
                    Logger.Error(e, LastFaultString);

                    return responses;
                }

                // A fault page, or one without enumerateID, sets bConferencesRemaining to false.
                // It is still added to the list below before the loop ends.
                ParseResponseForEnumId(response, ref enumerateId, out bConferencesRemaining);

                responses.Add(response);
            } while (bConferencesRemaining);
            
            return responses;
        }

        /// <summary>
        /// Calls "conference.enumerate" repeatedly in order to list all configured conferences in the system.
        /// This method is tested only for Ad Hoc conferences.
        /// </summary>
        /// <param name="enumerateFilter">enumerateFilter is mandatory.  It may be all, static, meetme, adhoc, active, or inactive.
        /// "active" will list conferences with at least one participant in them.
        /// "inactive" will list all conferences * without * participants.</param>
        public IEnumerable<Conference> ConferenceEnumerate(string enumerateFilter)
        {
            var conferences = new List<Conference>();
            
            int enumerateId = -1;
            bool bConferencesRemaining;
            do
            {
                var request = CreateBaseRequest("conference.enumerate");
                if (!string.IsNullOrEmpty(enumerateFilter))
                {
                    request.AddParam("enumerateFilter", enumerateFilter);
                }
                if (enumerateId >= 0)
                {
                    // As of CTS 4.3, the codian enumerateID is evidently no longer an int...
                    // XMLRPC schemas require <int> for "int" strings and <string> for "string"
                    // strings, but neither the schema nor the API documentation say which it
                    // should use.  Both function, though we can only read using one of them.
                    if (IsCtps)
                    {
                        request.AddParam("enumerateID", enumerateId);
                    }
                    else
                    {
                        request.AddParam("enumerateID", "" + enumerateId);
                    }
                }

                string response;
                try
                {
                    response = GetResponse(request);
                    CheckResponse(response);
                }
                catch (WebException ex)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "conference.enumerate");
                    Logger.Warn(ex, LastFaultString);
                    throw;
                }
                catch (Exception e)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "conference.enumerate");
                    Logger.Error(e, LastFaultString);

                    throw;
                }

                conferences.AddRange(ParseResponseForConferences(response, ref enumerateId, out bConferencesRemaining));
            } while (bConferencesRemaining);

            return conferences;
        }

        /// <summary>
        /// Sets enumerateId to the first valid enumerateId configured on the device.
        /// </summary>
        /// <param name="responseXml"></param>
        /// <param name="enumerateId"></param>
        /// <param name="bConferencesRemaining"></param>
        private void ParseResponseForEnumId(string responseXml, ref int enumerateId, out bool bConferencesRemaining)
        {
            bConferencesRemaining = false;
            if (string.IsNullOrEmpty(responseXml) || responseXml.Contains("faultCode"))
            {
                enumerateId = -1;
                return;
            }

            using (var reader = new StringReader(responseXml))
            {
                var xml = new XPathDocument(reader);
                var xnav = xml.CreateNavigator();

                XPathNodeIterator it = xnav.Select("methodResponse/params/param/value/struct/member");

                foreach (XPathNavigator nav in it)
                {
                    var name = ValueAtSingleNode(nav, "name");

                    if (name.Equals("enumerateID"))
                    {
                        bConferencesRemaining = true;
                        // If the device uses the other element type, the lookup yields an empty
                        // string and Convert.ToInt32 throws FormatException.
                        enumerateId = Convert.ToInt32(IsCtps ? ValueAtSingleNode(nav, "value/int") : ValueAtSingleNode(nav, "value/string"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Extracts conference information from call to "conference.enumerate".
        /// </summary>
        /// <param name="responseXml"></param>
        /// <param name="enumerateId"></param>
        /// <param name="bConferencesRemaining"></param>
        private IEnumerable<Conference> ParseResponseForConferences(string responseXml, ref int enumerateId, out bool bConferencesRemaining)
        {
            bConferencesRemaining = false;
            if (string.IsNullOrEmpty(responseXml) || responseXml.Contains("faultCode"))
            {
                return null;
            }

            var conferences = new List<Conference>(); 

            using (var reader = new StringReader(responseXml))
            {
                var xml = new XPathDocument(reader);
                var xnav = xml.CreateNavigator();

                var it = xnav.Select("methodResponse/params/param/value/struct/member");

                foreach (XPathNavigator nav in it)
                {
                    var name = ValueAtSingleNode(nav, "name");

                    if (name.Equals("enumerateID"))
                    {
                        bConferencesRemaining = true;
                        enumerateId = Convert.ToInt32(IsCtps ? ValueAtSingleNode(nav, "value/int") : ValueAtSingleNode(nav, "value/string"));
                    }
                    else if (name.Equals("conferences"))
                    {
                        var itConfs = nav.Select("value/array/data/value/struct");

                        foreach (XPathNavigator confNav in itConfs)
                        {
                            var conf = new Conference();
                            var members = confNav.Select("member");
                            foreach (XPathNavigator memberNav in members)
                            {
                                var key = ValueAtSingleNode(memberNav, "name");

                                if (key.Equals(ParamConferenceName))
                                {
                                    conf.Name = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals(ParamNumericId))
                                {
                                    conf.NumericId = ValueAtSingleNode(memberNav, "value/string");
                                }
                            }

                            conferences.Add(conf);
                        }
                    }
                }
            }

            return conferences;
        }

        /// <summary>
        /// The XPath is relative, so nav must be positioned at the document root.
        /// </summary>
        private static object GetApiValue(XPathNavigator nav, string name, string type)
        {
            var xpath = string.Format("methodResponse/params/param/value/struct/member/name[text() = '{0}']/../value/{1}", name, type);
            return XPathUtil.GetString(nav, xpath);
        }

        /// <summary>
        /// Here enumerateID is always sent and read as a string element, whatever IsCtps says.
        /// Paging ends once the next id is below zero. Any failure is logged and rethrown.
        /// </summary>
        public IEnumerable<string> ParticipantEnumerateRaw(string enumerateFilter)
        {
            var responses = new List<string>();

            var enumerateId = -1;
            do
            {
                var request = CreateBaseRequest("participant.enumerate");
                if (!string.IsNullOrEmpty(enumerateFilter))
                {
                    request.AddParam("enumerateFilter", enumerateFilter);
                }
                if (enumerateId >= 0)
                {
                    request.AddParam("enumerateID", "" + enumerateId);
                }

                try
                {
                    var response = GetResponse(request);

                    responses.Add(response);

                    var nav = XPathUtil.Load(response);

                    var enumId = GetApiValue(nav, "enumerateID", "string");
                    // Non-numeric id text makes Convert.ToInt32 throw, which the catch below logs
                    // and rethrows.
                    enumerateId = (enumId != null) ? Convert.ToInt32(enumId) : -1;
                }
                catch (WebException ex)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "participant.enumerate");
                    Logger.Warn(ex, LastFaultString);
                    throw;
                }
                catch (Exception e)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "participant.enumerate");
                    Logger.Error(e, LastFaultString);

                    throw;
                }
            } while (enumerateId >= 0);
            
            return responses;
        }

        /// <summary>
        /// Pages like ParticipantEnumerateRaw but parses each page into Participant objects.
        /// enumerateID is always sent as a string, and failures are rethrown.
        /// </summary>
        public IEnumerable<Participant> ParticipantEnumerate(string enumerateFilter)
        {
            var participants = new List<Participant>();

            int enumerateId = -1;
            bool bParticipantsRemaining;
            do
            {
                var request = CreateBaseRequest("participant.enumerate");
                if (!string.IsNullOrEmpty(enumerateFilter))
                {
                    request.AddParam("enumerateFilter", enumerateFilter);
                }
                if (enumerateId >= 0)
                {
                    request.AddParam("enumerateID", "" + enumerateId);
                }

                string response;
                try
                {
                    response = GetResponse(request);
                    CheckResponse(response);
                }
                catch (WebException ex)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "participant.enumerate");
                    Logger.Warn(ex, LastFaultString);
                    throw;
                }
                catch (Exception e)
                {
                    LastFaultString = string.Format("API call \"{0}\" failed", "participant.enumerate");
                    Logger.Error(e, LastFaultString);

                    throw;
                }

                participants.AddRange(ParseResponseForParticipants(response, ref enumerateId, out bParticipantsRemaining));
            } while (bParticipantsRemaining);

            return participants;
        }

        /// <summary>
        /// Builds one Participant per struct in the participants array, reading each listed member
        /// from a string element. connectTime is kept as the raw dateTime.iso8601 text, not
        /// converted. Unlisted members are ignored. Returns null for an empty or fault response.
        /// Otherwise bParticipantsRemaining is true exactly when the page carried an enumerateID.
        /// </summary>
        private IEnumerable<Participant> ParseResponseForParticipants(string responseXml, ref int enumerateId, out bool bParticipantsRemaining)
        {
            bParticipantsRemaining = false;
            if (string.IsNullOrEmpty(responseXml) || responseXml.Contains("faultCode"))
            {
                return null;
            }

            var participants = new List<Participant>();

            using (var reader = new StringReader(responseXml))
            {
                var xml = new XPathDocument(reader);
                var xnav = xml.CreateNavigator();

                var it = xnav.Select("methodResponse/params/param/value/struct/member");

                foreach (XPathNavigator nav in it)
                {
                    var name = ValueAtSingleNode(nav, "name");
                    if (name.Equals("enumerateID"))
                    {
                        bParticipantsRemaining = true;
                        enumerateId = Convert.ToInt32(ValueAtSingleNode(nav, "value/string"));
                    }
                    else if (name.Equals("participants"))
                    {
                        var itParts = nav.Select("value/array/data/value/struct");

                        foreach (XPathNavigator partNav in itParts)
                        {
                            var part = new Participant();

                            var members = partNav.Select("member");
                            foreach (XPathNavigator memberNav in members)
                            {
                                var key = ValueAtSingleNode(memberNav, "name");

                                if (key.Equals(ParamConferenceName))
                                {
                                    part.ConferenceName = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals(ParamAutoAttendantUniqueId))
                                {
                                    part.AutoAttendantUniqueId = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals(ParamParticipantName))
                                {
                                    part.Name = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals(ParamParticipantType))
                                {
                                    part.Type = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals(ParamParticipantProtocol))
                                {
                                    part.Protocol = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals("callState"))
                                {
                                    part.CallState = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals("callDirection"))
                                {
                                    part.CallDirection = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals("address"))
                                {
                                    part.Address = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals("displayName"))
                                {
                                    part.DisplayName = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals("videoTxCodec"))
                                {
                                    part.VideoTxCodec = ValueAtSingleNode(memberNav, "value/string");
                                }
                                else if (key.Equals("connectTime"))
                                {
                                    part.ConnectTime = ValueAtSingleNode(memberNav, "value/dateTime.iso8601");
                                }
                            }

                            participants.Add(part);
                        }
                    }
                }
            }

            return participants;
        }
    }
}
